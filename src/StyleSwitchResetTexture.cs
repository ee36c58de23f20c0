/*
 * Once a stage has initialized, retextures the NPC that this object sits under with the player's
 * skin texture at index 0 for the serialized move style. The NPC is found on the parent or the
 * grandparent. For each renderer below it, one material copy is made per distinct shader, the
 * copy's main texture is set, and every material slot is pointed at the copy with the matching
 * shader. The original shared materials are left unchanged.
 */
using UnityEngine;

namespace Reptile
{
    public class StyleSwitchResetTexture : MonoBehaviour
    {
        public MoveStyle moveStyle;

        private void Start()
        {
            StageManager.OnStageInitialized += StageManager_OnStageInitialized;
        }

        private void OnDestroy()
        {
            StageManager.OnStageInitialized -= StageManager_OnStageInitialized;
        }

        private void StageManager_OnStageInitialized()
        {
            Texture preloadPreviewTexutre = WorldHandler.instance.GetCurrentPlayer().CharacterConstructor.GetMoveStyleSkinTexture(moveStyle, 0);
            Transform npcTf = transform.parent;
            // Looks one level further up when the parent has no NPC; nothing deeper is searched.
            if (npcTf.GetComponent<NPC>() == null)
            {
                npcTf = npcTf.parent;
            }
            int count = 0;

            // Starts with room for two copied materials, one per distinct shader, and grows as needed.
            Material[] matsOfNPC = new Material[2];

            Renderer[] npcRenderers = npcTf.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < npcRenderers.Length; i++)
            {
                Material[] currentMats = npcRenderers[i].sharedMaterials;
                for (int j = 0; j < currentMats.Length; j++)
                {
                    // Despite its name, notInArray ends up true when a copy with this shader
                    // already exists, so a copy is made only for the first material with each
                    // shader.
                    bool notInArray = false;
                    for (int k = 0; k < count; k++)
                    {
                        notInArray |= matsOfNPC[k].shader == currentMats[j].shader;
                    }

                    if (!notInArray)
                    {
                        Material newFullSkinMaterial = new Material(currentMats[j]);
                        newFullSkinMaterial.mainTexture = preloadPreviewTexutre;
                        // Doubles the array when it is full; for example, a third shader grows it
                        // from 2 slots to 4.
                        if (count == matsOfNPC.Length) System.Array.Resize(ref matsOfNPC, count * 2);
                        matsOfNPC[count++] = newFullSkinMaterial;
                    }
                }
                // Slot j gets the copy whose shader matches its own.
                for (int j = 0; j < currentMats.Length; j++)
                {
                    for (int k = 0; k < count; k++)
                    {
                        if (matsOfNPC[k].shader == currentMats[j].shader) { currentMats[j] = matsOfNPC[k]; break; }
                    }
                }
                // The copies are shared by all renderers under the NPC, so every renderer using a
                // given shader gets the copy made from the first material found with it.
                npcRenderers[i].sharedMaterials = currentMats;
            }
        }
    }
}

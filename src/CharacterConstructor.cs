/*
 * Builds one template object per character from the models and materials a CharacterLoader has
 * already loaded, then clones those templates into live, animated visuals on demand.
 * ConstructAllCharacterVisuals must run after the loader has filled its arrays, because each
 * construction asks the loader for the model and the outfit 0 material, and those getters throw
 * when a slot is empty. The templates sit inactive in a 26-slot array indexed by the Characters
 * value, and CreateNewCharacterVisual copies one and activates the copy. Move-style skin textures
 * come from a MoveStyleLoader and are written onto the player's prop materials. Dispose destroys
 * the templates and their material copies.
 */
using UnityEngine;

namespace Reptile
{
    public class CharacterConstructor
    {
        /// <summary>
        /// Appended to the character name, so the template object for a value named X is called
        /// "XVisuals".
        /// </summary>
        private const string CHARACTER_VISUALS_AFFIX = "Visuals";

        /// <summary>
        /// Number of outfit material slots per character; outfit indices run from 0 to 3.
        /// </summary>
        public const int MAX_OUTFITS = 4;
        /// <summary>
        /// Number of skin texture slots per move style; skin indices run from 0 to 9, and a larger
        /// saved index throws IndexOutOfRangeException in the texture lookup.
        /// </summary>
        public const int MAX_MOVESTYLE_SKINS = 10;

        /// <summary>
        /// Inactive template objects, one per Characters value; a slot stays null until
        /// ConstructCharacterVisual fills it.
        /// </summary>
        private GameObject[] characterVisuals = new GameObject[26];
        private CharacterLoader characterLoader;
        private MoveStyleLoader moveStyleLoader;

        public CharacterConstructor(CharacterLoader characterLoader, MoveStyleLoader moveStyleLoader)
        {
            characterVisuals = new GameObject[26];
            this.characterLoader = characterLoader;
            this.moveStyleLoader = moveStyleLoader;
        }

        /// <summary>
        /// Destroys the templates and their materials before dropping the references, so the
        /// instance must not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            DestroyCharacterVisuals();
            characterVisuals = null;
            characterLoader = null;
            moveStyleLoader = null;
        }

        public Material[,] GetCharacterMaterials()
        {
            return characterLoader.LoadedCharacterMaterials;
        }

        /// <summary>
        /// Returns null for a character whose template has not been constructed yet.
        /// </summary>
        public GameObject GetCharacterVisual(Characters character)
        {
            return characterVisuals[(int)character];
        }

        public Texture GetMoveStyleSkinTexture(MoveStyle moveStyle, int skinIndex)
        {
            return moveStyleLoader.GetSkinTexture(moveStyle, skinIndex);
        }

        public void SetMoveStyleSkinsForCharacter(Player player, Characters character)
        {
            // AI players keep whatever textures their props already have; only the human player's
            // saved skin choice is applied.
            if(player.isAI)
                return;

            // The character's single saved skin index is used for every move style.
            int moveStyleSkinForCharacter = Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(character).moveStyleSkin;
            // Visits move styles from BMX upward while the cast value is below 4.
            for (MoveStyle moveStyle = MoveStyle.BMX; (int)moveStyle < 4; moveStyle++)
            {
                var skinTexture = GetMoveStyleSkinTexture(moveStyle, moveStyleSkinForCharacter);

                var moveStyleMaterials = MoveStyleLoader.GetMoveStyleMaterials(player, moveStyle);
                // The array holds the renderer's shared materials, so setting mainTexture changes
                // those material objects for every renderer that uses them.
                foreach (Material m in moveStyleMaterials)
                {
                    m.mainTexture = skinTexture;
                }
            }
        }

        public Material CreateCharacterMaterial(Characters character, int outfit)
        {
            // Returns a copy of the loaded material so later edits and destruction do not touch
            // the asset the loader holds; throws NoOutfitException when that outfit slot is empty.
            return Object.Instantiate(characterLoader.GetCharacterMaterial(character, outfit));
        }

        public GameObject CreateCharacterFbx(Characters character)
        {
            // Throws NoModelException when the character's model slot is empty.
            return Object.Instantiate(characterLoader.GetCharacterFbx(character));
        }

        public CharacterVisual CreateNewCharacterVisual(Characters character, RuntimeAnimatorController controller, bool IK = false, float setGroundAngleLimit = 0)
        {
            // The template is inactive, so the copy also starts inactive, and Init sets up the
            // added CharacterVisual before the copy is activated.
            var visual = Object.Instantiate(GetCharacterVisual(character)).AddComponent<CharacterVisual>();
            visual.Init(character, controller, IK, setGroundAngleLimit);
            visual.gameObject.SetActive(true);

            return visual;
        }

        public void ConstructAllCharacterVisuals()
        {
            for (int i = 0; i < 26; ++i)
            {
                ConstructCharacterVisual((Characters)i);
            }
        }

        public void ConstructCharacterVisual(Characters characterToConstruct)
        {
            // Container object; the model is nested under it so that the container can be cloned
            // as a single template.
            GameObject characterVisualsObject = new GameObject(characterToConstruct + CHARACTER_VISUALS_AFFIX);
            GameObject characterModel = CreateCharacterFbx(characterToConstruct);

            // The steps run in this order: parent the model, give its skinned mesh a private copy
            // of the outfit 0 material with shadow receiving off, turn off root motion, then
            // deactivate the container.
            InitCharacterModel(characterModel, characterVisualsObject);
            InitSkinnedMeshRendererForModel(characterToConstruct, characterModel);
            InitAnimatorForModel(characterModel);
            InitCharacterVisuals(characterVisualsObject);

            characterVisuals[(int)characterToConstruct] = characterVisualsObject;
        }

        private void InitCharacterModel(GameObject characterModel, GameObject characterVisualsObject)
        {
            // With worldPositionStays false, the model keeps its local transform values relative
            // to the new parent.
            characterModel.transform.SetParent(characterVisualsObject.transform, false);
        }

        private void InitSkinnedMeshRendererForModel(Characters characterToConstruct, GameObject characterModel)
        {
            SkinnedMeshRenderer skinnedMeshRenderer = characterModel.GetComponentInChildren<SkinnedMeshRenderer>();
            // Outfit 0 is the default; the material is a new copy, which
            // DestroyCharacterVisualMaterial destroys later.
            skinnedMeshRenderer.sharedMaterial = CreateCharacterMaterial(characterToConstruct, 0);
            skinnedMeshRenderer.receiveShadows = false;
        }

        private void InitAnimatorForModel(GameObject characterModel)
        {
            characterModel.GetComponentInChildren<Animator>().applyRootMotion = false;
        }

        private void InitCharacterVisuals(GameObject characterVisualsObject)
        {
            characterVisualsObject.SetActive(false);
        }

        private void DestroyCharacterVisuals()
        {
            for (int i = 0; i < characterVisuals.Length; ++i)
            {
                // Skips characters whose template was never built.
                if (characterVisuals[i] == null) continue;
                // The material copy is destroyed separately because it is not destroyed along with
                // the GameObject.
                DestroyCharacterVisualMaterial(characterVisuals[i]);
                Object.Destroy(characterVisuals[i]);
            }
        }

        private void DestroyCharacterVisualMaterial(GameObject characterVisualGameObject)
        {
            SkinnedMeshRenderer skinnedMeshRenderer = characterVisualGameObject.GetComponentInChildren<SkinnedMeshRenderer>();
            // A template without a skinned mesh has no material to release.
            if (skinnedMeshRenderer == null) return;
            Object.Destroy(skinnedMeshRenderer.sharedMaterial);
        }
    }
}

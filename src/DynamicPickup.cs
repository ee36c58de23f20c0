/*
 * Pickup that lives only for a limited time after it is spawned. It registers itself with the
 * scene objects register and ignores players for its first 0.6 seconds. When it carries no unlock,
 * it blinks after 10 seconds and destroys itself after 13. Collecting it shows the pickup
 * visualization, applies the pickup and destroys the object.
 */
using UnityEngine;

namespace Reptile
{
    public class DynamicPickup : Pickup
    {
        private bool disappear;
        private GameObject visual;

        public override void Awake()
        {
            base.Awake();
            // The visual to blink is the first skinned mesh child, otherwise the first mesh
            // renderer child.
            SkinnedMeshRenderer smr = GetComponentInChildren<SkinnedMeshRenderer>();
            if (smr != null)
            {
                visual = smr.gameObject;
            }
            else
            {
                visual = GetComponentInChildren<MeshRenderer>().gameObject;
            }
            disappear = unlock == null;
            if (WorldHandler.instance != null && WorldHandler.instance.SceneObjectsRegister != null)
            {
                AddPickupToSceneObjects();
            }

            if (pickupType == PickUpType.MOVESTYLE_SKIN_UNLOCKABLE)
            {
                Collectable.SetMovestyleSkinTexture(this, unlock);
            }
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
            sceneObjectsRegister.RemoveDynamicPickup(this);
        }

        public override void UpdatePickup()
        {
            timer += Core.dt;
            if (disappear)
            {
                if(timer > 10f)
                {
                    // The state flips every 1/16 second: a timer of 10.5 gives 168, which is even,
                    // so the visual shows; 10.5625 gives 169, so it is hidden.
                    visual.SetActive((int)(timer*16f) % 2 == 0);
                }
                if (timer > 13f)
                {
                    Destroy(gameObject);
                }
            }
        }

        public override bool CanBePickedUpBy(Player p)
        {
            return timer > 0.6f;
        }

        public override void PickupPickup(Player p)
        {
            PickedUpVisualization(p);
            ApplyPickup(p);
            Destroy(gameObject);
        }

        protected void AddPickupToSceneObjects()
        {
            OnRegisterToSceneObjectsRegister(WorldHandler.instance.SceneObjectsRegister);
        }
    }
}

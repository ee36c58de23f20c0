/*
 * Sizes and textures a graffiti pickup's quad from the GraffitiAppEntry it unlocks. That entry is
 * read from either a Collectable or a DynamicPickup on the same object, depending on the
 * serialized type.
 */
using UnityEngine;
using Reptile.Phone;

namespace Reptile
{
    public class GraffitiCollectableVisual : MonoBehaviour
    {
        [SerializeField] private VisualType pickupType;
        [SerializeField] private Transform visualTransform;

        private void Awake()
        {
            GraffitiAppEntry tex = null;
            if(pickupType == VisualType.Collectable)
            {
                // This is a hard cast, so an unlock of another type throws here; a null unlock
                // leaves the visual untouched.
                tex = (GraffitiAppEntry)GetComponent<Collectable>().unlock;
            }
            else if(pickupType == VisualType.DynamicPickup)
            {
                tex = (GraffitiAppEntry)GetComponent<DynamicPickup>().unlock;
            }
            if(tex != null)
            {
                // Sizes not listed keep the quad's existing scale; L doubles the width, and XL
                // also halves the height.
                switch (tex.Size)
                {
                    case GraffitiSize.M:
                        visualTransform.localScale = new Vector3(1f, 1f, 1f);
                        break;
                    case GraffitiSize.L:
                        visualTransform.localScale = new Vector3(2f, 1f, 1f);
                        break;
                    case GraffitiSize.XL:
                        visualTransform.localScale = new Vector3(2f, 0.5f, 1f);
                        break;
                }

                // Reading material gives this renderer its own material instance, so other
                // renderers sharing the asset are not retextured.
                visualTransform.GetComponent<MeshRenderer>().material.mainTexture = tex.GraffitiTexture;
            }
        }

        private enum VisualType { Collectable, DynamicPickup }
    }
}

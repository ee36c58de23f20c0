/*
 * Groups the images under this object as targets for one graffiti size; Targets stays null until
 * Initalize collects them from its children.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Reptile.Phone
{
    public class GraffitiInfoPanelTargetSet : MonoBehaviour
    {
        public GraffitiSize GraffitiSize => m_GraffitiSize;
        public Image[] Targets { get; private set; }

        [SerializeField]
        private GraffitiSize m_GraffitiSize = GraffitiSize.M;

        public void Initalize()
        {
            Targets = GetComponentsInChildren<Image>();
        }
    }
}

/*
 * Asset bundling a minimap prefab with its placement data and material. The map controller spawns
 * the prefab under its anchor, applies the position and rotation offsets as local values, and
 * writes gradient colors into the material.
 */
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(menuName = "Reptile/Phone/Minimap/New Map")]
    public class Map : ScriptableObject
    {
        #region Publics
        public GameObject MapObject { get { return m_MapObject; } }
        public float ScaleFactor { get { return m_ScaleFactor; } }

        /// <summary>
        /// offset is without scale factored in
        /// </summary>
        public Vector3 PositionOffset { get { return m_PositionOffset; } }
        public Vector3 EulerOffset { get { return m_EulerOffset; } }
        public Material MapMaterial { get { return mapMaterial; } }
        #endregion

        #region Privates
        [SerializeField]
        private GameObject m_MapObject;
        [SerializeField]
        private float m_ScaleFactor = 1;
        [SerializeField]
        [Tooltip("Offset is without scale factored in")]
        private Vector3 m_PositionOffset = Vector3.zero;
        /// <summary>
        /// Euler angles in degrees, applied as the spawned map's local rotation.
        /// </summary>
        [SerializeField]
        private Vector3 m_EulerOffset = Vector3.zero;
        /// <summary>
        /// The controller's SetMapGradient writes the _ColorLow and _ColorHigh properties on this
        /// material.
        /// </summary>
        [SerializeField]
        private Material mapMaterial;
        #endregion
    }
}

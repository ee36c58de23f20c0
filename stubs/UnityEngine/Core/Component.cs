// Stand-in for the Unity engine: Component and Behaviour.
namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject m_gameObject;

        internal void Attach(GameObject owner)
        {
            m_gameObject = owner;
        }

        /// <summary>
        /// After the component is destroyed, this still returns the object it was on; Unity throws
        /// a MissingReferenceException instead.
        /// </summary>
        public GameObject gameObject => m_gameObject;

        public Transform transform => m_gameObject.transform;

        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            Lifecycle.DestroyComponent(this);
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        /// <summary>Enabling sends OnEnable, disabling OnDisable, when the object is active.</summary>
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (value == m_enabled)
                {
                    return;
                }
                m_enabled = value;
                Lifecycle.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_enabled && gameObject != null && gameObject.activeInHierarchy;
    }
}

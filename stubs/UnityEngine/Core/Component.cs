// Stand-in for the Unity engine: Component and Behaviour.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject m_gameObject;

        internal void Attach(GameObject owner)
        {
            m_gameObject = owner;
        }

        public GameObject gameObject => m_gameObject;

        public Transform transform => m_gameObject.transform;

        public string tag
        {
            get => m_gameObject.tag;
            set => m_gameObject.tag = value;
        }

        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => m_gameObject.GetComponentInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentsInParent<T>(includeInactive);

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

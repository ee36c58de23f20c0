// Stand-in for the Unity engine: GameObject (components, activation, tags, scene).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool m_activeSelf = true;
        internal int sceneHandle;
        internal bool isPrefab;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Engine.Register(this);
            AddComponent(typeof(Transform));
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is accepted here; Unity allows only layers 0 to 31 and logs an error for other
        /// values.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string can be set as the tag here; Unity throws a UnityException for a tag that is
        /// not defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (isPrefab || isDestroyed || !m_activeSelf)
                {
                    return false;
                }
                Transform parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public Scene scene => new Scene(transform.root.gameObject.sceneHandle);

        public void SetActive(bool value)
        {
            if (value == m_activeSelf)
            {
                return;
            }
            Transform parent = transform.parent;
            bool parentActive = parent == null ? !isPrefab : parent.gameObject.activeInHierarchy;
            m_activeSelf = value;
            if (parentActive)
            {
                if (value)
                {
                    Lifecycle.Activate(this);
                }
                else
                {
                    Lifecycle.Deactivate(this);
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) && components.Count > 0)
            {
                return null;
            }
            if (componentType == typeof(RectTransform) && components.Count > 0 && !(components[0] is RectTransform))
            {
                // A GameObject has one Transform: a RectTransform takes the plain one's place.
                RectTransform rect = new RectTransform();
                rect.Attach(this);
                rect.TakeOver((Transform)components[0]);
                components[0] = rect;
                return rect;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            return AddComponentOnly(componentType);
        }

        /// <summary>Adds the component without its required ones (a clone brings them itself).</summary>
        internal Component AddComponentOnly(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.Attach(this);
            components.Add(component);
            Lifecycle.Added(component);
            return component;
        }

        internal void SetActiveSelf(bool value)
        {
            m_activeSelf = value;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && c)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            Collect(typeof(T), false, true, result);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            Collect(typeof(T), true, includeInactive, result, true);
            return result.Count > 0 ? result[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            Collect(typeof(T), true, includeInactive, result);
            return result.ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T c = t.gameObject.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return default;
        }

        /// <summary>Adds this object's (and with children, its hierarchy's) components of the type, depth first.</summary>
        private void Collect<T>(Type type, bool children, bool includeInactive, List<T> result, bool firstOnly = false, bool from = true)
        {
            // The object searched from always counts; below it, objects count along their own
            // active flags (a prefab is in no scene; a menu or a model copy sets itself up while
            // it is hidden).
            if (!includeInactive && !from && !(m_activeSelf && !isDestroyed))
            {
                return;
            }
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && c)
                {
                    result.Add((T)(object)c);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            if (children)
            {
                foreach (Transform child in transform.children)
                {
                    child.gameObject.Collect(type, true, includeInactive, result, firstOnly, false);
                    if (firstOnly && result.Count > 0)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>The first active object with the name; a path ("a/b") is followed through children.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if (go.activeInHierarchy && go.name == parts[parts.Length - 1] && MatchesPath(go.transform, parts))
                {
                    return go;
                }
            }
            return null;
        }

        private static bool MatchesPath(Transform t, string[] parts)
        {
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (parts[i].Length == 0 && i == 0)
                {
                    return t == null;
                }
                if (t == null || t.name != parts[i])
                {
                    return false;
                }
                t = t.parent;
            }
            return true;
        }

        /// <summary>
        /// A tag that is not defined returns an empty array here, unlike Unity, which throws a
        /// UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if (go.activeInHierarchy && go.tag == tag)
                {
                    result.Add(go);
                }
            }
            return result.ToArray();
        }

        internal void MoveToScene(int handle)
        {
            sceneHandle = handle;
        }

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            Lifecycle.DestroyGameObject(this);
        }
    }
}

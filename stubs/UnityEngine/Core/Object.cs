// Stand-in for the Unity engine: UnityEngine.Object (identity, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId = 1;
        private int instanceId;
        internal bool isDestroyed;

        // Lifecycle state kept by the engine: Awake sent, OnEnable sent (and no OnDisable since),
        // Start sent, messages held back until the object is fully built.
        internal bool awoken;
        internal bool enableSent;
        internal bool started;
        internal bool held;

        public Object()
        {
            instanceId = nextInstanceId++;
        }

        private string m_name = "";

        /// <summary>A component's name is its GameObject's.</summary>
        public string name
        {
            get => this is Component c && (object)c.gameObject != null ? c.gameObject.name : m_name;
            set
            {
                if (this is Component c && (object)c.gameObject != null)
                {
                    c.gameObject.name = value;
                }
                else
                {
                    m_name = value;
                }
            }
        }

        public int GetInstanceID() => instanceId;

        /// <summary>A field-for-field copy with its own identity.</summary>
        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = nextInstanceId++;
            copy.awoken = copy.enableSent = copy.started = copy.held = false;
            return copy;
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override int GetHashCode() => instanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.isDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        /// <summary>Marks the object for destruction at the end of the frame (or after t seconds).</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj)
            {
                Engine.ScheduleDestroy(obj, t);
            }
        }

        /// <summary>Destroys the object at once, not at the end of the frame.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                obj.DestroyNow();
            }
        }

        /// <summary>Destroys this object now: sends OnDisable/OnDestroy and detaches it.</summary>
        internal virtual void DestroyNow()
        {
            isDestroyed = true;
            Engine.Forget(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadHandle);
            }
        }

        /// <summary>The first active object of the type in the loaded scenes.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            List<Object> found = Engine.FindObjects(typeof(T), false);
            return found.Count > 0 ? (T)found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.FindObjects(typeof(T), includeInactive).ConvertAll(o => (T)o).ToArray();

        /// <summary>
        /// Any Object can call print in this stub, because it is declared on Object; in Unity,
        /// print is a member of MonoBehaviour.
        /// </summary>
        public static void print(object message) => Debug.Log(message);
    }
}

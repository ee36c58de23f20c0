// Stand-in for the Unity engine: ScriptableObject.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>Creates the asset and sends Awake and OnEnable.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.Created(instance);
            return instance;
        }

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            Lifecycle.DestroyAsset(this);
        }
    }
}

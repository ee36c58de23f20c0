// Stand-in for the Unity engine: the script messages (Awake, OnEnable, Start, OnDisable, OnDestroy...) sent by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Sends the engine's messages to MonoBehaviours and ScriptableObjects, finding the methods by name.</summary>
    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<Object> held = new List<Object>();
        private static int holdDepth;

        internal static void Reset()
        {
            held.Clear();
            holdDepth = 0;
        }

        #region Sending

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (methods.TryGetValue((type, message), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(flags))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    // Only methods with no parameter, or with one bool or Collider parameter, are
                    // found. A message whose one parameter has another type, such as
                    // OnCollisionEnter(Collision), is never found and never sent here, though
                    // Unity calls it.
                    bool takesArgument = parameters.Length == 1 && (parameters[0].ParameterType == typeof(bool) || parameters[0].ParameterType == typeof(Collider));
                    if (method.Name == message && (parameters.Length == 0 || takesArgument) && !method.IsAbstract && !method.ContainsGenericParameters)
                    {
                        found = method;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            methods[(type, message)] = found;
            return found;
        }

        internal static bool HasMessage(Object target, string message) => FindMessage(target.GetType(), message) != null;

        /// <summary>Calls the message on the target if its class declares it; an exception is logged, as the engine does.</summary>
        internal static void Send(Object target, string message, object argument = null)
        {
            MethodInfo method = FindMessage(target.GetType(), message);
            if (method == null)
            {
                return;
            }
            object[] args = method.GetParameters().Length == 0 ? null : new[] { argument ?? false };
            try
            {
                // Here a coroutine is started for any message that returns an IEnumerator. Unity
                // runs only some messages, such as Start, as coroutines, and does not run one
                // returned from Awake, OnEnable or Update.
                object result = method.Invoke(target, args);
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour behaviour)
                {
                    // Start (and the other messages) may be coroutines.
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
        }

        /// <summary>Sends the message to every awake MonoBehaviour (OnApplicationQuit, OnApplicationFocus, OnApplicationPause).</summary>
        internal static void SendToAll(string message, object argument)
        {
            foreach (MonoBehaviour behaviour in Engine.LiveBehaviours())
            {
                if (behaviour.awoken && !behaviour.isDestroyed)
                {
                    Send(behaviour, message, argument);
                }
            }
        }

        #endregion

        #region Holding messages while objects are built

        /// <summary>
        /// Runs the build; the objects it creates get Awake and OnEnable only once it returns, after
        /// their fields are set, as objects loaded from a scene or cloned do.
        /// </summary>
        internal static void Hold(Action build)
        {
            holdDepth++;
            try
            {
                build();
            }
            finally
            {
                holdDepth--;
            }
            if (holdDepth == 0)
            {
                Release();
            }
        }

        private static void Release()
        {
            Object[] objects = held.ToArray();
            held.Clear();
            foreach (Object o in objects)
            {
                o.held = false;
            }
            foreach (Object o in objects)
            {
                if (o.isDestroyed)
                {
                    continue;
                }
                if (o is ScriptableObject asset)
                {
                    AwakeAndEnable(asset);
                }
                else if (o is MonoBehaviour behaviour && behaviour.gameObject.activeInHierarchy)
                {
                    AwakeAndEnable(behaviour);
                }
            }
        }

        private static bool Hold(Object o)
        {
            if (holdDepth == 0)
            {
                return false;
            }
            o.held = true;
            held.Add(o);
            return true;
        }

        #endregion

        #region Creation and activation

        internal static void Added(Component component)
        {
            if (component is MonoBehaviour behaviour && !component.gameObject.isPrefab && !Hold(behaviour) && component.gameObject.activeInHierarchy)
            {
                AwakeAndEnable(behaviour);
            }
        }

        internal static void Created(ScriptableObject asset)
        {
            if (!Hold(asset))
            {
                AwakeAndEnable(asset);
            }
        }

        private static void AwakeAndEnable(Object target)
        {
            if (!target.awoken)
            {
                target.awoken = true;
                Send(target, "Awake");
            }
            bool enabled = target is Behaviour behaviour ? behaviour.enabled && behaviour.gameObject.activeInHierarchy : true;
            if (enabled && !target.enableSent && !target.isDestroyed)
            {
                target.enableSent = true;
                Send(target, "OnEnable");
            }
        }

        /// <summary>The object became active in the hierarchy: Awake (first time) and OnEnable down its active children.</summary>
        internal static void Activate(GameObject go)
        {
            if (go.isPrefab || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in go.components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.held && !behaviour.isDestroyed && go.activeInHierarchy)
                {
                    AwakeAndEnable(behaviour);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Activate(child.gameObject);
            }
        }

        /// <summary>The object became inactive in the hierarchy: OnDisable down its children, whose coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    Disable(behaviour);
                    Coroutines.StopAll(behaviour);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        private static void Disable(Object target)
        {
            if (target.enableSent)
            {
                target.enableSent = false;
                Send(target, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour) || !behaviour.awoken || behaviour.held || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            if (behaviour.enabled && !behaviour.enableSent)
            {
                behaviour.enableSent = true;
                Send(behaviour, "OnEnable");
            }
            else if (!behaviour.enabled)
            {
                Disable(behaviour);
            }
        }

        #endregion

        #region Destruction

        /// <summary>OnDisable then OnDestroy through the hierarchy; then every object in it reads as null.</summary>
        internal static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(go, all);
            foreach (GameObject g in all)
            {
                foreach (Component component in g.components.ToArray())
                {
                    Disable(component);
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component component in g.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        Coroutines.StopAll(behaviour);
                    }
                    if (component.awoken)
                    {
                        component.awoken = false;
                        Send(component, "OnDestroy");
                    }
                }
            }
            go.transform.parent?.children.Remove(go.transform);
            foreach (GameObject g in all)
            {
                foreach (Component component in g.components)
                {
                    component.isDestroyed = true;
                }
                g.isDestroyed = true;
                Engine.Forget(g);
            }
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, all);
            }
        }

        internal static void DestroyComponent(Component component)
        {
            if (component is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            // A component that another component on the object requires through RequireComponent
            // is still removed here; Unity logs an error and keeps it.
            Disable(component);
            if (component is MonoBehaviour behaviour)
            {
                Coroutines.StopAll(behaviour);
            }
            if (component.awoken)
            {
                component.awoken = false;
                Send(component, "OnDestroy");
            }
            component.gameObject.components.Remove(component);
            component.isDestroyed = true;
        }

        internal static void DestroyAsset(ScriptableObject asset)
        {
            Disable(asset);
            if (asset.awoken)
            {
                asset.awoken = false;
                Send(asset, "OnDestroy");
            }
            asset.isDestroyed = true;
        }

        #endregion

        #region Frame messages

        /// <summary>Sends Start to the enabled, active behaviours that have not had it yet.</summary>
        internal static void RunStarts()
        {
            foreach (MonoBehaviour behaviour in Engine.LiveBehaviours())
            {
                if (!behaviour.started && IsRunning(behaviour))
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
        }

        /// <summary>Sends a frame message (Update, LateUpdate, FixedUpdate) to every started, enabled, active behaviour.</summary>
        internal static void RunFrameMessage(string message)
        {
            foreach (MonoBehaviour behaviour in Engine.LiveBehaviours())
            {
                if (behaviour.started && IsRunning(behaviour) && HasMessage(behaviour, message))
                {
                    Send(behaviour, message);
                }
            }
        }

        private static bool IsRunning(MonoBehaviour behaviour) =>
            !behaviour.isDestroyed && behaviour.enableSent && !behaviour.held && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        #endregion
    }
}

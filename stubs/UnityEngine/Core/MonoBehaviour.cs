// Stand-in for the Unity engine: MonoBehaviour (coroutines; messages are sent by Lifecycle).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new System.NullReferenceException("routine is null");
            }
            // Neither StartCoroutine overload checks whether the GameObject is active, unlike
            // Unity, which logs an error and returns null when it is inactive in the hierarchy.
            return Coroutines.Start(this, routine, null);
        }

        /// <summary>Starts the IEnumerator method of that name on this behaviour.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Coroutines.Start(this, (IEnumerator)method.Invoke(this, null), methodName);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.Root == routine);

        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.MethodName == methodName);

        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);
    }
}

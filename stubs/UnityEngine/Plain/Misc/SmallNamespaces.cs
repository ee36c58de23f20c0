// Stand-in for the Unity engine: UnityEngine.Diagnostics, UnityEngine.Serialization, and the UnityEngine.U2D and UnityEngine.Animations namespaces the code names in its usings.
using System;

namespace UnityEngine.Diagnostics
{
    public enum ForcedCrashCategory
    {
        AccessViolation = 0,
        FatalError = 1,
        Abort = 2,
        PureVirtualFunction = 3,
    }

    public static class Utils
    {
        /// <summary>Ends the process at once, as the engine's forced crash does.</summary>
        public static void ForceCrash(ForcedCrashCategory crashCategory)
        {
            Environment.FailFast("UnityEngine.Diagnostics.Utils.ForceCrash: " + crashCategory);
        }
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>Names a field's earlier name for the engine's deserializer.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
            this.oldName = oldName;
        }

        public string oldName { get; }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>Only here so the namespace exists for the code's using.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Animations
{
    /// <summary>Only here so the namespace exists for the code's using.</summary>
    internal static class NamespaceMarker
    {
    }
}

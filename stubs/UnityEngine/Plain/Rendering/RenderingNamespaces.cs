// Stand-in for the Unity engine: UnityEngine.Rendering, UnityEngine.Experimental.Rendering and the PostProcessing package's volume; plain: values are kept, nothing is rendered.
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Declares a few rendering enums with fixed values and bare types; CommandBuffer holds only a
    /// name and records no commands.
    /// </summary>
    public enum CameraEvent
    {
        BeforeReflections = 21,
        AfterReflections = 22,
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "";
    }

    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3,
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_UNorm = 8,
        D16_UNorm = 90,
        D32_SFloat_S8_UInt = 94,
    }

    public enum DefaultFormat
    {
        LDR = 0,
        HDR = 1,
    }

    [System.Flags]
    public enum TextureCreationFlags
    {
        None = 0,
        MipChain = 1,
        Crunch = 64,
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessProfile : ScriptableObject
    {
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile { get; set; }
    }
}

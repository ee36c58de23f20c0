// Stand-in for the Unity engine: Light, RenderSettings, Graphics and Gizmos; plain: settings are kept, nothing is lit or drawn.
namespace UnityEngine
{
    public class Light : Behaviour
    {
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }

    public static class Graphics
    {
        /// <summary>Nothing is drawn: the destination is left as it was.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>Gizmos are an editor view; nothing is drawn.</summary>
        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}

// Stand-in for the DOTween library: the interpolation of each value type a tweener drives.
using UnityEngine;

namespace DG.Tweening.Plugins
{
    internal static class ValuePlugins
    {
        internal delegate T Lerp<T>(T a, T b, float t);

        internal static readonly Lerp<float> Float = (a, b, t) => a + (b - a) * t;

        internal static readonly Lerp<Vector2> Vector2 = (a, b, t) => new UnityEngine.Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);

        internal static readonly Lerp<Vector3> Vector3 = (a, b, t) => new UnityEngine.Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);

        internal static readonly Lerp<Color> Color = (a, b, t) => new UnityEngine.Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// These carry no settings in this stub. DOTween's options carry snapping, and for vectors an
    /// axis constraint.
    /// </summary>
    public struct FloatOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }
}

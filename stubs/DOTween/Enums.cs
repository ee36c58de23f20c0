// Stand-in for the DOTween library: the Ease, UpdateType, LogBehaviour and RotateMode enums.
namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InBack,
        OutBack,
        InOutBack
    }

    /// <summary>Normal tweens advance in the engine's frame loop; Manual ones only in DOTween.ManualUpdate.</summary>
    public enum UpdateType
    {
        Normal,
        Manual
    }

    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly
    }

    public enum RotateMode
    {
        /// <summary>Shortest way to the end angles, never beyond 360 degrees.</summary>
        Fast,
        /// <summary>Straight from the start angles to the end angles as given, beyond 360 if so.</summary>
        FastBeyond360
    }

    public delegate void TweenCallback();
}

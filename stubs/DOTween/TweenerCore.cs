// Stand-in for the DOTween library: TweenerCore (a tweener driving one value through a getter and setter) and its getter/setter delegates.
using DG.Tweening.Plugins;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>Takes the start value through the getter when it first plays, then sets the eased value each update.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal T1 startValue;
        internal T1 endValue;
        private readonly DOGetter<T1> getter;
        private readonly DOSetter<T1> setter;
        private readonly ValuePlugins.Lerp<T1> lerp;
        private bool captured;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T1 endValue, float duration, ValuePlugins.Lerp<T1> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Render(float fraction)
        {
            if (!captured)
            {
                startValue = getter();
                captured = true;
            }
            float eased = EaseCurves.Evaluate(ease, easeCurve, fraction);
            setter(eased == 1f ? endValue : eased == 0f ? startValue : lerp(startValue, endValue, eased));
        }
    }
}

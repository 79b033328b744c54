// Stand-in for DOTween (not the real library): the base of the plugins that compute and write a tweener's value.
using DG.Tweening.Core;

namespace DG.Tweening.Plugins.Core
{
    public abstract class ABSTweenPlugin<T1, T2, TPlugOptions> where TPlugOptions : struct
    {
        public abstract T2 ConvertToStartValue(T1 value);

        public abstract void EvaluateAndApply(TPlugOptions options, DOGetter<T1> getter, DOSetter<T1> setter, T2 startValue, T2 endValue, float easedPosition);
    }
}

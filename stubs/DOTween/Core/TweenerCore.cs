// Stand-in for DOTween (not the real library): a tweener of a value read and written through getter and setter by a plugin.
using DG.Tweening.Plugins.Core;

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public T2 startValue;
        public T2 endValue;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        public TPlugOptions plugOptions;

        private readonly ABSTweenPlugin<T1, T2, TPlugOptions> tweenPlugin;

        internal TweenerCore(ABSTweenPlugin<T1, T2, TPlugOptions> plugin)
        {
            tweenPlugin = plugin;
        }

        protected override void Startup()
        {
            startValue = tweenPlugin.ConvertToStartValue(getter());
        }

        protected override void Apply(float easedPosition)
        {
            tweenPlugin.EvaluateAndApply(plugOptions, getter, setter, startValue, endValue, easedPosition);
        }
    }
}

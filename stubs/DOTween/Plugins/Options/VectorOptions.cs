// Stand-in for DOTween (not the real library): the options of a vector tween.
namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions
    {
        public AxisConstraint axisConstraint;
        public bool snapping;
    }
}

// Stand-in for DOTween (not the real library): the single axis a vector tween may be limited to.
namespace DG.Tweening
{
    public enum AxisConstraint
    {
        None = 0,
        X = 2,
        Y = 4,
        Z = 8
    }
}

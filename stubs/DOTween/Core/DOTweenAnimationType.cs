// Stand-in for DOTween (not the real library): what a DOTweenAnimation animates (None only waits out its time).
namespace DG.Tweening.Core
{
    public enum DOTweenAnimationType
    {
        None,
        LocalMove,
        Scale
    }
}

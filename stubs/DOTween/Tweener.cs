// Stand-in for DOTween (not the real library): a tween that changes one value.
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
    }
}

// Stand-in for DOTween (not the real library): the ease curves a tween can use.
namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        OutBack
    }
}

// Stand-in for DOTween (not the real library): the callback a tween raises on completion.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}

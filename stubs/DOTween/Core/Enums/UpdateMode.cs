// Stand-in for DOTween (not the real library): how a tween reaches a position (a frame's update, or a jump that fires nothing by itself).
namespace DG.Tweening.Core.Enums
{
    public enum UpdateMode
    {
        Update,
        Goto
    }
}

// Stand-in for DOTween (not the real library): the tween of a Transform's local y position.
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => target.localPosition, x => target.localPosition = x, new Vector3(0f, endValue, 0f), duration);
            t.target = target;
            t.plugOptions = new VectorOptions { axisConstraint = AxisConstraint.Y, snapping = snapping };
            return t;
        }
    }
}

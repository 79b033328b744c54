// Stand-in for DOTween (not the real library): tweens of a Transform's local position and scale.
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration);
            t.target = target;
            t.plugOptions.snapping = snapping;
            return t;
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => target.localPosition, x => target.localPosition = x, new Vector3(0f, endValue, 0f), duration);
            t.target = target;
            t.plugOptions = new VectorOptions { axisConstraint = AxisConstraint.Y, snapping = snapping };
            return t;
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var t = DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration);
            t.target = target;
            return t;
        }
    }
}

// Stand-in for DOTween (not the real library): a view's tween set up in its fields, built paused in Awake and kept after completion.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : ABSAnimationComponent
    {
        public string id = "";
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;

        private void Awake()
        {
            // The views' tweens only time their delay and duration; nothing moves.
            Vector3 none = Vector3.zero;
            tween = DOTween.To(() => none, x => none = x, none, duration);
            tween.target = this;

            tween.SetId(id).SetDelay(delay).SetEase(easeType).SetAutoKill(false).OnComplete(onComplete.Invoke);
            tween.Pause();
        }
    }
}

// Stand-in for DOTween (not the real library): a view's tween set up in its fields, built paused in Awake and kept after completion.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : ABSAnimationComponent
    {
        public DOTweenAnimationType animationType = DOTweenAnimationType.None;
        public string id = "";
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public Vector3 endValueV3;

        private void Awake()
        {
            switch (animationType)
            {
                case DOTweenAnimationType.LocalMove:
                    tween = transform.DOLocalMove(endValueV3, duration);
                    break;
                case DOTweenAnimationType.Scale:
                    tween = transform.DOScale(endValueV3, duration);
                    break;
                default:
                    Vector3 none = Vector3.zero;
                    tween = DOTween.To(() => none, x => none = x, none, duration);
                    tween.target = this;
                    break;
            }

            tween.SetId(id).SetDelay(delay).SetEase(easeType).SetAutoKill(false).OnComplete(onComplete.Invoke);
            tween.Pause();
        }
    }
}

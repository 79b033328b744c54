// Stand-in for DOTween (not the real library): maps a tween's elapsed time to its eased progress.
namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        public static float Evaluate(Ease easeType, float time, float duration)
        {
            if (duration <= 0f)
            {
                return 1f;
            }

            float t = time / duration;
            switch (easeType)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuad:
                    return t * t;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.OutBack:
                    t -= 1f;
                    // The overshoot is fixed at 1.70158 here; DOTween takes it from the tween's
                    // overshoot setting.
                    return t * t * (2.70158f * t + 1.70158f) + 1f;
                default:
                    return -t * (t - 2f);
            }
        }
    }
}

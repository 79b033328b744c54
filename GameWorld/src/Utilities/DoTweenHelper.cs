/*
 * Drives show and hide animations on DOTween animation components by telling tweens apart by their
 * string id, "Show" or "Hide". Components without a tween, or with a non-string id, are skipped.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using DG.Tweening.Core.Enums;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace GameWorld.Utilities
{
    public static class DoTweenHelper
    {
        /// <summary>
        /// Restarts each "Show" tween that is not already playing, so repeated calls do not jump a
        /// running show back to its start. It pauses each "Hide" tween so a hide in progress stops
        /// fighting the show.
        /// </summary>
        public static void Show(ABSAnimationComponent[] anims)
        {
            for (int i = 0; i < anims.Length; i++)
            {
                var tween = anims[i].tween;
                if (tween == null)
                {
                    continue;
                }

                if (tween.id as string == "Show")
                {
                    if (!tween.IsPlaying())
                    {
                        tween.Restart(true);
                    }
                }
                else if (tween.id as string == "Hide")
                {
                    tween.Pause();
                }
            }
        }
        /// <summary>
        /// Each "Hide" tween gets a completion callback that deactivates go, then restarts from the
        /// beginning. The object disappears only when the animation ends. Setting OnComplete
        /// replaces any earlier completion callback on that tween.
        /// </summary>
        public static void Hide(ABSAnimationComponent[] anims, GameObject go)
        {
            for (int i = 0; i < anims.Length; i++)
            {
                var tween = anims[i].tween;
                if (tween == null)
                {
                    continue;
                }

                if (tween.id as string == "Hide")
                {
                    tween.OnComplete(() => { go.SetActive(false); });
                    tween.Restart(true);
                }
            }
        }
    }
}

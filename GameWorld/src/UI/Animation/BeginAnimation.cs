/*
 * Runs an opening sequence of DOTween animations as a chain of completion callbacks and reports
 * its end to the caller. Awake looks up the animation components on the assigned objects and
 * attaches listeners. The left gun's completion starts the boom; the boom's completion hides the
 * guns and the boom and starts the begin node; the begin node's completion hides it and invokes
 * the callback passed to Play. Play stores that callback, restarts both gun tweens and activates
 * the object, and HideElement deactivates it.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace GameWorld.UI.Animation
{
    public sealed class BeginAnimation : MonoBehaviour
    {
		[SerializeField]
		private GameObject leftGun;
		
		[SerializeField]
		private GameObject rightGun;
		
		[SerializeField]
		private GameObject beginNode;
		
		[SerializeField]
		private GameObject boom;
		
		[SerializeField]
		private GameObject ring;

        /// <summary>
        /// Setting test to true, for example in the inspector, replays the gun animation once on
        /// the next Update and clears the flag.
        /// </summary>
        public bool test = false;

        private DG.Tweening.Core.ABSAnimationComponent leftGunTween;
		
		private DG.Tweening.Core.ABSAnimationComponent rightGunTween;
		
		private DG.Tweening.Core.ABSAnimationComponent beginNodeTween;
		
		private DG.Tweening.Core.ABSAnimationComponent boomTween;
		
		private DG.Tweening.Core.ABSAnimationComponent ringTween;

        private Action completeCallback;

        /// <summary>
        /// 播放动画
        /// </summary>
        public void Play(Action completeHandler)
        {
            completeCallback = completeHandler;
            PlayGunAnimation();
            this.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// 隐藏元素
        /// </summary>
        public void HideElement()
        {
            this.gameObject.SetActive(false);
        }

        public void OnGunTweenComplete()
        {
            PlayBoomTween();
        }

        public void OnBoomTweenComplete()
        {
            boom.SetActive(false);
            leftGun.SetActive(false);
            rightGun.SetActive(false);
            PlayBeginAnimation();
        }

        private void Awake()
        {
            leftGunTween = leftGun.GetComponent<DG.Tweening.Core.ABSAnimationComponent>();
            // Only the left gun's completion advances the chain; the right gun's tween plays
            // alongside it with no listener attached.
            leftGunTween.onComplete.AddListener(OnGunTweenComplete);
            rightGunTween = rightGun.GetComponent<DG.Tweening.Core.ABSAnimationComponent>();
            boomTween = boom.GetComponent<DG.Tweening.Core.ABSAnimationComponent>();
            boomTween.onComplete.AddListener(OnBoomTweenComplete);
            beginNodeTween = beginNode.GetComponent<DG.Tweening.Core.ABSAnimationComponent>();
            // The callback runs after the begin node hides; completeCallback is replaced on every Play.
            beginNodeTween.onComplete.AddListener(() => 
            {
                beginNode.SetActive(false);
                completeCallback?.Invoke();
            });
            ringTween = ring.GetComponent<DG.Tweening.Core.ABSAnimationComponent>();
        }

        private void Update()
        {
            if (test)
            {
                test = false;
                PlayGunAnimation();
            }
        }

        private void PlayGunAnimation()
        {
            // Restart(true) replays each tween from its start, including any delay, and the gun
            // object is activated after its tween restarts.
            leftGunTween.tween.Restart(true);
            leftGun.SetActive(true);
            rightGunTween.tween.Restart(true);
            rightGun.SetActive(true);
        }

        private void PlayBoomTween()
        {
            boomTween.tween.Restart(true);
            boom.SetActive(true);
        }

        private void PlayBeginAnimation()
        {
            beginNodeTween.tween.Restart(true);
            beginNode.SetActive(true);
        }
    }
}

// Stand-in for DOTween (not the real library): a timed tween with delay, ease, play state and one completion callback.
using System;
using DG.Tweening.Core.Easing;
using DG.Tweening.Core.Enums;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public object id;
        /// <summary>Object the tween animates; once it is destroyed the tween is killed.</summary>
        public object target;

        internal float duration;
        internal float delay;
        internal Ease easeType = Ease.OutQuad;
        internal bool autoKill = true;
        internal TweenCallback onComplete;

        private float elapsed;
        private bool isPlaying;
        private bool isComplete;
        private bool isStarted;
        private bool isKilled;

        /// <summary>Rewinds to the start values and plays again; a killed tween stays dead.</summary>
        public void Restart(bool includeDelay = true)
        {
            if (isKilled)
            {
                return;
            }

            if (isStarted)
            {
                Goto(0f, UpdateMode.Goto);
            }
            elapsed = includeDelay ? 0f : delay;
            isComplete = false;
            isPlaying = true;
        }

        /// <summary>Jumps to the end and fires the completion callback.</summary>
        public void Complete()
        {
            if (isKilled || isComplete)
            {
                return;
            }

            Goto(duration, UpdateMode.Goto);
            OnCompleted();
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public bool IsPlaying()
        {
            return isPlaying && !isKilled;
        }

        internal void Play()
        {
            isPlaying = !isKilled && !isComplete;
        }

        internal void Kill()
        {
            isKilled = true;
            isPlaying = false;
            DOTween.Remove(this);
        }

        internal void Tick(float deltaTime)
        {
            UnityEngine.Object unityTarget = target as UnityEngine.Object;
            if (unityTarget is object && unityTarget == null)
            {
                Kill();
                return;
            }
            if (!isPlaying)
            {
                return;
            }

            elapsed += deltaTime;
            if (elapsed >= delay)
            {
                Goto(elapsed - delay, UpdateMode.Update);
            }
        }

        /// <summary>Sets the value at a position; only a frame's update completes the tween by itself.</summary>
        private void Goto(float position, UpdateMode mode)
        {
            if (!isStarted)
            {
                isStarted = true;
                Startup();
            }

            position = Math.Min(position, duration);
            Apply(EaseManager.Evaluate(easeType, position, duration));
            if (mode == UpdateMode.Update && position >= duration)
            {
                OnCompleted();
            }
        }

        private void OnCompleted()
        {
            isPlaying = false;
            isComplete = true;
            if (onComplete != null)
            {
                onComplete();
            }
            // The callback may have restarted it.
            if (autoKill && isComplete)
            {
                Kill();
            }
        }

        /// <summary>Reads the start values, on the first play past the delay.</summary>
        protected abstract void Startup();

        protected abstract void Apply(float easedPosition);
    }
}

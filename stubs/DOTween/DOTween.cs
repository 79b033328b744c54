// Stand-in for DOTween (not the real library): the static entry that inits the ticking component and keeps the live tweens.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static DOTweenComponent instance;
        private static readonly List<Tween> tweens = new List<Tween>();
        private static readonly Vector3Plugin vector3Plugin = new Vector3Plugin();

        /// <summary>Creates the component that ticks every tween each frame (once; later calls return it).</summary>
        public static DOTweenComponent Init()
        {
            if (instance == null)
            {
                instance = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            }
            return instance;
        }

        /// <summary>A tween of a Vector3 value; it plays at once and dies when complete.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>(vector3Plugin);
            t.getter = getter;
            t.setter = setter;
            t.endValue = endValue;
            t.duration = duration;
            Add(t);
            t.Play();
            return t;
        }

        internal static void Add(Tween t)
        {
            Init();
            if (!tweens.Contains(t))
            {
                tweens.Add(t);
            }
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static void Update(float deltaTime)
        {
            // A copy: callbacks may restart, create or kill tweens.
            foreach (var t in tweens.ToArray())
            {
                t.Tick(deltaTime);
            }
        }
    }
}

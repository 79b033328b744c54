// Stand-in for DOTween (not the real library): the base of the view components that own a tween.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace DG.Tweening.Core
{
    public abstract class ABSAnimationComponent : MonoBehaviour
    {
        public UnityEvent onComplete = new UnityEvent();

        [NonSerialized]
        public Tween tween;
    }
}

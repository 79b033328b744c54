/*
 * Plays a staged celebration built from DOTween animation components assigned in the inspector.
 * Play activates the object and restarts the base animation. OnBackGroundAnimComplete and
 * OnCloudAnimComplete are public hooks: the first restarts the rainbow, cloud and word animations,
 * and the second restarts the bang and shoutao animations. Stop deactivates the root and every
 * animation's object.
 */
using UnityEngine;
using DG.Tweening;

namespace GameWorld.UI.Animation
{
    public class AllGrandSlamAnimation : MonoBehaviour
    {
        [SerializeField]
        DG.Tweening.Core.ABSAnimationComponent anim;

        [SerializeField]
        DG.Tweening.Core.ABSAnimationComponent rainbowAnim;

        [SerializeField]
        DG.Tweening.Core.ABSAnimationComponent cloudAnim;

        [SerializeField]
        DG.Tweening.Core.ABSAnimationComponent shoutaoAnim;

        [SerializeField]
        DG.Tweening.Core.ABSAnimationComponent bangAnim;

        [SerializeField]
        DG.Tweening.Core.ABSAnimationComponent wordAnim;

        public void OnBackGroundAnimComplete()
        {
            // The null-conditional chain skips any unassigned component, and any component whose
            // tween has not been created yet.
            rainbowAnim?.tween?.Restart(true);
            cloudAnim?.tween?.Restart(true);
            wordAnim?.tween?.Restart(true);
        }

        public void OnCloudAnimComplete()
        {
            bangAnim?.tween?.Restart(true);
            shoutaoAnim?.tween?.Restart(true);
        }

        public void Play()
        {
            this.gameObject.SetActive(true);
            anim?.tween?.Restart(true);
        }

        public void Stop()
        {
            this.gameObject.SetActive(false);
            this.anim.gameObject.SetActive(false);
            this.rainbowAnim.gameObject.SetActive(false);
            this.cloudAnim.gameObject.SetActive(false);
            this.shoutaoAnim.gameObject.SetActive(false);
            this.bangAnim.gameObject.SetActive(false);
            this.wordAnim.gameObject.SetActive(false);
        }
    }
}

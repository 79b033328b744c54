/*
 * Loops a frame animation on a RawImage while voice input is active. Play shows the object and
 * starts the loop, Cancel makes the loop show the cancel texture and stop, and Stop hides the
 * object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace GameWorld.UI
{
    [AddComponentMenu("Voice Component")]
    public class VoiceComponent : MonoBehaviour
    {
        [SerializeField]
        private RawImage image = null;
        [SerializeField]
        private Texture2D[] animations = null;
        [SerializeField]
        private Texture2D cancel = null;

        private bool isPlaying = false;

        public void Play()
        {
            image.texture = animations[0];
            gameObject.SetActive(true);
            isPlaying = true;
            StartCoroutine(PlayAnimation());
        }

        public void Cancel()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            gameObject.SetActive(false);
        }

        private IEnumerator PlayAnimation()
        {
            for (int i = 0; i < animations.Length; ++i)
            {
                // Cancel takes effect only at this check, so the cancel texture can appear up to
                // 0.25 seconds later.
                if (!isPlaying)
                {
                    image.texture = cancel;
                    yield break;
                }

                // Each frame shows after a 0.25 second wait, so Play's first frame stays up that
                // long before frame 0 is set again.
                yield return new WaitForSeconds(0.25f);

                image.texture = animations[i];
                if (i == animations.Length - 1)
                {
                    // Setting i to -1 lets the loop's increment restart at 0, so the frames repeat
                    // until Cancel is called.
                    i = -1;
                }
            }
        }

    }
}

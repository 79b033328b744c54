/*
 * Plays voice and effect clips through a one-shot AudioSource and runs a separate background-music
 * source, keeping both volumes and an on/off flag in PlayerPrefs. The card-type overloads turn an
 * enum value into an array index and forward it to the (int, int) overload, which picks the male
 * or female array by its sex argument. The (int, bool) overload instead picks the common array or
 * the local player's gender, and is the overload gated by the flag. Awake restores the settings
 * and SaveAudioSetting writes them back under the same three keys.
 */
using UnityEngine;
using GameCommon.Common;

namespace GameWorld
{
    public class AudioManager : MonoBehaviour
    {
        [SerializeField]
        AudioClip[] maleAudio;
        [SerializeField]
        AudioClip[] femaleAudio;
        [SerializeField]
        AudioClip[] commonAudio;
        [SerializeField]
        AudioSource backGroundAudioSource;
        [SerializeField]
        AudioSource audioSource;

        /// <summary>
        /// A value of 1 makes PlayAudio(int, bool) return without playing, and any other value lets
        /// it play; it is saved as "OpenAudio" with a default of 0.
        /// </summary>
        int openAudio = 0;
        public float MusicVolume { get { return backGroundAudioSource.volume; } set { backGroundAudioSource.volume = value; } }
        public float AudioVolume { get { return audioSource.volume; } set { audioSource.volume = value; } }

        public int OpenAudio { get { return openAudio; } set { openAudio = value; } }

        public void PlayAudio(ComboCardType type, int sex)
        {
            int idx = (int)type;
            PlayAudio(idx, sex);
        }

        public void PlayAudio(FullCardType type, int sex)
        {
            if (type == FullCardType.Unknown)
                return;

            // The clip arrays are indexed in reverse enum order: an underlying value of 18 gives
            // index 0, and a value of 3 gives index 15.
            int idx = 18 - (int)type;
            PlayAudio(idx, sex);
        }

        public void PlayAudio(int idx,bool isCommon = false)
        {
            if(openAudio == 1)
            {
                return;
            }

            AudioClip clip = null;
            if (isCommon)
            {
                clip = commonAudio[idx];
            }
            else
            {
                // In this overload the gender comes from the local player, not from a caller
                // argument.
                if (GameWorld.localPlayer.Male)
                {
                    clip = maleAudio[idx];
                }
                else
                {
                    clip = femaleAudio[idx];
                }
            }
            // PlayOneShot lets clips overlap on one source, and the null-conditional skips
            // playback when no source is set.
            audioSource?.PlayOneShot(clip);
        }

        public void PlayAudio(int idx,int male)
        {
            AudioClip clip = null;
            // Any non-zero value selects the male clips; 0 selects the female clips.
            if (male != 0)
            {
                clip = maleAudio[idx];
            }
            else
            {
                clip = femaleAudio[idx];
            }

            audioSource?.PlayOneShot(clip);
        }

        public void PlayMusic()
        {
            // The isPlaying check stops repeated calls from restarting the track from its
            // beginning.
            if (!backGroundAudioSource.isPlaying)
            {
                backGroundAudioSource.Play();
            }
        }

        public void StopMusic()
        {
            backGroundAudioSource.Stop();
        }

        public void SaveAudioSetting()
        {
            PlayerPrefs.SetFloat("MusicVolume", backGroundAudioSource.volume);
            PlayerPrefs.SetFloat("AudioVolume", audioSource.volume);
            PlayerPrefs.SetInt("OpenAudio", openAudio);
        }

        void Awake()
        {
            // This replaces any AudioSource assigned in the inspector with the one on this
            // GameObject. The volumes fall back to 0.5 and 0.8 when no value is stored.
            audioSource = GetComponent<AudioSource>();
            backGroundAudioSource.volume = PlayerPrefs.GetFloat("MusicVolume", 0.5f);
            audioSource.volume = PlayerPrefs.GetFloat("AudioVolume", 0.8f);
            openAudio = PlayerPrefs.GetInt("OpenAudio", 0);
        }
    }
}

/*
 * Binds three sliders to the audio manager: music volume, sound volume, and a mute switch whose
 * value 0 means sound is on. The mute switch and the sound slider drive each other. The settings
 * are saved when the panel hides, and both opening and closing play the FLIPPAI clip.
 */
using UnityEngine;
using UnityEngine.UI;
using UISystem;
using CoreFoundation;
using GameProtocol.Protocols;
using DG.Tweening;
using GameWorld.Utilities;
using GameWorld.UI.Elements;

namespace GameWorld.UI
{
    public class SettingPanel : UIPanel
    {
        [SerializeField]
        private Slider musicSlider;
        [SerializeField]
        private Slider audioSlider;
        [SerializeField]
        private Slider closeVolumeSlider;

        /// <summary>
        /// Listeners are replaced on every refresh, so each slider runs its handler once.
        /// </summary>
        protected override void OnRefreshing()
        {
            base.OnRefreshing();

            musicSlider.value = GameWorld.audioManager.MusicVolume;
            musicSlider.onValueChanged.RemoveAllListeners();
            musicSlider?.onValueChanged.AddListener((value) =>
            {
                GameWorld.audioManager.MusicVolume = value;
            });

            closeVolumeSlider.value = GameWorld.audioManager.OpenAudio;
            closeVolumeSlider.onValueChanged.RemoveAllListeners();
            closeVolumeSlider?.onValueChanged.AddListener((value) =>
            {
                // The cast truncates the value: 0 re-enables the sound slider, and any other value
                // mutes and locks it.
                int openAudio = (int)value;
                GameWorld.audioManager.OpenAudio = openAudio;
                if (openAudio == 0)
                {
                    float savedVolume = GameWorld.audioManager.AudioVolume;

                    // A saved volume at or below 0.1 is replaced by 0.5. Otherwise, setting the
                    // slider to, say, 0.05 would make its listener flip the switch back to 1 and
                    // mute again.
                    audioSlider.value = savedVolume <= 0.1f ? 0.5f : savedVolume;
                    audioSlider.interactable = true;
                }
                else
                {
                    audioSlider.value = 0;
                    audioSlider.interactable = false;
                }
            });
            // Puts the sound slider in the state matching the switch: enabled with the saved
            // volume when sound is on, zeroed and locked when muted.
            if (closeVolumeSlider.value == 0)
            {
                audioSlider.value = GameWorld.audioManager.AudioVolume;
                audioSlider.interactable = true;
            }
            else
            {
                audioSlider.value = 0;
                audioSlider.interactable = false;
            }
            audioSlider.onValueChanged.RemoveAllListeners();
            audioSlider.onValueChanged.AddListener((value) =>
            {
                // While muted, changes such as the zeroing done by the switch listener are not
                // saved as the volume.
                if (GameWorld.audioManager.OpenAudio == 1)
                {
                    return;
                }

                GameWorld.audioManager.AudioVolume = value;

                // Dragging to 0.05 stores 0.05 and sets the switch to 1; the switch's listener
                // then zeroes and locks this slider.
                if (value <= 0.1f)
                {
                    closeVolumeSlider.value = 1;
                }
                else
                {
                    closeVolumeSlider.value = 0;
                }
            });
        }

        protected override void OnRequestHide()
        {
            base.OnRequestHide();

            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
        }

        protected override void OnRequestShow()
        {
            base.OnRequestShow();

            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
        }

        protected override void OnHiding()
        {
            base.OnHiding();

            GameWorld.audioManager.SaveAudioSetting();
        }
    }
}

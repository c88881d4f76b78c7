/*
 * Keeps the audio and vibration on/off settings, saves them in PlayerPrefs, and shows them on two
 * sets of UI: an indicator image, and a toggle button with a label. Awake loads both flags and
 * paints the UI. ToggleAudio and ToggleVibration flip a flag, repaint, save it and play a click.
 * Sound effects are looked up by name in the clips list. One-shots go through sfxSource, while the
 * looping fire sound has its own source so it can be faded out without affecting other effects.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Managers {
    /// <summary>
    /// Class that manages sound effects and vibration.
    /// </summary>
    public class SfxManager : MonoBehaviour {
        /// <summary>
        /// Set by the first instance to wake; any later instance destroys its own GameObject.
        /// </summary>
        public static SfxManager instance;

        /// <summary>
        /// Static so other code can read the settings without a reference, and written only by
        /// Awake and the toggles. Both start enabled on a fresh install because the PlayerPrefs
        /// reads below fall back to 1.
        /// </summary>
        public static bool IsVibrationEnabled { get; private set; }
        public static bool IsAudioEnabled { get; private set; }

        [Header("Audio")]
        [SerializeField] private Sprite audioOnSprite;
        [SerializeField] private Sprite audioOffSprite;
        [SerializeField] private Image audioImage;

        [Header("Audio Button")]
        [SerializeField] private Sprite audioButtonOnSprite;
        [SerializeField] private Sprite audioButtonOffSprite;
        [SerializeField] private Image audioButtonImage;
        [SerializeField] private Text audioButtonText;

        [Header("Vibration")]
        [SerializeField] private Sprite vibrationOnSprite;
        [SerializeField] private Sprite vibrationOffSprite;
        [SerializeField] private Image vibrationImage;

        [Header("Vibration Button")]
        [SerializeField] private Sprite vibrationButtonOnSprite;
        [SerializeField] private Sprite vibrationButtonOffSprite;
        [SerializeField] private Image vibrationButtonImage;
        [SerializeField] private Text vibrationButtonText;

        [Space]
        [SerializeField] private AudioSource sfxSource;
        [SerializeField] private AudioSource idleFireSource;
        [SerializeField] private List<NamedAudioClip> clips;

        private void Awake() {
            if (instance == null) {
                instance = this;
            } else {
                Destroy(gameObject);
            }
            // Prefs store 1 for on and 0 for off, so a missing key reads as enabled.
            IsVibrationEnabled = PlayerPrefs.GetInt("vibrationEnabled", 1) == 1;
            IsAudioEnabled = PlayerPrefs.GetInt("audioEnabled", 1) == 1;
            sfxSource.mute = !IsAudioEnabled;
            idleFireSource.mute = !IsAudioEnabled;
            audioImage.sprite = IsAudioEnabled ? audioOnSprite : audioOffSprite;
            // The button shows the action it would perform: while audio is on, it gets the off
            // sprite and the label "OFF", and the reverse while audio is off.
            audioButtonImage.sprite = IsAudioEnabled ? audioButtonOffSprite : audioButtonOnSprite;
            audioButtonText.text = IsAudioEnabled ? "OFF" : "ON";
            vibrationImage.sprite = IsVibrationEnabled ? vibrationOnSprite : vibrationOffSprite;
            vibrationButtonImage.sprite = IsVibrationEnabled ? vibrationButtonOffSprite : vibrationButtonOnSprite;
            vibrationButtonText.text = IsVibrationEnabled ? "OFF" : "ON";
        }

        /// <summary>
        /// Toggles audio in the game.
        /// </summary>
        public void ToggleAudio() {
            IsAudioEnabled = !IsAudioEnabled;
            // Muting the sources, and not only changing the flag, also silences clips already
            // playing, such as the idle fire loop.
            sfxSource.mute = !IsAudioEnabled;
            idleFireSource.mute = !IsAudioEnabled;
            audioImage.sprite = IsAudioEnabled ? audioOnSprite : audioOffSprite;
            audioButtonImage.sprite = IsAudioEnabled ? audioButtonOffSprite : audioButtonOnSprite;
            audioButtonText.text = IsAudioEnabled ? "OFF" : "ON";
            PlayerPrefs.SetInt("audioEnabled", IsAudioEnabled ? 1 : 0);
            // After audio has just been switched off, PlaySingle returns early, so this click is
            // heard only when audio is turned on.
            PlaySingle("UI Click");
        }

        /// <summary>
        /// Toggles vibration.
        /// </summary>
        public void ToggleVibration() {
            IsVibrationEnabled = !IsVibrationEnabled;
            vibrationImage.sprite = IsVibrationEnabled ? vibrationOnSprite : vibrationOffSprite;
            vibrationButtonImage.sprite = IsVibrationEnabled ? vibrationButtonOffSprite : vibrationButtonOnSprite;
            vibrationButtonText.text = IsVibrationEnabled ? "OFF" : "ON";
            PlayerPrefs.SetInt("vibrationEnabled", IsVibrationEnabled ? 1 : 0);
            PlaySingle("UI Click");
        }

        /// <summary>
        /// Plays idling fire.
        /// </summary>
        public void PlayIdleFire() {
            string clipName = "Flame Idle";
            // Returns quietly when no clip has this name; Single below throws if more than one
            // entry shares it.
            if (!clips.Any(x => x.name == clipName)) {
                return;
            }
            // Killing tweens on the source cancels a fade-out from StopIdleFire, whose completion
            // callback would otherwise stop the loop just restarted.
            DOTween.Kill(idleFireSource);
            var clip = clips.Single(x => x.name == clipName);
            idleFireSource.clip = clip.clip;
            // Volume is set again from the entry because StopIdleFire leaves it faded to 0.
            idleFireSource.volume = clip.volume;
            idleFireSource.Play();
        }

        /// <summary>
        /// Stops idling fire.
        /// </summary>
        public void StopIdleFire() {
            DOTween.Kill(idleFireSource);
            // Fades the volume to 0 over 0.4 seconds and stops playback only when the fade
            // completes.
            idleFireSource.DOFade(0f, 0.4f).OnComplete(() => idleFireSource.Stop());
        }

        /// <summary>
        /// Plays a sound effect by name.
        /// </summary>
        /// <param name="clipName">The name of the clip to play.</param>
        public void PlaySingle(string clipName) {
            if (!IsAudioEnabled) {
                return;
            }
            // Unknown names are ignored; duplicate names make Single throw.
            if (!clips.Any(x => x.name == clipName)) {
                return;
            }
            var clip = clips.Single(x => x.name == clipName);
            // PlayOneShot lets several effects overlap on the one source, using the entry's 0–1
            // volume as a scale.
            sfxSource.PlayOneShot(clip.clip, clip.volume);
        }
    }

    /// <summary>
    /// Class that represents a named audio clip.
    /// </summary>
    [Serializable]
    public class NamedAudioClip {
        /// <summary>
        /// Matched exactly against the names passed to PlayIdleFire and PlaySingle.
        /// </summary>
        public string name;
        public AudioClip clip;
        [Range(0, 1)]
        public float volume;
    }
}

using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Plays the interface sounds and holds the default clips for hovering and selecting things.
    /// It carries the audio listener, which the camera moves along with itself.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class SolretorAudioManager : MonoBehaviour
    {
        /// <summary>
        /// Set while this component is enabled and null while it is disabled.
        /// </summary>
        public static SolretorAudioManager Instance { get; private set; }

        public AudioClip defaultButtonClick;
        public AudioClip defaultButtonHover;
        public AudioClip defaultModuleHover;
        public AudioClip defaultModuleSelect;
        public AudioClip defaultCrewHover;
        public AudioClip defaultCrewSelect;
        public AudioClip defaultShipHover;
        public AudioClip defaultShipSelect;
        public AudioClip defaultPoiHover;
        public AudioClip defaultPoiSelect;
        [Tooltip("Played for each letter that AnimateText reveals")]
        public AudioClip textTypeCharEffect;
        [Tooltip("Seconds AudioPlayWithFade takes to fade out the playing clip")]
        public float audioClipFadeoutDuration = 1f;

        private void OnEnable() { Instance = this; }

        private void OnDisable() { if (Instance == this) Instance = null; }

        /// <summary>
        /// Plays the clip once over whatever else is playing; a null clip plays nothing.
        /// </summary>
        public void PlayUiSound(AudioClip clip)
        {
            if (clip != null) GetComponent<AudioSource>().PlayOneShot(clip);
        }

        public void PlayUiHoverSound(AudioClip clip)
        {
            if (clip != null) GetComponent<AudioSource>().PlayOneShot(clip);
        }
    }
}

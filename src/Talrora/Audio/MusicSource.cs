/*
 * Wraps the attached AudioSource as a music channel that registers itself with AudioManager under
 * a serialized key. Play starts a clip in one of four ways: at full volume, looping or not, or
 * from silence with a LeanTween fade-in. FadeMusicIn and FadeMusicOut tween the volume from its
 * current level. SetEnabled mirrors AudioManager's music toggle onto the source's mute flag.
 */
namespace Talrora.Audio
{
    using UnityEngine;
    using Talrora.Managers;

    [RequireComponent(typeof(AudioSource))]
    public class MusicSource : MonoBehaviour
    {

        [SerializeField]
        private string musicSourceKey;

        public AudioSource AudioSource { get { return audioSource; } }
        public string MusicSourceKey { get { return musicSourceKey; } }

        private AudioSource audioSource;

        public void Awake()
        {
            // The source is cached before registering, so a Play call made during registration
            // already finds it.
            this.audioSource = GetComponent<AudioSource>();

            AudioManager.RegisterMusicSource(this.musicSourceKey, this);
        }

        /// <summary>
        /// A transition value outside the four cases leaves the source untouched. The crossfade
        /// cases start at volume 0 so the fade-in ramps from silence.
        /// </summary>
        public void Play(AudioClip audioClip, AudioManager.MusicTransition transitionType)
        {

            switch (transitionType)
            {
                case AudioManager.MusicTransition.IMMEDIATE:
                    this.audioSource.clip = audioClip;
                    this.audioSource.volume = 1f;
                    this.audioSource.loop = true;
                    this.audioSource.Play();
                    break;
                case AudioManager.MusicTransition.IMMEDIATE_NO_LOOP:
                    this.audioSource.clip = audioClip;
                    this.audioSource.volume = 1f;
                    this.audioSource.loop = false;
                    this.audioSource.Play();
                    break;
                case AudioManager.MusicTransition.CROSSFADE:
                    this.audioSource.clip = audioClip;
                    this.audioSource.volume = 0f;
                    this.audioSource.loop = true;
                    this.audioSource.Play();
                    this.FadeMusicIn(AudioManager.MusicTransition.CROSSFADE);
                    break;
                case AudioManager.MusicTransition.FAST_CROSSFADE:
                    this.audioSource.clip = audioClip;
                    this.audioSource.volume = 0f;
                    this.audioSource.loop = true;
                    this.audioSource.Play();
                    this.FadeMusicIn(AudioManager.MusicTransition.FAST_CROSSFADE);
                    break;
            }
        }

        /// <summary>
        /// The fade duration defaults to 5 seconds, 1 for CROSSFADE and 0.5 for FAST_CROSSFADE. The
        /// tween starts at the current volume, so a source already at 0.5 only ramps the remaining
        /// half over the full duration.
        /// </summary>
        public void FadeMusicIn(AudioManager.MusicTransition fadeType)
        {

            float fadeDuration = 5f;

            switch (fadeType)
            {
                case AudioManager.MusicTransition.CROSSFADE:
                    fadeDuration = 1f;
                    break;
                case AudioManager.MusicTransition.FAST_CROSSFADE:
                    fadeDuration = 0.5f;
                    break;
            }

            LeanTween.value(this.gameObject, this.audioSource.volume, 1f, fadeDuration).setOnUpdate(this.UpdateVolume);
        }

        /// <summary>
        /// LeanTween calls this each update with the interpolated value, and that value is written
        /// straight to the source volume.
        /// </summary>
        private void UpdateVolume(float volume)
        {
            this.audioSource.volume = volume;
        }

        /// <summary>
        /// Uses the same duration table as FadeMusicIn but ends at volume 0. The clip keeps playing
        /// silently until Stop is called.
        /// </summary>
        public void FadeMusicOut(AudioManager.MusicTransition fadeType)
        {

            float fadeDuration = 5f;

            switch (fadeType)
            {
                case AudioManager.MusicTransition.CROSSFADE:
                    fadeDuration = 1f;
                    break;
                case AudioManager.MusicTransition.FAST_CROSSFADE:
                    fadeDuration = 0.5f;
                    break;
            }

            LeanTween.value(this.gameObject, this.audioSource.volume, 0f, fadeDuration).setOnUpdate(UpdateVolume);
        }

        public void SetEnabled()
        {
            // Muting keeps the clip position advancing, so turning music back on resumes mid-track
            // rather than restarting.
            this.audioSource.mute = !AudioManager.MusicOn;
        }

        public void Stop()
        {
            if (this.audioSource.isPlaying)
            {
                this.audioSource.Stop();
            }
        }

    }

}

/*
 * Plays a click sound when a button calls OnClick. A set audio id wins over a random pick from an
 * audio group, and Awake falls back to the default click id when neither is set.
 */
namespace Talrora.Audio
{
    using UnityEngine;
    using Talrora.Managers;

    public class ButtonAudio : MonoBehaviour
    {
        public const string DEFAULT_CLICK_AUDIO_ID = "sfx_default_click";

        [SerializeField]
        private string audioId;

        [SerializeField]
        private string audioGroupId;

        public void Awake()
        {
            // With both fields empty, OnClick would otherwise play nothing.
            if (string.IsNullOrEmpty(this.audioId) && string.IsNullOrEmpty(this.audioGroupId))
            {
                this.audioId = DEFAULT_CLICK_AUDIO_ID;
            }
        }

        public void OnClick()
        {
            if (!string.IsNullOrEmpty(this.audioId))
            {
                AudioManager.PlayAudio(this.audioId);
            }
            else if (!string.IsNullOrEmpty(this.audioGroupId))
            {
                AudioManager.PlayRandomAudio(this.audioGroupId);
            }
        }
    }

}

/*
 * Play forwards the serialized playback type and audio id to AudioManager.PlayType, so scene
 * events can trigger sounds without code.
 */
namespace Talrora.Audio
{
    using UnityEngine;
    using Talrora.Managers;

    public class PlayAudioComponent : MonoBehaviour
    {

        [SerializeField]
        private AudioManager.PlaybackType playbackType;

        [SerializeField]
        private string audioId;

        public void Play()
        {
            AudioManager.PlayType(playbackType, audioId);
        }
    }

}

/*
 * Component that forwards an audio name, given through its public one-string method, to
 * AudioManager.PlayAudio.
 */
using UnityEngine;
using Talrora.Managers;

namespace Talrora.Audio
{
    public class AnimationAudioPlayer : MonoBehaviour
    {
        public void PlayAudio(string audioName)
        {
            AudioManager.PlayAudio(audioName);
        }
    }
}

/*
 * On Awake, hands the attached AudioSource to AudioManager. RequireComponent guarantees that the
 * source exists.
 */
namespace Talrora.Audio
{
    using UnityEngine;
    using Talrora.Managers;

    [RequireComponent(typeof(AudioSource))]
    public class RegisterAudioSource : MonoBehaviour
    {

        public void Awake()
        {
            AudioSource audioSource = GetComponent<AudioSource>();
            AudioManager.RegisterAudioSource(audioSource);
        }
    }

}

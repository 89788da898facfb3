/*
 * Spawns one-off fishing particle effects from serialized templates, reached through the static
 * Instance that Start sets. Each Play method clones its template, activates the clone, parents it
 * under the given transform and moves it to the given world position.
 */
using Core;

using UnityEngine;

using Talrora.DataModel;

namespace Talrora.GameStates.World.Fishing
{
    public class FishingFXContainer : MonoBehaviour
    {
        [SerializeField] private ParticleSystem bigSploosh;
        [SerializeField] private ParticleSystem rocksExplode;
        [SerializeField] private ParticleSystem ripple;

        public static FishingFXContainer Instance { get; private set; }

        /// <summary>
        /// Instance stays null until Start runs; if several containers start, the last one wins.
        /// </summary>
        private void Start ()
        {
            Instance = this;
        }

        public void PlayBigSploosh (Vector3 position, Transform parent)
        {
            ParticleSystem instance = Instantiate(bigSploosh);
            instance.gameObject.SetActive(true);
            // Parenting happens before the position is set, so the clone ends up exactly at the
            // given world position whatever the parent's transform is.
            instance.transform.SetParent(parent, false);
            instance.transform.position = position;
        }

        public void PlayRocksExplode (Vector3 position, Transform parent)
        {
            ParticleSystem instance = Instantiate(rocksExplode);
            instance.gameObject.SetActive(true);
            instance.transform.SetParent(parent, false);
            instance.transform.position = position;
        }

        public void PlayRipple (Vector3 position, Transform parent)
        {
            ParticleSystem instance = Instantiate(ripple);
            instance.gameObject.SetActive(true);
            instance.transform.SetParent(parent, false);
            instance.transform.position = position;
        }
    }
}

/*
 * Marker placed in a scene. Its id is set in the Inspector or through the setter, and its
 * Transform is the GameObject's own transform.
 */
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class Marker : MonoBehaviour, IMarker
    {
        [Tooltip("ID used to locate this marker")]
        [SerializeField]
        private string id;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public Transform Transform
        {
            get
            {
                return transform;
            }
        }
    }
}

/*
 * A MonoBehaviour event handler that holds a serialized debug menu object; its HandleEvent body is
 * empty.
 */
using UnityEngine;
using gs;
using gs.data;
using Core;

namespace Talrora.DebugNS
{
    public class KonamiCodeDebugMenuResponder : MonoBehaviour, IEventHandler
    {
        [SerializeField]
        private GameObject debugMenu;

        public void HandleEvent(string eventType, object eventData)
        {
        }
    }
}

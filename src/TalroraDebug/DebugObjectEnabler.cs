/*
 * Shows target in debug builds and hides it otherwise, or the reverse when invert is set.
 */
using UnityEngine;

namespace Talrora.DebugNS
{
    public class DebugObjectEnabler : MonoBehaviour
    {
        [SerializeField]
        private GameObject target;
        [SerializeField]
        private bool invert = false;
        void Awake()
        {
			target.SetActive(UnityEngine.Debug.isDebugBuild ^ invert);
        }
    }
}

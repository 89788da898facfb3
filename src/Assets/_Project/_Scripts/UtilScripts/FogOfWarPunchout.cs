/*
 * Trigger volume that deactivates the GameObject of any collider entering it, then deactivates
 * itself. AttachDefault builds one on the CloudPunchout layer under a parent. It adds a kinematic,
 * gravity-free Rigidbody, because Unity needs a Rigidbody on one side for trigger callbacks. Start
 * calls Apply, whose coroutine waits for a fixed update so that overlapping colliders get their
 * trigger callback before the punchout switches off.
 */
using System.Collections;
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class FogOfWarPunchout : MonoBehaviour
    {
        private const string DEFAULT_OBJ_NAME = "FogOfWarPunchout";
        private const string DEFAULT_LAYER = "CloudPunchout";

        public static FogOfWarPunchout AttachDefault(Transform parent, Vector3 center, Vector3 size)
        {
            var go = new GameObject(DEFAULT_OBJ_NAME, typeof(FogOfWarPunchout), typeof(BoxCollider), typeof(Rigidbody));

            go.layer = LayerMask.NameToLayer(DEFAULT_LAYER);
            // Passing false keeps the local placement, so center and size are in the parent's
            // space.
            go.transform.SetParent(parent, false);

            var boxCollider = go.GetComponent<BoxCollider>();
            boxCollider.isTrigger = true;
            boxCollider.center = center;
            boxCollider.size = size;

            var rigidbody = go.GetComponent<Rigidbody>();
            rigidbody.useGravity = false;
            rigidbody.isKinematic = true;

            return go.GetComponent<FogOfWarPunchout>();
        }

        public void Apply()
        {
            StartCoroutine(CoApply());
        }

        void Start()
        {
            Apply();
        }

        IEnumerator CoApply()
        {
            yield return new WaitForFixedUpdate();
            gameObject.SetActive(false);
        }

        void OnTriggerEnter(Collider other)
        {
            other.gameObject.SetActive(false);
        }
    }
}

/*
 * Snapshots a GameObject's active flag and its transform's local position, rotation and scale, and
 * writes them back on apply.
 */
using System;

using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataTransform : UIStateData
    {
        // Game Object
        [SerializeField] private bool activeSelf;

        // Transform
        [SerializeField] private Vector3 localPosition;
        [SerializeField] private Quaternion localRotation;
        [SerializeField] private Vector3 localScale;

        public override Type ComponentType
        {
            get
            {
                return typeof(Transform);
            }
        }

        /// <summary>
        /// Values are local, so applying them to an object under a different parent places it
        /// relative to that parent.
        /// </summary>
        public override void StoreStateData(GameObject targetObject)
        {
            activeSelf      = targetObject.activeSelf;

            Transform tf    = targetObject.transform;
            localPosition   = tf.localPosition;
            localRotation   = tf.localRotation;
            localScale      = tf.localScale;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            // A state stored while the object was inactive deactivates it here; the transform
            // values are still written afterwards.
            targetObject.SetActive(activeSelf);
            Transform tf        = targetObject.transform;

            tf.localPosition    = localPosition;
            tf.localRotation    = localRotation;
            tf.localScale       = localScale;
        }
    }
}

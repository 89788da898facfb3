/*
 * Stands in for another transform. Create makes a new GameObject named after the id, adds this
 * component, and stores the id and a target transform in hidden serialized fields. Transform
 * returns that target rather than this object's own transform, so anything reading the marker gets
 * the target's position and rotation.
 */
using System;
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class ImportedMarker : MonoBehaviour, IMarker
    {
        
        [HideInInspector][SerializeField]
        private string id;
        /// <summary>
        /// Reference to a transform whose position and rotation this marker should mirror
        /// </summary>
        [HideInInspector][SerializeField]
        private Transform proxiedTransform;

        public string Id
        {
            get { return id; }
        }

        public Transform Transform
        {
            // This is null if Create was given null or the target has since been destroyed.
            get { return proxiedTransform; }
        }

        public static ImportedMarker Create(String id, Transform transform)
        {
            var go = new GameObject(id);

            var marker = go.AddComponent<ImportedMarker>();
            marker.id = id;
            marker.proxiedTransform = transform;

            return marker;
        }
    }
}

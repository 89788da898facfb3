/*
 * Plain IMarker with settable id and transform, independent of any component.
 */
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class RuntimeMarker : IMarker
    {
        public string Id { get; set; }

        public Transform Transform { get; set; }
    }
}

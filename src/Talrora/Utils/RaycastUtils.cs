/*
 * Physics raycasts at effectively unlimited distance, either from screen positions turned into
 * rays by the active world camera or from given rays. The placeable variant returns the nearest
 * Placeable that owns the hit collider, or null.
 */
using Core.Logging;
using Talrora.Managers;
using Placeable = Talrora.GameStates.World.Placeable;
using UnityEngine;

namespace Talrora.Utils
{
    public static class RaycastUtils
    {
        public static Placeable RaycastPlaceable(Vector2 position)
        {
            RaycastHit raycastHit;
            return RaycastPlaceable(CameraManager.ActiveCamera.Camera.ScreenPointToRay(position), out raycastHit);
        }

        public static Placeable RaycastPlaceable(Ray ray, out RaycastHit raycastHit)
        {
            // Shift binds tighter than |, so this is the union of the two layer bits.
            int placeableLayers = 1 << LayerMask.NameToLayer("Placeable") | 1 << LayerMask.NameToLayer("MovingPlaceable");

            if (Physics.Raycast(ray, out raycastHit, int.MaxValue, placeableLayers))
            {
                // Walks up from the hit transform, itself included, to the first one carrying a
                // Placeable, so hits on child colliders resolve to their owner.
                for (Transform transform = raycastHit.transform; transform != null; transform = transform.parent)
                {
                    Placeable placeable = transform.GetComponent<Placeable>();

                    if (placeable != null)
                    {
                        return placeable;
                    }
                }
            }

            return null;
        }

        public static bool TryRaycastLayer(int layerMask, Vector2 position, out RaycastHit raycastHit)
        {
            return TryRaycastLayer(layerMask, CameraManager.ActiveCamera.Camera.ScreenPointToRay(position), out raycastHit);
        }

        public static bool TryRaycastLayer(int layerMask, Ray ray, out RaycastHit raycastHit)
        {
            if (Physics.Raycast(ray, out raycastHit, int.MaxValue, layerMask))
            {
                return true;
            }

            return false;
        }
    }
}

/*
 * Finds the UI camera under the game state controller's UI root the first time it is needed and
 * caches it. A destroyed camera compares equal to null in Unity, so the lookup runs again
 * afterwards.
 */
using UnityEngine;
using Core;

namespace Talrora.GameStates.World
{
    public static class TalroraUICamera
    {
        private static Camera activeInstance;

        public static Camera ActiveInstance
        {
            get
            {
                if (activeInstance == null)
                {
                    activeInstance = TalroraGameStateController.Instance.UIRootTransform.FindChildComponent<UICamera>("Camera").cachedCamera;
                }

                return activeInstance;
            }
        }
    }
}

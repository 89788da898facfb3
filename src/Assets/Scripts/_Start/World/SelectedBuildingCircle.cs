using Talrora.Managers;
using UnityEngine;



namespace Talrora.GameStates.World
{
    using Buildings;



    public class SelectedBuildingCircle : MonoBehaviour
    {
        [SerializeField]
        private float sizeBuffer = 0.3f;

        BaseBuilding building;
        public BaseBuilding Building
        {
            get { return building; }
            set
            {
                building = value;
                // Sizes the circle in the same frame the building is assigned, not on the next
                // LateUpdate.
                LateUpdate();
            }
        }

        void LateUpdate()
        {
            // Without a building or a world the circle keeps its last scale.
            if(building == null || WorldManager.CurrentWorld == null)
            {
                return;
            }
            Bounds bounds = building.GetBounds(false);

            // Work out the size of the biggest axis. The circle needs to be at least
            // as big as the largest value
            float largestValue = bounds.extents[0];
            // Takes the largest half-extent over x, y and z; extents (1, 3, 2) give 3.
            for (int i = 1; i < 3; i++)
            {
                if (bounds.extents[i] > largestValue) { largestValue = bounds.extents[i]; }
            }

            // Work out two world points which are left and right of center point + largest bounds
            Vector3 worldpoint = bounds.center + WorldCamera.ActiveInstance.transform.right * (largestValue); // right side of circle
            // Both points are offset along the camera's right axis, so their screen gap is the
            // on-screen width whatever the camera's rotation.
            Vector3 secondworldpoint = bounds.center - WorldCamera.ActiveInstance.transform.right * (largestValue); // left side of circle

            // Convert the world points to screen points
            Vector3 viewportPoint = WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(worldpoint);
            Vector3 secondviewportPoint = WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(secondworldpoint);

            // Convert to UI Screen Position
            Vector3 uiScreenPosition = TalroraUICamera.ActiveInstance.ScreenToWorldPoint(viewportPoint);
            Vector3 otherUiScreenPosition = TalroraUICamera.ActiveInstance.ScreenToWorldPoint(secondviewportPoint);
            // Scale the UI accordingly
            UIWidget widget = GetComponent<UIWidget>();
            // UI distance plus sizeBuffer; points 1.9 apart give 2.2. The widget is set to 1×1, so
            // localScale alone sets the size.
            float dist = uiScreenPosition.x - otherUiScreenPosition.x + sizeBuffer;
            widget.SetDimensions(1, 1);
            transform.localScale = new Vector3(dist,dist, 1);
        }
    }
}

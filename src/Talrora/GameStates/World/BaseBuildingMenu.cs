using Talrora.GameStates.World.Buildings;
using Talrora.UI;
using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Base of the menus opened over a building (production, animal production, tree, debris, swipe, town hall):
	/// EnableMenu shows it for a building, DisableMenu hides it (through the MenuTransition, if any) and
	/// OnMenuDisabled runs once it is hidden. The menu follows the building on screen while shown.
	/// </summary>
	public class BaseBuildingMenu : MonoBehaviour
	{
		protected BaseBuilding building;
		protected Transform placeableTransform;
		protected Transform cachedTransform;
		private MenuTransition menuTransition;

		public BaseBuilding BaseBuilding { get { return building; } }

		public bool MenuDisabling { get; private set; }

		public virtual void Init()
		{
			cachedTransform = transform;
			menuTransition = GetComponent<MenuTransition>();
		}

		public virtual void Dispose()
		{
			building = null;
			placeableTransform = null;
		}

		public virtual void EnableMenu(BaseBuilding building, Transform placeableTransform)
		{
			this.building = building;
			this.placeableTransform = placeableTransform;
			MenuDisabling = false;
			gameObject.SetActive(true);
			UpdatePosition();
			if (menuTransition != null)
			{
				menuTransition.TransitionIn(null);
			}
		}

		public virtual void DisableMenu(bool immediate = false)
		{
			if (MenuDisabling)
			{
				return;
			}
			MenuDisabling = true;
			if (immediate || menuTransition == null || !gameObject.activeInHierarchy)
			{
				OnMenuDisabled();
			}
			else
			{
				menuTransition.TransitionOut(OnMenuDisabled);
			}
		}

		protected virtual void OnMenuDisabled()
		{
			MenuDisabling = false;
			placeableTransform = null;
			gameObject.SetActive(false);
		}

		protected virtual void LateUpdate()
		{
			UpdatePosition();
		}

		private void UpdatePosition()
		{
			if (placeableTransform == null || WorldCamera.ActiveInstance == null || TalroraUICamera.ActiveInstance == null)
			{
				return;
			}
			if (cachedTransform == null)
			{
				cachedTransform = transform;
			}
			NGUIMath.OverlayPosition(cachedTransform, placeableTransform.position, WorldCamera.ActiveInstance.Camera, TalroraUICamera.ActiveInstance);
			Vector3 position = cachedTransform.position;
			position.z = 0;
			cachedTransform.position = position;
		}
	}
}

using System.Collections.Generic;
using Core.AssetManager;
using Talrora.GameStates;
using Talrora.UI;
using UnityEngine;

namespace Talrora.Managers
{
	/// <summary>
	/// Creates the bouncing arrows over the overlay container and removes them when their target is clicked
	/// or when asked.
	/// </summary>
	public static class UIBouncingArrowManager
	{
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<UIBouncingArrow>();
		private static readonly List<UIBouncingArrow> arrows = new List<UIBouncingArrow>();

		public static UIBouncingArrow Create(Dictionary<string, object> arrowProperties)
		{
			// the World state loads the arrow with its assets; elsewhere (a visited farm's repaired building) it is loaded here
			if (AssetManager.Instance.FindAsset(UIBouncingArrow.ASSET_ID) == null)
			{
				AssetManager.Instance.LoadAssetSync(UIBouncingArrow.ASSET_ID);
			}

			GameObject arrowObject = AssetManager.Instance.Instantiate<GameObject>(UIBouncingArrow.ASSET_ID);
			UIBouncingArrow arrow = arrowObject != null ? arrowObject.GetComponent<UIBouncingArrow>() : null;
			if (arrow == null)
			{
				logger.Error("Could not create the bouncing arrow");
				if (arrowObject != null)
				{
					Object.Destroy(arrowObject);
				}
				return null;
			}

			arrowObject.transform.SetParent(TalroraGameStateController.Instance.OverlayContainer, false);
			arrow.Init(arrowProperties);
			arrow.TargetClickedEvent += OnDestroyArrow;
			arrows.Add(arrow);
			return arrow;
		}

		public static void Destroy(UIBouncingArrow arrow)
		{
			if (arrow == null)
			{
				return;
			}

			arrows.Remove(arrow);
			arrow.TargetClickedEvent -= OnDestroyArrow;
			arrow.PlayOutro();
		}

		/// <summary>Removes the arrows pointing at the target.</summary>
		public static void OnDestroyArrow(GameObject target)
		{
			for (int i = arrows.Count - 1; i >= 0; i--)
			{
				UIBouncingArrow arrow = arrows[i];
				if (arrow == null)
				{
					arrows.RemoveAt(i);
				}
				else if (arrow.Target != null && arrow.Target.gameObject == target)
				{
					Destroy(arrow);
				}
			}
		}
	}
}

using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Talrora.UI.Popup;
using Talrora.UI;
using Talrora.DataModel;
using gs.log;
using Talrora.Utils;
using Talrora.GameStates.World;
using Talrora.Misc;

namespace Talrora.Managers
{
    /// <summary>
    /// Keeps UI panel depths in order: background 1, foreground 1000, tracked panels from 1100
    /// upward, overlay 10000. Every public method except Dispose does nothing until Init has
    /// received four non-null panels.
    /// </summary>
    public static class PanelManager
	{
  		#region Enums

  		#endregion

  		#region Struct/Class Definitions
		/// <summary>
		/// Per-panel settings stored in panelHierarchy; list order decides depth, with the last
		/// entry on top.
		/// </summary>
		private class PanelVO
		{
			public UIPanel Panel;
			public bool ShowVeil;
			public bool ShowForeground;
			public string PanelName;
			public bool ForceToTop;

			public PanelVO(UIPanel panel, bool showVeil = false, bool showForeground = false, string panelName = "", bool forceToTop = false)
			{
				Panel = panel;
				ShowVeil = showVeil;
				ShowForeground = showForeground;
				PanelName = panelName;
				ForceToTop = forceToTop;
			}
		}
		#endregion

		#region Variable Declarations

		public static VeilTouchHandler VeilTouchHandler
		{
			get { return veilTouchHandler; }
		}

		public static UIPanel Veil
		{
			get
			{
				return veil;
			}
		}
		
		private static UIPanel veil;
  	private static VeilTouchHandler veilTouchHandler;
  	private static UIPanel foreground;
  	private static UIPanel background;
  	private static UIPanel overlay;
		private static Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();
		private static List<PanelVO> panelHierarchy = new List<PanelVO>();
		private static bool initialized = false;
		/// <summary>
		/// Offset of each nested untracked panel from its parent depth, recorded the first time it
		/// is seen, so repeated depth updates move it instead of stacking offsets.
		/// </summary>
		private static Dictionary<UIPanel, int> childBaseDepths = new Dictionary<UIPanel, int>();

		private const int BACKGROUND_DEPTH = 1;
		private const int FOREGROUND_DEPTH = 1000;
		private const int DEPTH_INCREMENT = 100;
		/// <summary>
		/// Hierarchy index i gets 1100 + i * 100, e.g. index 2 gets 1300; indices 0 to 88 stay
		/// below the overlay, and index 89 reaches 10000.
		/// </summary>
		private const int STARTING_AVAILABLE_DEPTH = 1100;
		private const int OVERLAY_DEPTH = 10000;
		private const int VEIL_DEPTH_BELOW_FOREGROUND = 1000 - 1; // Just before the foreground depth
		private const int VEIL_DEPTH_ABOVE_FOREGROUND = 1000 + 1; // Just after the foreground depth

		#endregion

  		#region Constructors
   
  		#endregion
	
		#region Getters/Setters

		#endregion
	
		#region Public Methods

		public static void Init( UIPanel background, UIPanel foreground, UIPanel overlay, UIPanel veil )
		{
			// If any panel is null, nothing is stored and the manager stays inert.
			initialized = background != null && foreground != null && overlay != null && veil != null;
			if (!initialized) return;

			PanelManager.background = background;
			PanelManager.background.depth = BACKGROUND_DEPTH;

			PanelManager.foreground = foreground;
			PanelManager.foreground.depth = FOREGROUND_DEPTH;

			PanelManager.overlay = overlay;
			PanelManager.overlay.depth = OVERLAY_DEPTH;

			PanelManager.veil = veil;
			// The veil needs a child named "VeilSprite"; FindChild returns null otherwise and
			// GetComponent then throws.
			PanelManager.veilTouchHandler = PanelManager.veil.transform.FindChild("VeilSprite").GetComponent<VeilTouchHandler>();
			// The veil starts hidden; UpdateHierarchy shows it only while some tracked panel asks
			// for it.
			PanelManager.veil.gameObject.SetActive( false );
		}

		/// <summary>
		/// Adds a panel to the panel hierarchy, specifying if the veil should be shown when the
		/// panel is active, and whether the panel will be displayed above the foreground panel under
		/// the veil. If forceToTop is specified, the panel will always be the highest panel, and forced
		/// above any others.
		/// </summary>
		/// <param name="panel"></param>
		/// <param name="showVeil"></param>
		/// <param name="showForeground"></param>
		/// <param name="forceToTop"></param>
		public static void AddPanel ( UIPanel panel, bool showVeil, bool showForeground, string panelName = "", bool forceToTop = false )
		{
			if ( !initialized ) return;

			if (panel == null)
			{
				logger.Warn("Attempted to add a null panel to PanelManager.");
				return;
			}

			// If the panel being added already exists in the hierarchy, bail out
			foreach (PanelVO eachPanel in panelHierarchy)
			{
				if (eachPanel.Panel == panel)
				{
					logger.Warn("Attempted to add a tracked panel to PanelManager.");
					return;
				}
			}
   
			PanelVO newPanel = new PanelVO( panel, showVeil, showForeground, panelName, forceToTop );


			// If no exisiting panel is being forced to the top, add the new panel to the end
			if (forceToTop || panelHierarchy.Count == 0)
			{
				panelHierarchy.Add( newPanel );
			}
			else // otherwise, find the last available spot that the new panel can take, starting at the end.
			{
				// Walk back past the trailing force-to-top panels so the new one lands just below
				// them, e.g. [A, B(top), C(top)] gives insertIndex 0 and [A, new, B, C]. If every
				// panel is force-to-top, insertIndex ends at -1 and the new panel goes first.
				int insertIndex = panelHierarchy.Count - 1;
				for (; insertIndex >= 0; insertIndex--)
				{
					if (!panelHierarchy [insertIndex].ForceToTop)
						break;
				}

				// If index was found at the end, simply add the new panel to the end
				if (insertIndex == (panelHierarchy.Count - 1))
					panelHierarchy.Add( newPanel );
				else // otherwise, insert it right after the found index
					panelHierarchy.Insert( insertIndex + 1, newPanel );
			}

			// Prune the hierarchy list to make sure it's all cleaned up. 
			PruneHierarchy();

			// Finalize the addition to the hierarchy by setting all the depths in proper order
			UpdateHierarchy();
		}

		public static void RemovePanel( UIPanel panel )
		{
			if ( !initialized ) return;

			if (panel == null)
			{
				logger.Warn("Attempted to remove a null panel to PanelManager.");
				return;
			}
        
			// Prune the hierarchy list to make sure it's all cleaned up. 
			PruneHierarchy();

			// Search for the index of panel to remove
			int removeIndex = -1;
			// AddPanel rejects duplicates, so there is at most one match. An untracked panel still
			// causes depths to be reassigned.
			for (int i = 0; i < panelHierarchy.Count; i++)
			{
				if (panelHierarchy[i].Panel == panel)
				{
					removeIndex = i;
					break;
				}
			}

			// remove the panel with the index found
			if (removeIndex != -1)
				panelHierarchy.RemoveAt( removeIndex );

			// Finalize the removal from the hierarchy by setting all the depths in proper order again
			UpdateHierarchy();
		}

		// Something changed the depth of the UI objects
		public static void UpdateDepth( Transform transform, int depth )
		{
			SetDepth( transform,  depth );
		}

		#endregion
   
		#region Private Methods
 
		/// <summary>
		/// Recurses over the whole transform tree. Tracked panels are skipped because
		/// UpdateHierarchy sets their depth, but their children are still visited.
		/// </summary>
		private static void SetDepth( Transform transform, int depth )
		{
			UIPanel panel = transform.GetComponent<UIPanel> ();
			if (panel && !ContainsPanel( panel ))
			{
				int baseDepth;
				if (!childBaseDepths.TryGetValue( panel, out baseDepth ))
				{
					// The base is the panel's own depth if it is below the new depth, else its
					// distance above it. A child at 5 under 1100 gets base 5 and depth 1105;
					// moving the parent to 1300 then gives 1305.
					baseDepth = panel.depth < depth ? panel.depth : panel.depth - depth;
					childBaseDepths[panel] = baseDepth;
				}
				panel.depth = depth + baseDepth;
			}

			// Loop over the child transforms
			foreach (Transform childTransform in transform)
				SetDepth( childTransform, depth );
		}

		private static void UpdateHierarchy()
		{
			bool showVeilWasSet = false;

			// Loop over the panel hierarchy
			int hierarchyCount = panelHierarchy.Count;
			// Walks from the top down, so the first ShowVeil panel found is the topmost one. Only
			// that panel places the veil and foreground.
			for (int i = hierarchyCount - 1; i >= 0; i--)
			{
				PanelVO panelVO = panelHierarchy [i];

				// Set directly because SetDepth skips panels in the hierarchy.
				panelVO.Panel.depth = STARTING_AVAILABLE_DEPTH + i * DEPTH_INCREMENT;

				UpdateDepth( panelVO.Panel.transform, STARTING_AVAILABLE_DEPTH + i * DEPTH_INCREMENT );

				if (!showVeilWasSet && panelVO.ShowVeil)
				{
					// The veil sits 2 below the panel. The foreground sits either 1 below, above
					// the veil, or 3 below, under it. For a panel at 1300: veil 1298, foreground
					// 1299 or 1297.
					PanelManager.veil.depth = panelVO.Panel.depth - 2;

					if (panelVO.ShowForeground)
						PanelManager.foreground.depth = panelVO.Panel.depth - 1;
					else
						PanelManager.foreground.depth = panelVO.Panel.depth - 3;

					showVeilWasSet = true;
				}
			}

			if (PanelManager.veil.gameObject.activeSelf != showVeilWasSet)
				PanelManager.veil.gameObject.SetActive( showVeilWasSet );

		}

		private static void PruneHierarchy()
		{
			List<PanelVO> toRemove = new List<PanelVO> ();

			// For prepping removal list
			for (int i = 0; i < panelHierarchy.Count; i++)
			{
				// Unity's overloaded == also treats destroyed panels as null. Entries are
				// collected first and removed afterwards so the list isn't changed while indexing
				// through it.
				if (panelHierarchy[i].Panel == null || panelHierarchy[i].Panel.gameObject == null)
				{
					toRemove.Add( panelHierarchy[i] );
				}
			}

			// For cleanup
			for (int i = 0; i < toRemove.Count; i++)
			{
				panelHierarchy.Remove( toRemove[i] );
			}
		}


		private static bool ContainsPanel( UIPanel panel )
		{
			return panelHierarchy.Find( (PanelVO item) => {
				return item.Panel == panel;
			} ) != null;
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Panel references are kept; Init must run again before any other call has an effect.
		/// </summary>
		public static void Dispose()
		{
			panelHierarchy.Clear();
			childBaseDepths.Clear();
			initialized = false;
		}

		#endregion
	}
}

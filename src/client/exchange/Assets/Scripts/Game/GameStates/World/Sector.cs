/*
 * Scene component for one sector of the world: it links each child grid under "Grids" to its
 * GridModel and registers that grid in a local map and in GridManager. Init must run before any
 * grid lookups. Dispose unregisters and disposes each grid and then drops the map. Marker lookups
 * search the registered grids in turn.
 */
using Core.AssetManager;
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using gs;

namespace Talrora.GameStates.World
{
	public class Sector : MonoBehaviour, IMarkerLookup
	{
		[SerializeField]
		private string id = string.Empty;

		private SectorModel sectorModel;

		private World parentWorld;

		private Dictionary<string, Grid> gridMap = new Dictionary<string, Grid>();

		public static string PrefabSourceOutputPath = "Assets/Resources/Runtime/Sectors/";

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<Sector>();

		public void Init(SectorModel sectorModel, World parentWorld)
		{
			this.sectorModel = sectorModel;
			this.parentWorld = parentWorld;
			// Children without a Grid component are logged and skipped. Children whose id has no
			// GridModel are logged and deactivated. Only grids that have both are registered and
			// initialised.
			foreach (object obj in base.transform.FindChild("Grids"))
			{
				Transform transform = (Transform)obj;
				Grid component = transform.GetComponent<Grid>();
				if (component == null)
				{
					Sector.logger.Error("Grid component is missing from an object in the Grids container.", new object[0]);
				}
				else
				{
					GridModel gridModel = sectorModel.GetGridModel(component.Id);
					if (gridModel == null)
					{
						Sector.logger.Error("Grid is missing an associated GridModel.", new object[0]);
						component.gameObject.SetActive(false);
					}
					else
					{
						// Grid ids must be unique within a sector, because Dictionary.Add throws
						// on a repeated key and stops the loop.
						this.gridMap.Add(component.Id, component);
						GridManager.AddGrid(component);
						component.Init(gridModel, true, this);
					}
				}
			}
		}

		public void Dispose()
		{
			if (this.gridMap != null)
			{
				foreach (Grid grid in this.gridMap.Values)
				{
					GridManager.RemoveGrid(grid.Id);
					grid.Dispose();
				}
				this.gridMap = null;
			}
		}

		/// <summary>
		/// Returns the first non-null marker across the grids, in dictionary enumeration order, or
		/// null if no grid has it.
		/// </summary>
		public IMarker GetMarker(string id)
		{
			return (from marker in from grid in this.Grids
			select grid.GetMarker(id)
			where marker != null
			select marker).FirstOrDefault<IMarker>();
		}

		public Grid GetGrid(string gridId)
		{
			Grid result;
			if (this.gridMap.TryGetValue(gridId, out result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Returns a new list copy, whereas Grids returns the dictionary's live value collection.
		/// </summary>
		public List<Grid> GridList
		{
			get
			{
				return this.gridMap.Values.ToList<Grid>();
			}
		}

		public IEnumerable<Grid> Grids
		{
			get
			{
				return this.gridMap.Values;
			}
		}

		public string Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		public SectorModel SectorModel
		{
			get
			{
				return this.sectorModel;
			}
		}

		public World ParentWorld
		{
			get
			{
				return this.parentWorld;
			}
		}
	}
}

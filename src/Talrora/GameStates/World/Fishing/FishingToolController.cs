/*
 * Handles one fishing tool from selection to use. SetTool picks a tool, or clears it with null.
 * UpdateTarget runs on each pointer move: it raycasts from the screen point, picks the chunk
 * objects under a single point or inside a radius, marks them as valid or invalid, and sets
 * IsValid. UseTool then may consume one inventory item, applies the tool to each selected object,
 * makes visible fish flee, and asks the controller to move. A radius indicator follows radius
 * tools and is hidden on FISH_TOOL_DISABLE_EVENT.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Talrora.DataModel.Fishing;
using Talrora.Managers;

namespace Talrora.GameStates.World.Fishing
{
    public class FishingToolController : Core.IEventHandler
    {
       /// <summary>
       /// Maximum ray length for single-target picking against colliders on the "Fishing" layer.
       /// </summary>
       private const float FISHING_RAYCAST_DIST = 2500f;

       private Plane[] fishingCameraPlane;
       private Camera fishingCamera;
       private int fishingLayerMask;

       private IRadiusIndicator radiusIndicator;

       /// <summary>
       /// Default selection and obstruction delegates. Callers can swap them through the public
       /// properties.
       /// </summary>
       private Action<ChunkObjectView, ChunkObjectSelection> selectionFunc = delegate (ChunkObjectView obj, ChunkObjectSelection selection)
       {
       obj.SetSelection(selection);
       };

       private Func<ChunkObjectView, IEnumerable<ChunkObjectView>> getObstructionsFunc = delegate (ChunkObjectView obj)
       {
       return obj.Obstructions;
       };

       private FishingToolDef toolDef;

       /// <summary>
       /// Horizontal plane at y = 0, facing up. Radius tools aim at the point where the pointer ray
       /// crosses it.
       /// </summary>
       private static Plane fishingPlane = new Plane(Vector3.up, Vector3.zero);

       #region Properties
       /// <summary>
       /// Only SetTool (reset to false) and UpdateTarget set this, and UpdateTarget returns early
       /// without a tool. So true means a tool is set and the last pointer position targets
       /// acceptably.
       /// </summary>
       public bool IsValid { get; private set; }

       public Action<ChunkObjectView, ChunkObjectSelection> SelectionFunc
       {
       get
       {
       return selectionFunc;
       }
       set
       {
       selectionFunc = value;
       }
       }

       public Func<ChunkObjectView, IEnumerable<ChunkObjectView>> GetObstructionsFunc
       {
       get
       {
       return getObstructionsFunc;
       }
       set
       {
       getObstructionsFunc = value;
       }
       }

       /// <summary>
       /// Objects currently highlighted by the last UpdateTarget, and the ones UseTool acts on.
       /// </summary>
       private List<ChunkObjectView> SelectedObjects { get; set; }

       public FishingToolDef FishingToolDef
       {
       get
       {
       return toolDef;
       }
       }
       #endregion

       /// <summary>
       /// Must run before any other call: it builds the selection list and the frustum planes, and
       /// looks up the layer mask.
       /// </summary>
       public void Init(Camera fishingCamera, IRadiusIndicator radiusIndicator)
       {
       this.fishingCamera = fishingCamera;
       fishingCameraPlane = GeometryUtility.CalculateFrustumPlanes(fishingCamera);

       this.radiusIndicator = radiusIndicator;
       radiusIndicator.Active = false;

       fishingLayerMask = LayerMask.GetMask("Fishing");

       SelectedObjects = new List<ChunkObjectView>();
       Core.GlobalEventDispatcher.Subscribe("FISH_TOOL_DISABLE_EVENT", this, true);
       }

       public void Dispose()
       {
       Core.GlobalEventDispatcher.Unsubscribe("FISH_TOOL_DISABLE_EVENT", this);

       SetTool(null);
       SelectedObjects.Clear();
       SelectedObjects = null;
       radiusIndicator = null;
       fishingCamera = null;
       }

       /// <summary>
       /// Resets validity, clears all highlights and refreshes the indicator. A null tool hides the
       /// indicator.
       /// </summary>
       public void SetTool(FishingToolDef toolDef)
       {
       this.toolDef = toolDef;

       IsValid = false;

       DeselectAllObjects();
       UpdateRadiusIndicator();
       }

       public void UseTool(FishingController controller)
       {
       // The tool is kept in a local because the completion callbacks may run after SetTool(null)
       // has cleared the field, and they still need MoveDist.
       var usedToolDef = this.toolDef;

       //If we have a bonus percentage, we need to do a percentage check on whether to consume the tool or not
       if (ShouldConsumeFishingTool(usedToolDef))
       {
       InventoryManager.RemoveFishingInventoryToolItem(usedToolDef.Id, 1, "Fishing", string.Empty);
       }

       //checkSum lets us know that all the objects are done their action. Some want to spawn new fishes, but don't want to run away immediately
       int checkSum = SelectedObjects.Count;
       foreach (ChunkObjectView targetObject in SelectedObjects)
       {
       // Example: with three selected objects, the move starts only when the third completion
       // callback brings checkSum to 0. A target that never calls back blocks that move.
       targetObject.UseTool(toolDef, controller, delegate
       {
       checkSum--;
       if ((checkSum == 0) && (usedToolDef.MoveDist > 0))
       {
       controller.Move(usedToolDef.MoveDist);
       }
       });
       }

       // For tools with MoveDist > 0, every visible fish not yet caught is removed from the
       // controller and flees. The disable event then hides the radius indicator.
       if (ShouldFishFleeFromTool(usedToolDef))
       {
       var catchableViewList = controller.FishingAction.FishingView3D.GetAllCatchableViews(true);
       foreach (var fish in catchableViewList)
       {
       if (!fish.CatchableVO.Caught)
       {
       controller.RemoveFish(fish.ChunkIndex, fish.Guid);
       fish.Flee();
       }
       }

       Core.GlobalEventDispatcher.DispatchEvent("FISH_TOOL_DISABLE_EVENT", null);
       }

       // With nothing selected, no callback can trigger the move, so it happens here directly.
       if ((SelectedObjects.Count == 0) && (usedToolDef.MoveDist > 0))
       {
       controller.Move(usedToolDef.MoveDist);
       }
       }

       /// <summary>
       /// Recomputes the targets for the pointer on every call. When the pointer is outside the
       /// viewport, the &amp;&amp; short-circuits, no objects are gathered and the selection
       /// becomes None (Move tools included).
       /// </summary>
       public void UpdateTarget(Vector3 screenPoint)
       {
       if (toolDef == null)
       {
       return;
       }

       List<ChunkObjectView> chunkObjects = null;
       ChunkObjectSelection selection = ChunkObjectSelection.None;

       IsValid = false;
       Ray screenRay = fishingCamera.ScreenPointToRay(screenPoint);

       //Check whether the pointer is inside the camera bounds
       var screenPointToViewportPoint = fishingCamera.ScreenToViewportPoint(screenPoint);
       // Viewport coordinates span 0 to 1 on each axis. A point such as (1.2, 0.5) lies outside.
       bool insideBounds = !(screenPointToViewportPoint.x < 0 || screenPointToViewportPoint.x > 1 || screenPointToViewportPoint.y < 0 || screenPointToViewportPoint.y > 1);

       switch (toolDef.ActionType)
       {
       case FishingToolDef.ToolAction.Lure:
       {
       // Lure uses a single raycast hit plus its obstructions.
       IsValid = insideBounds && SingleTargetCheck(screenRay, toolDef, out chunkObjects);
       break;
       }
       case FishingToolDef.ToolAction.Net:
       case FishingToolDef.ToolAction.DestroyObstacle:
       case FishingToolDef.ToolAction.Radar:
       {
       // Radius tools show the indicator while the pointer is inside the viewport, even when no
       // valid target is found.
       IsValid = insideBounds && RadiusCheck(screenRay, toolDef, out chunkObjects);
       radiusIndicator.Active = insideBounds;
       break;
       }
       case FishingToolDef.ToolAction.Move:
       default:
       {
       // Move needs no object: inside the viewport counts as Valid.
       IsValid = insideBounds;
       selection = (IsValid) ? ChunkObjectSelection.Valid : ChunkObjectSelection.None;
       break;
       }
       }

       // Objects in the new target set are skipped, so they are not reset to None and then
       // selected again.
       DeselectAllObjects(chunkObjects);

       if (chunkObjects != null && chunkObjects.Count > 0)
       {
       // Found objects are marked Invalid when the check failed. For example, a lure aimed at a
       // hit whose obstruction is not a valid target highlights all of them as Invalid.
       selection = (IsValid) ? ChunkObjectSelection.Valid : ChunkObjectSelection.Invalid;
       SelectedObjects = chunkObjects;
       foreach (ChunkObjectView chunkObject in SelectedObjects)
       {
       SelectionFunc(chunkObject, selection);
       }
       }
       else
       {
       SelectedObjects.Clear();
       }

       // Broadcasts the overall result: None, Valid or Invalid.
       Core.GlobalEventDispatcher.DispatchEvent("FISH_SELECTION_UPDATED_EVENT", selection);
       }

          private void UpdateRadiusIndicator()
          {
          if (toolDef == null)
          {
          radiusIndicator.Active = false;
          return;
          }

          switch (toolDef.ActionType)
          {
          case FishingToolDef.ToolAction.Net:
          case FishingToolDef.ToolAction.DestroyObstacle:
          case FishingToolDef.ToolAction.Radar:
          {
          radiusIndicator.Active = true;
          // Indicator radius uses the same bonus-adjusted radius as the overlap test.
          radiusIndicator.Radius = GetModifiedToolRadius(toolDef);
          break;
          }
          default:
          radiusIndicator.Active = false;
          break;
          }
          }

          /// <summary>
          /// Any tool that moves the boat scares visible fish.
          /// </summary>
          public bool ShouldFishFleeFromTool(FishingToolDef toolDef)
          {
          return toolDef.MoveDist > 0;
          }

       //Checks against a single target
       private bool SingleTargetCheck(Ray screenRay, FishingToolDef toolDef, out List<ChunkObjectView> chunkObjects)
       {
       RaycastHit hitResults;
       ChunkObjectView chunkObject;
       // An object counts only if its collider is on screen and the object accepts this tool
       // action. Any invalid object in the list fails the whole check, but the list is still
       // returned for highlighting.
       if (Physics.Raycast(screenRay, out hitResults, FISHING_RAYCAST_DIST, fishingLayerMask) &&
       CanBeTargeted(hitResults.collider, toolDef, out chunkObject))
       {
       chunkObjects = new List<ChunkObjectView>() { chunkObject };

       if (IncludeObstructions(toolDef))
       {
       chunkObjects.AddRange(getObstructionsFunc(chunkObject));
       }

       foreach (var chunkObjectView in chunkObjects)
       {
       if (!IsValidTarget(chunkObjectView, toolDef))
       {
       return false;
       }
       }

       return true;
       }

       chunkObjects = null;
       return false;
       }

       //Checks against any targets within a given radius
       private bool RadiusCheck(Ray screenRay, FishingToolDef toolDef, out List<ChunkObjectView> chunkObjects)
       {
       float enter;
       // If the ray never meets the y = 0 plane, there are no targets. Otherwise the indicator
       // moves to the hit point.
       if (fishingPlane.Raycast(screenRay, out enter))
       {
       chunkObjects = new List<ChunkObjectView>();

       Vector3 checkPos = screenRay.GetPoint(enter);
       radiusIndicator.Position = checkPos;
       // No layer mask is used here. Colliders without a ChunkObjectView are skipped in
       // CanBeTargeted.
       Collider[] colliders = Physics.OverlapSphere(checkPos, GetModifiedToolRadius(toolDef));
       if (colliders.Length == 0)
       {
       return false;
       }

       bool foundInvalidObject = false;
       foreach (Collider collider in colliders)
       {
       ChunkObjectView chunkObjectView;
       if (CanBeTargeted(collider, toolDef, out chunkObjectView))
       {
       chunkObjects.Add(chunkObjectView);
       if (!IsValidTarget(chunkObjectView, toolDef))
       {
       foundInvalidObject = true;
       }
       }
       }

       // Valid only when at least one object was found and none of them is invalid.
       return !foundInvalidObject && chunkObjects.Count > 0;
       }

       chunkObjects = null;
       return false;
       }

       private bool CanBeTargeted(Collider collider, FishingToolDef toolDef, out ChunkObjectView chunkObject)
       {
       // Searches the collider's own object and its parents for the view, then checks the
       // collider's bounds against the frustum cached in Init.
       chunkObject = collider.GetComponentInParent<ChunkObjectView>();

       if (chunkObject != null &&
       GeometryUtility.TestPlanesAABB(fishingCameraPlane, collider.bounds))
       {
       return chunkObject.CanBeTargeted(toolDef.ActionType);
       }

       return false;
       }

       private bool IsValidTarget(ChunkObjectView chunkObject, FishingToolDef toolDef)
       {
       return chunkObject.IsValidTarget(toolDef.ActionType);
       }

       private bool IncludeObstructions(FishingToolDef toolDef)
       {
       return toolDef.ActionType == FishingToolDef.ToolAction.Lure;
       }

       /// <summary>
       /// Resets highlights to None, except for objects in objectsToIgnore, then empties the list.
       /// </summary>
       private void DeselectAllObjects(List<ChunkObjectView> objectsToIgnore = null)
       {
       foreach (ChunkObjectView chunkObject in SelectedObjects)
       {
       if (objectsToIgnore != null && objectsToIgnore.Contains(chunkObject))
       {
       continue;
       }

       SelectionFunc(chunkObject, ChunkObjectSelection.None);
       }
       SelectedObjects.Clear();
       }

       /// <summary>
       /// Example: with a 25% bonus, a roll in [0, 100] consumes the tool when it is 25 or more, so
       /// about 75% of the time. At 0% every use consumes. Tool actions without a bonus part always
       /// consume.
       /// </summary>
       private bool ShouldConsumeFishingTool(FishingToolDef fishingToolDef)
       {
       string kittenBonusPartId;

       switch (fishingToolDef.ActionType)
       {
       case FishingToolDef.ToolAction.Move:
       kittenBonusPartId = "kitten-bonus-fishing-paddle";
       break;
       case FishingToolDef.ToolAction.Lure:
       kittenBonusPartId = "kitten-bonus-fishing-hook";
       break;
       case FishingToolDef.ToolAction.Net:
       kittenBonusPartId = "kitten-bonus-fishing-net";
       break;
       default:
       return true;
       }

       float kittenBonusPercentage = KittenBonusManager.GetCurrentBonusPercentage(kittenBonusPartId);
       return UnityEngine.Random.Range(0, 100f) >= kittenBonusPercentage;
       }

       /// <summary>
       /// Only Radar and DestroyObstacle radii pass through the bonus manager; other tools use the
       /// def's radius as is.
       /// </summary>
       private float GetModifiedToolRadius(FishingToolDef fishingToolDef)
       {
       switch (fishingToolDef.ActionType)
       {
       case FishingToolDef.ToolAction.Radar:
       {
       return KittenBonusManager.GetBonusModifiedItemValue(fishingToolDef.Radius, "kitten-bonus-fishing-radar");
       }
       case FishingToolDef.ToolAction.DestroyObstacle:
       {
       return KittenBonusManager.GetBonusModifiedItemValue(fishingToolDef.Radius, "kitten-bonus-fishing-dynamite");
       }
       default:
       return fishingToolDef.Radius;
       }
       }

       public void HandleEvent(string eventType, object eventData)
       {
       switch (eventType)
       {
       case "FISH_TOOL_DISABLE_EVENT":
       {
       radiusIndicator.Active = false;
       break;
       }
       }
       }
       }
       }

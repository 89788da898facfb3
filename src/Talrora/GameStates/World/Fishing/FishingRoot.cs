/*
 * Shows the fishing scene in 3D: it builds one ChunkView per chunk in the controller's model, lays
 * the views side by side under a root that is tweened sideways to scroll the scene, and places the
 * fishing character. It owns a FishingToolController that handles tool targeting. Init must run
 * before events arrive, and Dispose undoes it. Global events come in through HandleEvent, which
 * queues them while a scroll tween runs and replays them in order when it ends, so chunk and tool
 * events are not applied in the middle of a move.
 */
using Core;
using Talrora.Characters;
using Talrora.DataModel.Fishing;
using Talrora.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.GameStates.World.Fishing
{
    public class FishingRoot : MonoBehaviour, IEventHandler
    {
       private const string FISH_CAT_ID = "fishingcat";
       private const string FISH_CAT_IDLE_ANIM = "idle_fishing";
       private const string FISH_CAT_CATCH_ANIM = "catch";
       private const string FISH_CAT_BLEND_ANIM = "idle_hook_blend";
       private const string FISH_CAT_BOAT_MOVE_ANIM = "boat_move";
       private const string FISH_CAT_DEFAULT_ANIM = "idle";

       [SerializeField]
       private Camera fishingCamera;
       [SerializeField]
       private Transform spawnAnchor;
       [SerializeField]
       private Transform moveableRoot;
       [SerializeField]
       private Transform fishingCatSpawnRoot;
       [SerializeField]
       private FishingFXContainer fishingFX;
       [SerializeField]
       private ChunkView chunkViewTemplate;
       [SerializeField]
       private FishingRadiusIndicator radiusSelectionIndicator;
       [SerializeField]
       private FishingRockScroller rockScroller;

       [Header("Tweak Variables")]
       [SerializeField]
       private float moveSpeed;
       [SerializeField]
       private float minMoveTime = 0.5f;

       private FishingController controller;
       private Character fishingCharacter;
       private List<ChunkView> chunkViews = new List<ChunkView>();
       /// <summary>
       /// Where the next chunk view is placed. Each created view moves it right by that chunk's
       /// width, and each Move pulls it left by the move amount.
       /// </summary>
       private Vector3 currentSpawnPoint;
       /// <summary>
       /// Frustum planes of the fishing camera, computed once in Init. Visibility tests use the
       /// camera as it was at that moment.
       /// </summary>
       private Plane[] fishingCameraPlane;
       private bool moving;
       private FishingToolController toolController;
       /// <summary>
       /// Events that arrived while moving, or while older events were still waiting. They are kept
       /// in arrival order so DrainPendingEvents can replay them.
       /// </summary>
       private Queue<KeyValuePair<string, object>> pendingEvents = new Queue<KeyValuePair<string, object>>();

       #region Properties
       private bool Moving
       {
          get
          {
             return moving;
          }
          // The setter runs on every assignment, even when the value does not change. False
          // re-enables tools and replays queued events; true disables tools, which also hides the
          // radius indicator through the tool controller's handler.
          set
          {
             moving = value;
             if (moving == false)
             {
                GlobalEventDispatcher.DispatchEvent("FISH_TOOL_ENABLE_EVENT", null);
                DrainPendingEvents();
             }
             else
          {
          GlobalEventDispatcher.DispatchEvent("FISH_TOOL_DISABLE_EVENT", null);
          }
          }
          }

          public Camera FishingCamera
          {
          get
          {
          return fishingCamera;
          }
          }

          public FishingFXContainer FishingFX
          {
          get
          {
          return fishingFX;
          }
          }
          #endregion

          /// <summary>
          /// The order matters. The frustum planes and chunk views must exist before
          /// GetAllCatchableViews at the end, and toolController must exist before the
          /// subscriptions, because the handled events use it.
          /// </summary>
          public void Init(FishingController controller)
          {
          this.controller = controller;

          fishingCameraPlane = GeometryUtility.CalculateFrustumPlanes(fishingCamera);

          fishingCamera.gameObject.SetActive(true);
          chunkViewTemplate.gameObject.SetActive(false);

          CreateWorld();

          fishingCharacter = CharacterManager.GetCharacter(FISH_CAT_ID);
          if (fishingCharacter == null)
          {
          // A newly created character gets parented and set to idle in the creation callback. An
          // existing character gets the same two steps right away in the else branch.
          fishingCharacter = CharacterManager.CreateCharacter(FISH_CAT_ID, delegate (string obj)
          {
          fishingCharacter.transform.SetParent(fishingCatSpawnRoot, false);
          fishingCharacter.PlayAnimation(FISH_CAT_IDLE_ANIM, true);
          });
          }
          else
          {
          fishingCharacter.transform.SetParent(fishingCatSpawnRoot, false);
          fishingCharacter.PlayAnimation(FISH_CAT_IDLE_ANIM, true);
          }

          toolController = new FishingToolController();
          toolController.Init(FishingCamera, radiusSelectionIndicator);

          rockScroller.Init(moveSpeed, minMoveTime);

          GlobalEventDispatcher.Subscribe("FISH_MOVE_EVENT", this, true);
          GlobalEventDispatcher.Subscribe("FISH_CHUNK_CREATED", this, true);
          GlobalEventDispatcher.Subscribe("FISH_CHUNK_REMOVED", this, true);
          GlobalEventDispatcher.Subscribe("FISH_TOOL_SELECTED_EVENT", this, true);
          GlobalEventDispatcher.Subscribe("FISH_TOOL_DESELECTED_EVENT", this, true);
          GlobalEventDispatcher.Subscribe("FISH_TOOL_MOVE_EVENT", this, true);

          // If no catchable view lies inside the camera frustum, the controller is asked to move
          // by one default chunk size.
          var catchableViews = GetAllCatchableViews(true);
          if (catchableViews.Count == 0)
          {
          controller.Move(FishingManager.DefaultChunkSize);
          }
          }

          /// <summary>
          /// Tears down roughly in the reverse order of Init. chunkViews ends up null, and
          /// RemoveChunk checks for that. The character is sent back with MoveToMarker and reset to
          /// the default idle animation.
          /// </summary>
          public void Dispose()
          {
          rockScroller.Dispose();

          toolController.Dispose();
          toolController = null;

          foreach (ChunkView chunkView in chunkViews)
          {
          chunkView.Dispose();
          Destroy(chunkView.gameObject);
          }
          chunkViews.Clear();
          chunkViews = null;

          GlobalEventDispatcher.Unsubscribe("FISH_TOOL_MOVE_EVENT", this);
          GlobalEventDispatcher.Unsubscribe("FISH_TOOL_DESELECTED_EVENT", this);
          GlobalEventDispatcher.Unsubscribe("FISH_TOOL_SELECTED_EVENT", this);
          GlobalEventDispatcher.Unsubscribe("FISH_CHUNK_REMOVED", this);
          GlobalEventDispatcher.Unsubscribe("FISH_CHUNK_CREATED", this);
          GlobalEventDispatcher.Unsubscribe("FISH_MOVE_EVENT", this);

          if (fishingCharacter != null)
          {
          fishingCharacter.MoveToMarker();
          fishingCharacter.PlayAnimation(FISH_CAT_DEFAULT_ANIM, true);
          fishingCharacter = null;
          }

          fishingCamera.gameObject.SetActive(false);
          }

          #region World
          /// <summary>
          /// Example: anchor x = 0, ChunkDist = 20, chunk widths 30 and 25. The first chunk is
          /// placed at x = -20, the second at 10, and currentSpawnPoint ends at 35.
          /// </summary>
          private void CreateWorld()
          {
          chunkViews = new List<ChunkView>();
          IList<ChunkModel> chunks = controller.Model.Chunks;
          currentSpawnPoint = spawnAnchor.transform.position;
          currentSpawnPoint.x -= controller.Model.ChunkDist;

          for (int chunkIndex = 0; chunkIndex < chunks.Count; ++chunkIndex)
          {
          AddChunk(chunkIndex);
          }
          }

          /// <summary>
          /// Indices outside the model's chunk list are ignored. The view is appended to chunkViews
          /// at currentSpawnPoint, so each created chunk lines up after the last one.
          /// </summary>
          private void AddChunk(int chunkIndex)
          {
          if ((chunkIndex < 0) || (chunkIndex >= controller.Model.Chunks.Count))
          {
          return;
          }
          ChunkModel chunkModel = controller.Model.Chunks[chunkIndex];
          // The model keeps only a def id, and the ChunkDef is looked up by that id in the
          // controller's def table.
          ChunkDef chunkDef = controller.Def.Chunks[chunkModel.DefId];

          CreateChunkView(chunkDef, chunkModel, chunkIndex);
          }

          private void CreateChunkView(ChunkDef chunkDef, ChunkModel chunkModel, int chunkIndex)
          {
          var chunkView = GameObject.Instantiate<ChunkView>(chunkViewTemplate);
          chunkView.gameObject.SetActive(true);
          chunkView.transform.SetParent(moveableRoot, false);
          chunkView.Init(this, chunkDef, chunkModel, chunkIndex, currentSpawnPoint);
          chunkViews.Add(chunkView);

          currentSpawnPoint.x += chunkDef.Width;
          }

          /// <summary>
          /// The view list stays in step with model indices. Example: removing index 0 from [A, B,
          /// C] leaves [B, C], and B and C are renumbered to 0 and 1. An index at or past the count
          /// does nothing.
          /// </summary>
          private void RemoveChunk(int chunkIndex)
          {
          if (chunkViews != null && chunkViews.Count > chunkIndex)
          {
          var chunkView = chunkViews[chunkIndex];
          chunkViews.RemoveAt(chunkIndex);
          chunkView.Dispose();
          Destroy(chunkView.gameObject);

          for (int index = chunkIndex; index < chunkViews.Count; index++)
          {
          var chunk = chunkViews[index];
          chunk.UpdateChunkIndex(index);
          }
          }
          }

          /// <summary>
          /// Walks every chunk view's objects and keeps those that are CatchableViews. With
          /// visibleOnly set, an object is kept only if its bounds meet the frustum planes cached
          /// in Init.
          /// </summary>
          public List<CatchableView> GetAllCatchableViews(bool visibleOnly = false)
          {
          List<CatchableView> catchableViewList = new List<CatchableView>();
          foreach (var chunkView in chunkViews)
          {
          foreach (var chunkObject in chunkView.ChunksObjects)
          {
          if (chunkObject is CatchableView)
          {
          var catchableView = chunkObject as CatchableView;
          if (visibleOnly)
          {
          if (GeometryUtility.TestPlanesAABB(fishingCameraPlane, catchableView.GetBounds()))
          {
          catchableViewList.Add(catchableView);
          }
          }
          else
          {
          catchableViewList.Add(catchableView);
          }
          }
          }
          }
          return catchableViewList;
          }
          #endregion

          #region Events
          /// <summary>
          /// Stops as soon as a replayed event sets Moving again, for example a FISH_MOVE_EVENT.
          /// The rest stay queued until that tween completes and the setter drains again.
          /// </summary>
          private void DrainPendingEvents()
          {
          while (pendingEvents.Count > 0 && !Moving)
          {
          var pendingEvent = pendingEvents.Dequeue();
          HandleEvent_Internal(pendingEvent.Key, pendingEvent.Value);
          }
          }

          public void HandleEvent(string eventType, object eventData)
          {
          // Also queues while older events are still waiting, not only while moving, so a new
          // event cannot overtake older ones.
          if (Moving || pendingEvents.Count > 0)
          {
          pendingEvents.Enqueue(new KeyValuePair<string, object>(eventType, eventData));
          }
          else
          {
          HandleEvent_Internal(eventType, eventData);
          }
          }

          /// <summary>
          /// Each event carries a boxed payload of a fixed type: float, int, FishingToolDef or
          /// Vector3. Unboxing to any other type throws InvalidCastException.
          /// </summary>
          void HandleEvent_Internal(string eventType, object eventData)
          {
          switch (eventType)
          {
          case "FISH_MOVE_EVENT":
          {
          float moveAmount = (float)eventData;
          Move(moveAmount);
          break;
          }
          case "FISH_CHUNK_CREATED":
          {
          AddChunk((int)eventData);
          break;
          }
          case "FISH_CHUNK_REMOVED":
          {
          RemoveChunk((int)eventData);
          break;
          }
          case "FISH_TOOL_SELECTED_EVENT":
          {
          toolController.SetTool((FishingToolDef)eventData);
          break;
          }
          case "FISH_TOOL_DESELECTED_EVENT":
          {
          // IsValid can only be true after UpdateTarget ran with a tool set, so UseTool gets a
          // non-null tool. The tool must be used before SetTool(null) below clears the tool and
          // the selected objects.
          if (toolController.IsValid)
          {
          toolController.UseTool(controller);
          if (toolController.FishingToolDef != null && toolController.FishingToolDef.ActionType == FishingToolDef.ToolAction.Move)
          {
          fishingCharacter.PlayAnimation(FISH_CAT_BOAT_MOVE_ANIM, true);
          }
          else
          {
          fishingCharacter.PlayAnimation(FISH_CAT_CATCH_ANIM, true);
          }
          }
          else
          {
          fishingCharacter.PlayAnimation(FISH_CAT_IDLE_ANIM, true);
          }

          toolController.SetTool(null);
          break;
          }
          case "FISH_TOOL_MOVE_EVENT":
          {
          Vector3 screenPoint = (Vector3)eventData;
          toolController.UpdateTarget(screenPoint);
          // The blend value is the pointer's horizontal fraction of the screen. For example, x =
          // 480 on a 960-pixel-wide camera gives 0.5.
          fishingCharacter.Interpolate1DBlendTree(FISH_CAT_BLEND_ANIM, screenPoint.x / fishingCamera.pixelWidth, 0f, "blend", LeanTweenType.easeOutQuad);
          break;
          }
          }
          }
          #endregion

          /// <summary>
          /// Tween time is max(minMoveTime, moveAmount / moveSpeed). Example with moveSpeed 5:
          /// moving 10 takes 2 s, while moving 1 gives 0.2 s and is raised to the 0.5 s default.
          /// </summary>
          public void Move(float moveAmount)
          {
          fishingCharacter.PlayAnimation(FISH_CAT_BOAT_MOVE_ANIM, true);

          Moving = true;
          // The spawn point is shifted left by the same amount the root is tweened.
          currentSpawnPoint.x -= moveAmount;
          {
          LeanTween.cancel(gameObject);

          LeanTween.moveLocalX(moveableRoot.gameObject, moveableRoot.localPosition.x - moveAmount, Mathf.Max(minMoveTime, moveAmount / moveSpeed)).setEase(LeanTweenType.easeInOutSine).setOnComplete(delegate (object obj)
          {
          Moving = false;
          });
          }
          }
          }
          }

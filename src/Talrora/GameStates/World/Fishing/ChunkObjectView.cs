#region using
using System;
using System.Collections.Generic;
using System.Linq;
using Talrora.DataModel.Fishing;
using UnityEngine;
#endregion

namespace Talrora.GameStates.World.Fishing
{
    /// <summary>
    /// Object in chunk, that can be interacted with either as catchable or obstacle
    /// </summary>
    public class ChunkObjectView : MonoBehaviour
    {
        /// <summary>
        /// Serialized tints applied to every highlighted renderer while the object is selected as a
        /// valid or an invalid target.
        /// </summary>
        [SerializeField] protected Color validSelectColor = Color.green;
        [SerializeField] protected Color invalidSelectColor = Color.red;
        [SerializeField] protected Renderer[] renderersToHighlight;

        protected Color[] defaultColors;

        private List<ChunkObjectView> obstructions = new List<ChunkObjectView>();
        private Action<string> removeObject;

        public event Action<ChunkObjectView> ObjectRemovedEvent;

        public int ChunkIndex { get; set; }
        public string Guid { get; private set; }
        public List<ChunkObjectView> Obstructions { get { return obstructions; } }

        #region Init/Dispose

        public void Init(int chunkIndex, string guid, Action<string> removeObject, ChunkObjectDef def)
        {
            ChunkIndex = chunkIndex;
            Guid = guid;
            this.removeObject = removeObject;
            transform.localPosition = def.Position;
            transform.localRotation = def.Rotation;

            if (renderersToHighlight.Length == 0)
            {
                // With no renderers set in the inspector, all child renderers whose material has
                // "_Color" are used. Reading Renderer.material gives each renderer its own
                // material instance, so tinting never touches the shared asset.
                renderersToHighlight = GetComponentsInChildren<Renderer>().Where(x => x.material.HasProperty("_Color")).ToArray();
            }

            // Index-aligned with renderersToHighlight, and captured before any tint so that
            // ChunkObjectSelection.None can restore the original colors.
            defaultColors = renderersToHighlight.Select(x => x.material.color).ToArray();
        }

        public virtual void Dispose()
        {
            defaultColors = null;
            obstructions.Clear();
            removeObject = null;
        }

        #endregion

        /// <summary>
        /// The event fires before removeObject because the chunk's handler disposes and destroys
        /// this object. Listeners such as obstructed objects must see it while it is still intact.
        /// </summary>
        public void OnComplete()
        {
            if (ObjectRemovedEvent != null)
            {
                ObjectRemovedEvent(this);
            }

            if (removeObject != null)
            {
                removeObject(Guid);
            }
        }

        /// <summary>
        /// Sets the material color to indicate selected/deselecting state
        /// </summary>
        public virtual void SetSelection(ChunkObjectSelection selection)
        {
            // Before Init or after Dispose there are no default colors, so selection changes are
            // ignored.
            if (defaultColors == null)
            {
                return;
            }

            for (int a = 0; a < renderersToHighlight.Length; ++a)
            {
                switch (selection)
                {
                    case ChunkObjectSelection.None:
                        renderersToHighlight[a].material.color = defaultColors[a];
                        break;
                    case ChunkObjectSelection.Valid:
                        renderersToHighlight[a].material.color = validSelectColor;
                        break;
                    case ChunkObjectSelection.Invalid:
                        renderersToHighlight[a].material.color = invalidSelectColor;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets whether the object is obstructed by some other object
        /// </summary>
        /// <returns>Whether this object is obstructed</returns>
        public bool IsObjectObstructed()
        {
            return obstructions.Count > 0;
        }

        /// <summary>
        /// Returns whether the object can be selected using the given toolAction
        /// Used to determine if the object is a "target" to a tool, and therefore
        /// the tool can highlight the object
        /// </summary>
        /// <returns>Whether the object can be highlighted with the given tool action</returns>
        public virtual bool CanBeTargeted(FishingToolDef.ToolAction toolAction)
        {
            // Base objects are never targets; subclasses override this to opt in per tool action.
            return false;
        }

        /// <summary>
        /// Returns whether the object can have the tool action performed on it
        /// </summary>
        /// <returns>Whether the object can have the tool action performed on it - used to determine if the tool can be used</returns>
        public virtual bool IsValidTarget(FishingToolDef.ToolAction toolAction)
        {
            return false;
        }

        /// <summary>
        /// The base action has no effect but still calls actionComplete, so callers waiting on the
        /// callback always continue.
        /// </summary>
        public virtual void UseTool(FishingToolDef fishingToolDef, FishingController controller, Action actionComplete)
        {
            actionComplete();
        }

        private void OnTriggerEnter(Collider other)
        {
            var obstacleView = other.GetComponentInParent<ObstacleView>();
            // The Contains check stops an obstacle with several colliders from being added or
            // subscribed more than once.
            if (obstacleView != null && !obstructions.Contains(obstacleView))
            {
                obstructions.Add(obstacleView);
                // The subscription lets this object drop the obstacle when the obstacle itself is
                // removed without ever leaving the trigger.
                obstacleView.ObjectRemovedEvent += RemoveObstacle;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            var obstacleView = other.GetComponentInParent<ObstacleView>();
            if (obstacleView != null && obstructions.Contains(obstacleView))
            {
                RemoveObstacle(obstacleView);
            }
        }

        /// <summary>
        /// Shared by trigger exit and ObjectRemovedEvent. Unsubscribing first leaves the obstacle
        /// holding no reference back to this object.
        /// </summary>
        private void RemoveObstacle(ChunkObjectView objectView)
        {
            objectView.ObjectRemovedEvent -= RemoveObstacle;
            obstructions.Remove(objectView);
        }
    }
}

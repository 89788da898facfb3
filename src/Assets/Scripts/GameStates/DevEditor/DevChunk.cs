namespace Talrora.Fishing.DevEditor
{
    #region using statements

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using gs;
    using Talrora.DataModel.Fishing;
    using Talrora.GameStates.World.Fishing;
    using UnityEngine;

    #endregion

    /// <summary>
    /// Clicking any child in the Scene view selects this chunk object instead of the child.
    /// </summary>
    [SelectionBase]
    /// <summary>
    /// Attached as a component to each chunk, handles monitoring for changes and notifying the editor.
    /// </summary>
    public class DevChunk : MonoBehaviour
    {
        #region event handling

        public class HierarchyModifiedEventArgs : EventArgs
        {
            public HierarchyModifiedEventArgs(CatchableView[] newCatchables, CatchableDef[] removedCatchables,
                ObstacleView[] newObstacles, ObstacleDef[] removedObstacles)
            {
                this.NewCatchables = newCatchables;
                this.RemovedCatchables = removedCatchables;
                this.NewObstacles = newObstacles;
                this.RemovedObstacles = removedObstacles;
            }

            public CatchableView[] NewCatchables { get; set; }

            public CatchableDef[] RemovedCatchables { get; set; }

            public ObstacleView[] NewObstacles { get; set; }

            public ObstacleDef[] RemovedObstacles { get; set; }

        }

        /// <summary>
        /// Starting with a no-op handler means raising the event never needs a null check, even
        /// with no subscribers.
        /// </summary>
        public event EventHandler<HierarchyModifiedEventArgs> HierarchyModified = (a, b) => { };

        public event EventHandler PropertiesModified = (a, b) => { };

        #endregion

        /// <summary>
        /// Track a single, existing object and keep a reference to it.
        /// </summary>
        /// <typeparam name="TObj">Type of the script component for this object</typeparam>
        /// <typeparam name="TDef">Type of the definition for the object</typeparam>
        private struct TrackedObject<TObj, TDef> where TObj : Component
        {

            /// <summary>
            /// Captures the object's current local transform as the baseline for later change
            /// detection.
            /// </summary>
            public TrackedObject(string id, TObj obj, TDef definition)
            {
                this.Id = id;
                this.Obj = obj;
                this.Definition = definition;
                this.Fields = new TrackedFields(obj.gameObject);
            }

            public string Id { get; set; }

            public TObj Obj { get; set; }

            public TDef Definition { get; set; }

            public TrackedFields Fields { get; set; }

        }

        /// <summary>
        /// All trackable data fields for an object.  Used to check if there have been changes to an object that
        /// require updating.
        /// </summary>
        private struct TrackedFields
        {

            public TrackedFields(GameObject obj)
            {
                this.Position = obj.transform.localPosition;
                this.Rotation = obj.transform.localRotation;
                this.Scale = obj.transform.localScale;
            }

            public Vector3 Position { get; set; }

            public Quaternion Rotation { get; set; }

            public Vector3 Scale { get; set; }

            public bool Modified(GameObject obj)
            {
                // Unity's == on Vector3 and Quaternion is approximate, so drift below its
                // tolerance does not count as a modification.
                return obj.transform.localPosition != this.Position
                       || obj.transform.localRotation != this.Rotation
                       || obj.transform.localScale != this.Scale;
            }

            public void Apply(GameObject obj)
            {
                obj.transform.localPosition = this.Position;
                obj.transform.localRotation = this.Rotation;
                obj.transform.localScale = this.Scale;
            }

        }

        /// <summary>
        /// Used both as the preview box's z scale and as the half-length of the gizmo lines.
        /// </summary>
        private const float BOX_PREVIEW_HEIGHT = 500;

        private List<TrackedObject<CatchableView, CatchableDef>> trackedCatchables =
                new List<TrackedObject<CatchableView, CatchableDef>>();

        private List<TrackedObject<ObstacleView, ObstacleDef>> trackedObstacles =
                new List<TrackedObject<ObstacleView, ObstacleDef>>();

        [SerializeField]
        private Transform scaledPreviewObject;

        #region properties

        /// <summary>
        /// The id of this chunk, if present (set by the editor window)
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The chunk definition for this chunk, if present (set by the editor window)
        /// </summary>
        public ChunkDef Definition
        {
            get { return this.definition; }
            set
            {
                this.definition = value;
                // Reassigning the definition resizes the preview, so a new Width shows at once.
                this.UpdatePreviewObject();
            }
        }

        /// <summary>
        /// Children to track for changes.  Determines this by checking the name of a child object.
        /// Ignores all child objects whose name begins with an underscore (such as the Preview object and some
        /// objects in the seaweed prefab).
        /// </summary>
        private IEnumerable<Transform> Children
        {
            get
            {
                // Underscore-prefixed children are never tracked, never destroyed by Clear, and
                // never destroyed by CheckForHierarchyChanges.
                return this.transform
                               .Cast<Transform>()
                               .Where(x => !x.gameObject.name.StartsWith("_"));
            }
        }

        #endregion

        private void Awake()
        {
            // In play mode the component removes itself, so tracking only ever runs in the editor.
            if (Application.isPlaying)
            {
                LoggerFactory.GetLogger<DevChunk>().Error("DevChunk instance found where it shouldn't be");
                Destroy(this);
            }
        }

        #region public methods

        /// <summary>
        /// Clear all  tracked objects
        /// </summary>
        public void Clear()
        {
            this.trackedCatchables.Clear();
            this.trackedObstacles.Clear();

            // Snapshot with ToArray, because destroying children while enumerating the transform
            // changes the sequence being iterated.
            foreach (Transform child in this.Children.ToArray())
            {
                DestroyImmediate(child.gameObject);
            }
        }

        /// <summary>
        /// Track a catchable
        /// </summary>
        /// <param name="id">The catchable's id in the editor</param>
        /// <param name="catchable">The CatchableView component</param>
        /// <param name="definition">The CatchableDef component</param>
        /// <param name="useDefinitionProperties">If true, applies properties from the definition to the Unity object</param>
        public void TrackCatchable(string id, CatchableView catchable, CatchableDef definition,
                bool useDefinitionProperties)
        {
            // Catchable definitions carry no scale, so only position and rotation are synced in
            // either direction.
            var tracked = new TrackedObject<CatchableView, CatchableDef>(id, catchable, definition);

            if (useDefinitionProperties)
            {
                // Fields is a struct property, so it is copied, edited and assigned back; editing
                // tracked.Fields.Position directly would not compile.
                var trackedFields = tracked.Fields;
                trackedFields.Position = definition.Position;
                trackedFields.Rotation = definition.Rotation;

                trackedFields.Apply(catchable.gameObject);

                tracked.Fields = trackedFields;
            }
            else
            {
                definition.Position = tracked.Fields.Position;
                definition.Rotation = tracked.Fields.Rotation;
            }

            // No duplicate check is made; tracking the same view twice adds a second entry.
            this.trackedCatchables.Add(tracked);
        }

        /// <summary>
        /// Track an obstacle
        /// </summary>
        /// <param name="id">The obstacle's id in the editor</param>
        /// <param name="obstacle">The ObstacleView component</param>
        /// <param name="definition">The ObstacleDef component</param>
        /// <param name="useDefinitionProperties">If true, applies properties from the definition to the Unity object</param>
        public void TrackObstacle(string id, ObstacleView obstacle, ObstacleDef definition, bool useDefinitionProperties)
        {
            var tracked = new TrackedObject<ObstacleView, ObstacleDef>(id, obstacle, definition);

            if (useDefinitionProperties)
            {
                var trackedFields = tracked.Fields;
                trackedFields.Position = definition.Position;
                trackedFields.Rotation = definition.Rotation;
                trackedFields.Scale = definition.Scale;
                trackedFields.Apply(obstacle.gameObject);

                tracked.Fields = trackedFields;
            }
            else
            {
                definition.Position = tracked.Fields.Position;
                definition.Rotation = tracked.Fields.Rotation;
                definition.Scale = tracked.Fields.Scale;
            }

            this.trackedObstacles.Add(tracked);
        }

        /// <summary>
        /// Updates the preview box size.
        /// </summary>
        public void UpdatePreviewObject()
        {
            if (this.scaledPreviewObject != null)
            {
                // A zero y scale flattens the box. For example, Width 20 gives a scale of (20, 0,
                // 500). Without a definition the scale is zero, which hides the box.
                this.scaledPreviewObject.localScale = this.definition != null
                    ? new Vector3(this.definition.Width, 0, BOX_PREVIEW_HEIGHT)
                    : Vector3.zero;
            }
        }

        #endregion

        #region update / tracking

        /// <summary>
        /// Update tracked objects, check for changes, and if so, fire property change event.  This happens every
        /// update (when editor is not playing, which is all we care about).
        /// </summary>
        public void Update()
        {
            bool modified = false;

            for (int i = 0; i < this.trackedCatchables.Count; i++)
            {
                var tracked = this.trackedCatchables[i];

                // Destroyed Unity objects compare equal to null. Their entries are skipped here
                // and dropped later by HandleRemoved.
                if (tracked.Obj != null)
                {
                    if (tracked.Fields.Modified(tracked.Obj.gameObject))
                    {
                        tracked.Definition.Position = tracked.Obj.transform.localPosition;
                        tracked.Definition.Rotation = tracked.Obj.transform.localRotation;

                        // Catchable scale is not stored, so any scale edit is reverted to the
                        // cached value before the cache is refreshed.
                        tracked.Obj.transform.localScale = tracked.Fields.Scale;

                        // Update cached values
                        tracked.Fields = new TrackedFields(tracked.Obj.gameObject);
                        // TrackedObject is a struct, so the edited copy must be written back.
                        // Otherwise the cache stays stale and the change is reported every frame.
                        this.trackedCatchables[i] = tracked;
                        modified = true;
                    }
                }
            }

            for (int i = 0; i < this.trackedObstacles.Count; i++)
            {
                var tracked = this.trackedObstacles[i];

                if (tracked.Obj != null)
                {
                    if (tracked.Fields.Modified(tracked.Obj.gameObject))
                    {
                        tracked.Definition.Position = tracked.Obj.transform.localPosition;
                        tracked.Definition.Rotation = tracked.Obj.transform.localRotation;
                        tracked.Definition.Scale = tracked.Obj.transform.localScale;

                        // Update cached values
                        tracked.Fields = new TrackedFields(tracked.Obj.gameObject);
                        this.trackedObstacles[i] = tracked;
                        modified = true;
                    }
                }
            }

            if (modified)
            {
                // Raised at most once per Update, however many objects changed.
                this.PropertiesModified(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Applies current properties of definitions to visual fields of the object.
        /// </summary>
        public void UpdateTrackedObjects()
        {
            // Obj is not null-checked here. A destroyed tracked object throws unless
            // CheckForHierarchyChanges has removed it first.
            for (int i = 0; i < this.trackedCatchables.Count; i++)
            {
                var tracked = this.trackedCatchables[i];

                var trackedFields = tracked.Fields;
                trackedFields.Position = tracked.Definition.Position;
                trackedFields.Rotation = tracked.Definition.Rotation;
                trackedFields.Apply(tracked.Obj.gameObject);
                tracked.Fields = trackedFields;

                this.trackedCatchables[i] = tracked;
            }

            for (int i = 0; i < this.trackedObstacles.Count; i++)
            {
                var tracked = this.trackedObstacles[i];

                var trackedFields = tracked.Fields;
                trackedFields.Position = tracked.Definition.Position;
                trackedFields.Rotation = tracked.Definition.Rotation;
                trackedFields.Scale = tracked.Definition.Scale;
                trackedFields.Apply(tracked.Obj.gameObject);
                tracked.Fields = trackedFields;

                this.trackedObstacles[i] = tracked;
            }
        }

        /// <summary>
        /// Check for hierarchy changes.  New children that don't have one of the two acceptable components are destroyed.
        /// Checks for new tracked objects and removed tracked objects, and fires the HierachyModified event if
        /// necessary.
        /// </summary>
        public void CheckForHierarchyChanges()
        {
            // Collected first and destroyed afterwards, so the children are not destroyed
            // mid-enumeration.
            List<Transform> toDestroy = null;
            foreach (Transform child in this.Children)
            {
                var catchable = child.GetComponent<CatchableView>();
                var obstacle = child.GetComponent<ObstacleView>();

                // Any child with neither view component, such as a dropped-in object, is destroyed
                // immediately.
                if (catchable == null && obstacle == null)
                {
                    toDestroy = toDestroy ?? new List<Transform>();
                    toDestroy.Add(child);
                }
            }

            if (toDestroy != null)
            {
                foreach (var child in toDestroy)
                {
                    DestroyImmediate(child.gameObject);
                }
            }

            var newCatchables = this.GetNewUntracked(this.trackedCatchables);
            // Requires Definition to be set; a null definition throws here.
            var removedCatchables = this.HandleRemoved(this.trackedCatchables, this.definition.Catchables,
                    x => { this.definition.Catchables = x; });

            var newObstacles = this.GetNewUntracked(this.trackedObstacles);
            var removedObstacles = this.HandleRemoved(this.trackedObstacles, this.definition.Obstacles,
                    x => { this.definition.Obstacles = x; });

            if (newCatchables.Length > 0 || removedCatchables.Length > 0 || newObstacles.Length > 0
                || removedObstacles.Length > 0)
            {
                // Every array is non-null and possibly empty. The event fires only if at least one
                // array has entries.
                this.HierarchyModified(this,
                        new HierarchyModifiedEventArgs(newCatchables, removedCatchables, newObstacles,
                                removedObstacles));
            }
        }

        private TObj[] GetNewUntracked<TObj, TDef>(List<TrackedObject<TObj, TDef>> currentTracked)
            where TObj : Component
        {

            return this.transform.Cast<Transform>()
                       .Select(x => x.GetComponent<TObj>())
                       .Where(x => x != null && currentTracked.All(tracked => tracked.Obj != x))
                       .ToArray();
        }

        private TDef[] HandleRemoved<TObj, TDef>(List<TrackedObject<TObj, TDef>> currentTracked,
                IDictionary<string, TDef> source, Action<IDictionary<string, TDef>> saveFunc)
            where TObj : Component
            where TDef : ChunkObjectDef
        {
            // Materialised before RemoveAll runs, so the removed entries' definitions are still
            // available for the return value.
            var removedItems = currentTracked.Where(x => x.Obj == null).ToArray();
            foreach (var removedItem in removedItems)
            {
                // An id missing from the dictionary is skipped without error.
                if (source.ContainsKey(removedItem.Id))
                {
                    source.Remove(removedItem.Id);
                }
            }
            // Always called, even when nothing was removed; it reassigns the same dictionary
            // instance.
            saveFunc(source);
            currentTracked.RemoveAll(x => x.Obj == null);

            return removedItems.Select(x => x.Definition).ToArray();
        }

        #endregion

        private void OnDrawGizmos()
        {
            if (this.definition != null)
            {
                // The lines mark the chunk's side edges at x = ±Width/2 and run from z -500 to
                // +500. For example, Width 20 puts them at x -10 and x 10.
                Gizmos.DrawLine(this.transform.position + new Vector3(-0.5f * this.definition.Width, 0, -BOX_PREVIEW_HEIGHT),
                                this.transform.position + new Vector3(-0.5f * this.definition.Width, 0, BOX_PREVIEW_HEIGHT));
                Gizmos.DrawLine(this.transform.position + new Vector3(0.5f * this.definition.Width, 0, -BOX_PREVIEW_HEIGHT),
                                this.transform.position + new Vector3(0.5f * this.definition.Width, 0, BOX_PREVIEW_HEIGHT));
            }
        }

        #region fields

        private ChunkDef definition;

        #endregion

    }
}

/*
 * Snapshots and restores a few settings of one animated component on a GameObject, so UI states
 * can be saved and re-applied. Each subclass names its component through ComponentType.
 * StoreStateData copies that component's enabled flag and values into serialized fields, and
 * ApplyStateData writes the same fields back. Because the fields are serialized, a stored snapshot
 * can be saved along with the object that holds it.
 */
using System;
using UnityEngine;

namespace Talrora.UI.State
{
    /// <summary>
    /// Used to conditionally show UI data based on game state
    /// </summary>
    [System.Serializable]
    public abstract class UIStateData
    {
        /// <summary>
        /// Identifies which component on the target the snapshot belongs to.
        /// </summary>
        public abstract System.Type ComponentType { get; }

        /// <summary>
        /// Reads the component's current values into this object, replacing any earlier snapshot.
        /// </summary>
        public abstract void StoreStateData(GameObject targetObject);

        /// <summary>
        /// Writes the stored values back onto the target's component, so the target must carry that
        /// component.
        /// </summary>
        public abstract void ApplyStateData(GameObject targetObject);
    }

	#region state data classes

    [System.Serializable]
    public class UIStateDataAnimatedAlpha : UIStateData
    {
        /// <summary>
        /// The enabled flag is kept with the values, so a state can also switch the component on or
        /// off.
        /// </summary>
        [SerializeField]
        private bool enabled;

        [SerializeField]
        private float alpha;

        public override System.Type ComponentType { get { return typeof(AnimatedAlpha); } }

        public override void StoreStateData(GameObject targetObject)
        {
            AnimatedAlpha animatedAlpha = targetObject.GetComponent<AnimatedAlpha>();
            enabled = animatedAlpha.enabled;
            alpha = animatedAlpha.alpha;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            AnimatedAlpha animatedAlpha = targetObject.GetComponent<AnimatedAlpha>();
            animatedAlpha.enabled = enabled;
            animatedAlpha.alpha = alpha;
        }
    }

    [System.Serializable]
    public class UIStateDataAnimatedColor : UIStateData
    {
        [SerializeField]
        private bool enabled;

        [SerializeField]
        private Color color;

        public override System.Type ComponentType { get { return typeof(AnimatedColor); } }

        public override void StoreStateData(GameObject targetObject)
        {
            AnimatedColor animatedColor = targetObject.GetComponent<AnimatedColor>();
            enabled = animatedColor.enabled;
            color = animatedColor.color;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            AnimatedColor animatedColor = targetObject.GetComponent<AnimatedColor>();
            animatedColor.enabled = enabled;
            animatedColor.color = color;
        }
    }

    [System.Serializable]
    public class UIStateDataAnimatedWidget : UIStateData
    {
        [SerializeField]
        private bool enabled;

		/// <summary>
		/// Width and height together give the widget size that this state restores.
		/// </summary>
		[SerializeField]
		private float width;

		[SerializeField]
		private float height;

        public override System.Type ComponentType { get { return typeof(AnimatedWidget); } }

        public override void StoreStateData(GameObject targetObject)
        {
            AnimatedWidget animatedWidget = targetObject.GetComponent<AnimatedWidget>();
			enabled = animatedWidget.enabled;
			width = animatedWidget.width;
			height = animatedWidget.height;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            AnimatedWidget animatedWidget = targetObject.GetComponent<AnimatedWidget>();
            animatedWidget.enabled = enabled;
			animatedWidget.width = width;
			animatedWidget.height = height;
        }
    }
	#endregion state data classes
}

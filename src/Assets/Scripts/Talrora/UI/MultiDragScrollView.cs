namespace Talrora.UI
{
	using Core;

	using UnityEngine;

	/**
	 * @class Talrora.UI.MultiDragScrollView
	 * 
	 * An NGUI UIScrollView bounces the scroll-view if you drag the scrollview 180 degree angle
	 * This drag behavior is different from what we have seen on iPhone. An iPhone detects which user is 
	 * trying to press and based on that move child transforms
	 * 
	 * This script is the brain like the NGUI's UIScrollView to detect the drag and move panels
	 * Please note this script requires all the child transforms part of this scrollview to have a natching collider
	 */
	public class MultiDragScrollView : MonoBehaviour
	{
		[SerializeField]
		private UIScrollView[] horizontalScrollViews;

		[SerializeField]
		private UIScrollView[] verticalScrollViews;

		[SerializeField]
		private float xCuttOff;

		[SerializeField]
		private float yCuttOff;

		private UIScrollView[] currentScrollViews;

		private Vector2 dragVelocity;

		private bool pressed;
		/// <summary>
		/// Each frame a press is held, the accumulated drag is scaled by this factor. Only movement
		/// that keeps arriving can reach the axis cutoffs.
		/// </summary>
		private float dragFriction = 0.35f;


		/// <summary>
		/// Gets or sets the horizontal scroll views.
		/// </summary>
		public UIScrollView[] HorizontalScrollViews
		{
			get
			{
				return this.horizontalScrollViews;
			}
			set
			{
				this.horizontalScrollViews = value;
			}
		}

		/// <summary>
		/// Gets or sets the vertical scroll views
		/// </summary>
		public UIScrollView[] VerticalScrollViews
		{
			get
			{
				return this.verticalScrollViews;
			}
			set
			{
				this.verticalScrollViews = value;
			}
		}

		/// <summary>
		/// Ons the press. 
		/// </summary>
		/// <param name="pressed">If set to <c>true</c> pressed.</param>
		private void OnPress(bool pressed)
		{
			this.dragVelocity = Vector3.zero;	// Strongly set to zero, becasuse its been incremented for this current drag
			this.pressed = pressed;

			// Release and cleanup the scrollviews
			// this helps to call the drag end event on all the scroll views, in case we had all the scroll views triggered
			if (!pressed && this.currentScrollViews != null)
			{
				// This releases every view that still reports pressed, not just the current set,
				// so both axes get their drag end after a switch.
				for (int i = 0; i < this.horizontalScrollViews.Length; i++)
				{
					if (this.horizontalScrollViews[i].isPressed)
					{
						this.horizontalScrollViews[i].Press(false);
					}
				}

				for (int i = 0; i < this.verticalScrollViews.Length; i++)
				{
					if (this.verticalScrollViews[i].isPressed)
					{
						this.verticalScrollViews[i].Press(false);
					}
				}

				this.currentScrollViews = null;
			}
		}

		/**
		 * Scroll Views don't stop smoothly, so we had to work around this issue.
		 * Till we receive drag we do damping
		 */
		void LateUpdate()
		{
			if (this.pressed)
			{
				// Example of the decay: an accumulated 10 drops to 3.5 and then 1.225 over two
				// frames. Old movement fades instead of adding up across the whole gesture.
				this.dragVelocity.x *= this.dragFriction;
				this.dragVelocity.y *= this.dragFriction;
			}
		}

		private void OnDrag(Vector2 delta)
		{
			// Absolute values are summed, so direction is ignored. Only the amount of movement on
			// each axis is compared with xCuttOff and yCuttOff.
			this.dragVelocity.x += Mathf.Abs(delta.x);
			this.dragVelocity.y += Mathf.Abs(delta.y);

			bool xDrag = this.dragVelocity.x >= this.xCuttOff;
			bool yDrag = this.dragVelocity.y >= this.yCuttOff;

			// First drag in either of the scroll views
			if (this.currentScrollViews == null)
			{
				if (xDrag)
				{
					this.currentScrollViews = this.horizontalScrollViews;
				}

				// If both axes pass their cutoff on the first qualifying drag, vertical wins
				// because it is checked second.
				if (yDrag)
				{
					this.currentScrollViews = this.verticalScrollViews;
				}
			}

			// Make sure you move between vertical and horizontal with clean cut
			if (this.currentScrollViews == this.verticalScrollViews && xDrag && this.dragVelocity.y < 0.5f)
			{
				foreach (UIScrollView v in this.currentScrollViews)
				{
					v.Press(false);
				}

				this.currentScrollViews = this.horizontalScrollViews;
			}

			// Make sure you move between horizontal and vertical with clean cut
			if (this.currentScrollViews == this.horizontalScrollViews && yDrag && this.dragVelocity.x < 0.5f)
			{
				foreach (UIScrollView v in this.currentScrollViews)
				{
					v.Press(false);
				}

				this.currentScrollViews = this.verticalScrollViews;
			}

			if (this.currentScrollViews != null)
			{
				this.PerformDrag(delta, this.currentScrollViews);
			}
		}

		/// <summary>
		/// Forwards the drag to every view in the set. Each view is pressed lazily on its first
		/// forwarded drag, so a set chosen mid-gesture starts its own drag then.
		/// </summary>
		private void PerformDrag(Vector2 delta, UIScrollView[] scrollViews)
		{
			// Nothing is forwarded while this behaviour is inactive.
			if (scrollViews == null || !NGUITools.GetActive(this))
			{
				return;
			}

			foreach (UIScrollView v in scrollViews)
			{
				if (!v.isPressed)
				{
					v.Press(true);
				}

				v.Drag();
			}
		}
	} //class
} //namespace

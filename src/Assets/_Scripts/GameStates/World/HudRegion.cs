/*
 * Base class for HUD sections that slide in and out through one Animation component. Init
 * activates the region's elements, picks the in and out clips by trying the plain, color and panel
 * names in that order, and samples the in clip's first frame as the starting pose. Show and Hide
 * do nothing if the region is already in that state, and Show also needs Unlocked. Subclasses
 * supply the unlock test, element activation and Dispose.
 */
using UnityEngine;
using Talrora.UI.Tooltips;

namespace Talrora.GameStates.World
{
	public abstract class HudRegion : MonoBehaviour
	{
		private const string HUD_ANIM_IN = "HUDAnimSectionIn";
		private const string HUD_ANIM_OUT = "HUDAnimSectionOut";
		private const string HUD_ANIM_IN_COLOR = "HUDAnimSectionInColor";
		private const string HUD_ANIM_OUT_COLOR = "HUDAnimSectionOutColor";
		private const string HUD_ANIM_IN_PANEL = "HUDAnimSectionInPanel";
		private const string HUD_ANIM_OUT_PANEL = "HUDAnimSectionOutPanel";

        #pragma warning disable 0649
		[SerializeField]
		private Animation regionAnimation;
		#pragma warning restore 0649

		private AnimationClip inClip;
		private AnimationClip outClip;

		public bool IsActive { get; private set; }

		public abstract void Dispose();

		protected abstract bool Unlocked();
		protected abstract void SetRegionActive(bool active);

		public virtual void Init()
		{
			SetRegionActive(true);

			inClip = GetClip(HUD_ANIM_IN, HUD_ANIM_IN_COLOR, HUD_ANIM_IN_PANEL);
			outClip = GetClip(HUD_ANIM_OUT, HUD_ANIM_OUT_COLOR, HUD_ANIM_OUT_PANEL);

			// this sets everything to the default position
			inClip.SampleAnimation(gameObject, 0);
		}
  
		public virtual void Show(bool immediate = false)
		{
			if(IsActive || !Unlocked()) return;

			IsActive = true;

			// An immediate show jumps to the out clip's first frame, the shown pose that clip
			// starts from; an immediate hide uses the in clip's first frame, the same pose Init
			// leaves.
			if(immediate)
			{
				regionAnimation.Stop();

				// sample animation is fired on all child objects...so restart may be called even if the object is disabled
				outClip.SampleAnimation(gameObject, 0);
			}
			else
			{
				regionAnimation.Play(inClip.name);
			}
		}

		public void Hide(bool immediate = false)
		{
			if(!IsActive) return;

			IsActive = false;

			if(immediate)
			{
                regionAnimation.Stop();

				inClip.SampleAnimation(gameObject, 0);
			}
			else
			{
				regionAnimation.Play(outClip.name);
			}
		}

		private AnimationClip GetClip(params string[] clipNames)
		{
			foreach(string name in clipNames)
			{
				AnimationClip clip = regionAnimation.GetClip(name);
				if(clip != null)
				{
					return clip;
				}
			}

			return null;
		}
	}
}

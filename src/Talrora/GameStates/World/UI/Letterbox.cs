/*
 * Drives cinematic letterbox bars that tween in and out and toggle the HUD. Init stretches the
 * widget over its parent by anchoring all four edges to it with zero offset. Show plays the top
 * and bottom tweens forward, marks the letterbox active and hides the HUD. Hide plays them in
 * reverse, clears the mark and shows the HUD again. Both ignore the call when the static flag
 * already matches or when either tween array is empty.
 */
using UnityEngine;
using Talrora;
using Talrora.GameStates.World;

namespace Talrora.GameStates.World.UI
{
	public class Letterbox : MonoBehaviour 
	{		
		public const string ASSET_ID = "5e876cb6a4ee34ccd9938f3b36eb16ea";

		[SerializeField] UITweener[] topBarTweens;
		[SerializeField] UITweener[] bottomBarTweens;

		/// <summary>
		/// Static, so the flag is shared by every Letterbox instance; once any one is shown, Show
		/// on another does nothing until Hide runs.
		/// </summary>
		private static bool letterBoxActive = false;

		public void Init()
		{
			UIWidget widget = GetComponent<UIWidget>();
			Transform p = transform.parent;
			widget.bottomAnchor.target = p;
			widget.bottomAnchor.absolute = 0;
			widget.topAnchor.target = p;
			widget.topAnchor.absolute = 0;
			widget.leftAnchor.target = p;
			widget.leftAnchor.absolute = 0;
			widget.rightAnchor.target = p;
			widget.rightAnchor.absolute = 0;
		}

		public void Show()
		{
			if(letterBoxActive || topBarTweens.Length <= 0 || bottomBarTweens.Length <= 0)
			{
				// ignore play command if already shown or invalid tweener arrays
				return;
			}
			
			for(int i = 0; i < this.topBarTweens.Length; i++)
			{
				// A null entry returns at once. Tweens before it have already started, but the
				// flag and the HUD are left unchanged.
				if(this.topBarTweens[i] == null)
				{
					return;
				}
				
				this.topBarTweens[i].PlayForward();
			}
			
			for(int i = 0; i < this.bottomBarTweens.Length; i++)
			{
				if(this.bottomBarTweens[i] == null)
				{
					return;
				}
				
				this.bottomBarTweens[i].PlayForward();
			}
			
			letterBoxActive = true;

			WorldUI.Instance.HideHud(true, true, true);
		}

		public void Hide()
		{
			if(!letterBoxActive || topBarTweens.Length <= 0 || bottomBarTweens.Length <= 0)
			{
				// ignore hide command if already hidden or invalid tweener arrays
				return;
			}
			
			for(int i = 0; i < this.topBarTweens.Length; i++)
			{
				// As in Show, a null entry returns before the flag is cleared and before the HUD
				// is restored.
				if(this.topBarTweens[i] == null)
				{
					return;
				}
				
				this.topBarTweens[i].PlayReverse();
			}
			
			for(int i = 0; i < this.bottomBarTweens.Length; i++)
			{
				if(this.bottomBarTweens[i] == null)
				{
					return;
				}
				
				this.bottomBarTweens[i].PlayReverse();
			}
			
			letterBoxActive = false;

			WorldUI.Instance.ShowHud(true, false);
		}
	}
}

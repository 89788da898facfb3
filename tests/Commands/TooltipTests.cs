/*
 * Drives one tooltip through a press and a release. The scene, the overlay panel, the preloaded
 * tooltip asset and TooltipManager are set up first. A TooltipReceiver on a widget then forwards
 * its show event to TooltipManager.ShowTooltip. The test checks the tooltip's parent, its header
 * text and hidden body, then its scale and position after a frame, and finally that the release
 * destroys it.
 */
using Core;
using Talrora.GameStates;
using Talrora.Managers;
using Talrora.UI.Tooltips;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Commands
{
	public class TooltipTests : EngineTest
	{
		[Fact]
		public void PressShowsTheTooltipByItsTargetAndReleaseHidesIt()
		{
			PopupTests.BootScene();
			var overlay = TalroraGameStateController.Instance.OverlayContainer;
			overlay.gameObject.AddComponent<UIPanel>();
			// Loaded before Init and the press, because the test expects ActiveTooltip to exist
			// right after Press with no frame in between.
			Core.AssetManager.AssetManager.Instance.LoadAssetSync(HeaderBodyTooltip.ASSET_ID); // preloaded by the world state
			TooltipManager.Init();
			var target = new GameObject("Item");
			target.AddComponent<UIWidget>();
			var receiver = target.AddComponent<TooltipReceiver>();
			// the owner view's part: on press, the item's tooltip
			receiver.ShowTooltipEvent += go => TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.TOP,
				go.transform, new PropertyContainer(HeaderBodyTooltip.HEADER_LOC_ID, "cta-yes"));
			bool shown = false, hidden = false;

			UICamera.Press(target, Vector2.zero);
			var tooltip = TooltipManager.ActiveTooltip;
			Assert.NotNull(tooltip);
			// The listeners attach after the press but before Host.Frame, so they still catch the
			// shown event on the next frame and the hidden event after the release.
			tooltip.TooltipShownEvent += () => shown = true;
			tooltip.TooltipHiddenEvent += () => hidden = true;
			Assert.Same(overlay, tooltip.transform.parent);
			Assert.Equal("Yes", tooltip.transform.Find("Header").GetComponent<TMPro.TextMeshPro>().text);
			Assert.False(tooltip.transform.Find("Body").gameObject.activeSelf);
			Host.Frame();
			Assert.True(shown);
			Assert.Equal(Vector3.one, tooltip.transform.localScale);
			Assert.True(tooltip.transform.position.y > target.transform.position.y);

			UICamera.Release(0);
			Host.Frame();
			Assert.True(hidden);
			Assert.False(TooltipManager.IsTooltipShowing());
			// Unity's overloaded == reports a destroyed object as null, which Assert.Null would
			// not see.
			Assert.True(tooltip == null);
			Assert.Empty(Host.Exceptions);
		}
	}
}

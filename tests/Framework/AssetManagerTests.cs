/*
 * Loads a prefab and a text asset in one async batch through AssetManager's manifest, and a
 * missing key on its own. After 0.2 seconds it checks the loaded assets and the missing-definition
 * error.
 */
using System.Collections.Generic;
using Core.AssetManager;
using Talrora.UI.Errors;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Framework
{
	public class AssetManagerTests : EngineTest
	{
		[Fact]
		public void AssetsLoadFromResourcesThroughTheManifestAndMissingKeysFail()
		{
			AssetLoadProxy loaded = null;
			AssetLoadError error = null;
			AssetManager.Instance.LoadAssetsAsync(new List<string> { "ErrorHandlingUI", "config0" }, p => loaded = p, e => error = e);
			AssetManager.Instance.LoadAssetAsync("no-such-asset", p => Assert.Fail("loaded a missing asset"), e => error = e);
			// The callbacks run later on the frame loop, not inside the load calls.
			Assert.Null(loaded);

			Host.Advance(0.2f);

			Assert.True(loaded.IsLoaded);
			Assert.Contains("config0", loaded.AssetKeys);
			Assert.Contains("\"world\"", AssetManager.Instance.Get<TextAsset>("config0").text);
			var errorUI = AssetManager.Instance.Instantiate<GameObject>("ErrorHandlingUI");
			Assert.NotNull(errorUI.GetComponent<ErrorHandlingUI>());
			Assert.Equal((int)AssetLoadError.ERROR_CODE.ASSET_DEF_MISSING, error.Code);
			Assert.Equal("no-such-asset", error.AssetKey);
		}
	}
}

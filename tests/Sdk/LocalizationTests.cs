/*
 * Checks that LocalizationUtils.Get fills placeholders from a dictionary or positional arguments,
 * follows the current language, and returns an unknown term's key itself.
 */
using System.Collections.Generic;
using I2.Loc;
using Talrora.Utils;
using Xunit;

namespace Talrora.Tests.Sdk
{
	public class LocalizationTests : EngineTest
	{
		/// <summary>
		/// CurrentLanguage is static, so it is set back to English to keep the Spanish switch out
		/// of later tests.
		/// </summary>
		public override void Dispose()
		{
			LocalizationManager.CurrentLanguage = "English";
			base.Dispose();
		}

		[Fact]
		public void AStringFollowsTheLanguageAndGetsItsReplacements()
		{
			var amount = new Dictionary<string, string> { { "{SOFT_CURRENCY_AMOUNT}", "40" }, { "{SOFT_CURRENCY}", "🪙" } };
			Assert.Equal("You need 40 more 🪙.", LocalizationUtils.Get("soft-currency-required-for-purchase", amount));

			LocalizationManager.CurrentLanguage = "Spanish";
			Assert.Equal("Necesitas 40 🪙 más.", LocalizationUtils.Get("soft-currency-required-for-purchase", amount));
			Assert.Equal("3/5", LocalizationUtils.Get("n-of-m", "3", "5"));

			Assert.Equal("no-such-term", LocalizationUtils.Get("no-such-term"));
			Assert.False(LocalizationUtils.Has("no-such-term"));
		}
	}
}

/*
 * Loading menu that stays hidden after base initialization and activates its GameObject each time
 * it is shown.
 */
using Talrora;

using System;

namespace Talrora.UI
{
    public class LoadingMenu : BaseMenu
    {
        public const string ASSET_ID = "GlobalLoadingUI";

        public override void Init(Action onClosedCallback)
        {
			base.Init(onClosedCallback);

			gameObject.SetActive(false);
        }

        public override void Show()
        {
            base.Show();

			gameObject.SetActive(true);
        }
    }
}

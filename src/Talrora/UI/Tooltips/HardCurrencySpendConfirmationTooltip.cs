/*
 * Confirmation tooltip that requires a callback, runs it when the confirm button is clicked, and
 * then hides. While open it listens to every NGUI press. A press on anything other than the
 * tooltip or its confirm button hides it without confirming.
 */
namespace Talrora.UI.Tooltips
{
    using Core;
    using System;
    using UnityEngine;

    public class HardCurrencySpendConfirmationTooltip : BaseTooltip
    {
        public const string ASSET_ID = "HCSpendConfirmationTooltip";
        public const string CONFIRMED_CALLBACK_KEY = "confirmedCallback";
        [SerializeField]
        private UIButton confirmButton;
        private Action confirmButtonClickedCallback;

        public override bool Init(PropertyContainer data)
        {
            if (!base.Init(data))
            {
                return false;
            }
            // Subscribed only after base setup succeeds; Dispose, which runs at the end of Hide,
            // removes it again.
            UICamera.onPress += new UICamera.BoolDelegate(this.OnPress);
            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
            UICamera.onPress -= new UICamera.BoolDelegate(this.OnPress);
        }

        public void OnConfirmButtonClicked()
        {
            this.confirmButtonClickedCallback();
            this.Hide();
        }

        protected override bool ValidateAndCacheData()
        {
            return (base.ValidateAndCacheData() && (this.data.TryGet<Action>("confirmedCallback", out this.confirmButtonClickedCallback) && (this.confirmButtonClickedCallback != null)));
        }

        private void OnPress(GameObject go, bool state)
        {
            if ((go != base.gameObject) && (go != this.confirmButton.gameObject))
            {
                // Removed here and again in Dispose; removing a handler that is no longer
                // subscribed does nothing.
                UICamera.onPress -= new UICamera.BoolDelegate(this.OnPress);
                this.Hide();
            }
        }
    }
}

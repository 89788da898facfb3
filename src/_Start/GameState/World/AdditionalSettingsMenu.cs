/*
 * Settings menu with a premium-currency spend confirmation toggle and a club competition opt-out
 * toggle. Init disables every button in the scroll view except the one on the confirmation
 * toggle's object. It then loads that toggle from the player model, and only after that arms the
 * click handler that writes the toggle back to the player model.
 */
using System;
using UnityEngine;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Managers;
using Talrora.DataModel;

namespace Talrora.GameStates.World
{
    public class AdditionalSettingsMenu : BaseMenu, IDisposable
    {
        public static readonly string ASSET_ID = "SettingsUI_Additional";

        #region UI Variables
        [Header("UI Variables")]
        [Tooltip("The ScrollView containing all the setting buttons.")]
        [SerializeField]
        private UIScrollView buttonScrollView;

        [Tooltip("The UI Toggle for confirming premium currency spending.")]
        [SerializeField]
        private UIToggle confirmPremiumCurrencySpendUIToggle;

        [Tooltip("The UI Toggle for opting out of club competitions.")]
        [SerializeField]
        private UIToggle optOutOfClubCompetitions;
        #endregion //UI Variables

        #region backing variables
        /// <summary>
        /// Stays false until Init has set the toggle, so any handler call made before then changes
        /// nothing.
        /// </summary>
        private bool handleSetConfirmPremiumCurrency;
        #endregion

        public override void Init(Action onClosedCallback)
        {
            base.Init(onClosedCallback);

            // Only VelvoVikUIButton components under the scroll view are affected; the button on
            // the confirmation toggle's own object stays enabled.
            VelvoVikUIButton[] allButtons = buttonScrollView.gameObject.GetComponentsInChildren<VelvoVikUIButton>();
            foreach (VelvoVikUIButton button in allButtons)
            {
                if (button.gameObject != confirmPremiumCurrencySpendUIToggle.gameObject)
                {
                    button.enabled = false;
                }
            }

            // Assigned while the flag is still false, so this load is not written back.
            confirmPremiumCurrencySpendUIToggle.value = PlayerModel.Instance.ConfirmGemSpend;
            handleSetConfirmPremiumCurrency = true;
        }

        public void OnConfirmPremiumCurrencySpendButtonClick()
        {
            if (handleSetConfirmPremiumCurrency)
            {
                PlayerModel.Instance.ConfirmGemSpend = confirmPremiumCurrencySpendUIToggle.value;
            }
        }

        public void OnOptOutOfClubCompetitionsButtonClick()
        {
        }
    }
}

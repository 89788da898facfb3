/*
 * Popup that asks the player to spend in order to continue, and fills its body in one of four
 * ways. Init reads texts and the cost from the popup properties, then picks a body by priority:
 * non-empty body text first, then a progress bar when both progress keys are present, then a grid
 * of resource entries, and otherwise nothing. The spend, close and back buttons end in Hide, after
 * storing the CTA or cancel callback in callbackToCallOnHidden. Dispose destroys the cloned
 * resource entries before the base cleanup.
 */
using System.Collections.Generic;
using Core;
using Talrora.UI.Popup;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.UI.Popup
{
    public class SpendToContinuePopup : BasePopup
    {
        #region UI References
        [SerializeField]
        private TextMeshPro headerLabel;

        [SerializeField]
        private TextMeshPro subHeaderLabel;

        [SerializeField]
        private TextMeshPro bodyLabel;

        [SerializeField]
        private TextMeshPro spendButtonLabel;

        [SerializeField]
        private TextMeshPro progressLabel;

        [SerializeField]
        private UIProgressBar progressBar;

        [SerializeField]
        private ResourceItemEntry resourceItemEntryTemplate;

        [SerializeField]
        private UIGrid itemGrid;

		/// <summary>
		/// Lists longer than this switch every entry to the small cell width and the small size
		/// state.
		/// </summary>
		[SerializeField]
		private int maxEntriesForNormalSize = 4;

		[SerializeField]
		private int normalSizeCellWidth = 290;

		[SerializeField]
		private int smallSizeCellWidth = 250;

        private List<ResourceItemEntry> resourceItemEntries = new List<ResourceItemEntry>();
        #endregion

        public override void Init(PopupDef popupDef, System.Action<BasePopup> ctaCallback, System.Action<BasePopup> cancelCallback, PropertyContainer properties)
        {
            base.Init(popupDef, ctaCallback, cancelCallback, properties);

            if (resourceItemEntryTemplate != null)
            {
                resourceItemEntryTemplate.gameObject.SetActive(false);
            }

            // The progress UI starts cleared and hidden; only the progress branch below turns it
            // back on.
            progressLabel.text = string.Empty;
            progressBar.gameObject.SetActive(false);

            // Missing or non-string properties give empty text, which matters for the body test
            // below.
            headerLabel.text = GetPropertyString("headerText");
            subHeaderLabel.text = GetPropertyString("subHeaderText");
            bodyLabel.text = GetPropertyString("bodyText");

            // The cost text is localized from spendCTATextId, with {VALUE} replaced by the cost
            // and {ICON} by the icon name. Without a cost, a fixed localization key is used
            // instead.
            if (properties.ContainsKey("hardCurrencyCost"))
            {
                spendButtonLabel.text = LocalizationUtils.Get(GetPropertyString("spendCTATextId"), new Dictionary<string, string>
                {
                    {"{VALUE}", properties.Get<int>("hardCurrencyCost").ToString()},
                    {"{ICON}", "hard-currency-icon"}
                });
            }
            else
            {
                spendButtonLabel.text = LocalizationUtils.Get("cta-start-now");
            }

            // Body text wins over any progress or item data that may also be present.
            if (!string.IsNullOrEmpty(bodyLabel.text))
            {
                // body is populated, turn off item grid
                itemGrid.gameObject.SetActive(false);
                bodyLabel.gameObject.SetActive(true);
            }
            else if (properties.ContainsKey("progressBarTargetValue") && properties.ContainsKey("progressBarCurValue"))
			{
				int progressBarTargetValue = properties.Get<int>("progressBarTargetValue");
				int progressBarCurValue = properties.Get<int>("progressBarCurValue");
				// The shown current value is capped at the target, so a current of 7 with a target
				// of 5 displays "5/5".
				progressLabel.text = string.Format("{0}/{1}", progressBarCurValue > progressBarTargetValue ? progressBarTargetValue : progressBarCurValue, progressBarTargetValue);
                float progress = 0f;
				// progress stays 0 for a current value of 0 or below. Otherwise it is current over
				// target, so 3 of 5 gives 0.6; it is not capped here.
				if (progressBarCurValue > 0)
				{
					progress = (float)progressBarCurValue / (float)progressBarTargetValue;
				}
				progressBar.value = progress;
                progressBar.gameObject.SetActive(true);
			}
            else if(properties.ContainsKey("resourceItemList"))
            {
                itemGrid.gameObject.SetActive(true);
                bodyLabel.gameObject.SetActive(false);

                List<ResourceItem> resourceItemList = properties.Get<List<ResourceItem>>("resourceItemList");
                if (resourceItemList != null)
                {
					string sizeState;
					// The size comes from the full list count, not from the entries actually
					// added: with the limit of 4, six items get small cells even if only two of
					// them are missing.
					if (resourceItemList.Count > maxEntriesForNormalSize) {
						itemGrid.cellWidth = smallSizeCellWidth;
						sizeState = ResourceItemEntry.SMALL;
					} else {
						itemGrid.cellWidth = normalSizeCellWidth;
						sizeState = ResourceItemEntry.NORMAL;
					}
                    for (int i = 0; i < resourceItemList.Count; i++)
                    {
						ResourceItem resourceItem = resourceItemList[i];
						// Only items still short in the inventory get an entry; items already held
						// in full are left out.
						if (resourceItem.AmountInInventory < resourceItem.Amount) {
	                        ResourceItemEntry resourceItemEntry = AddResourceItemEntry(resourceItem);
							if (resourceItemEntry != null && resourceItemEntry.SizeStateController != null) {
								resourceItemEntry.SizeStateController.ChangeState(sizeState);
							}
						}
                    }
                }
            }
            else
            {
                // no discernable body info
                itemGrid.gameObject.SetActive(false);
                bodyLabel.gameObject.SetActive(false);
            }
        }

        public override void Dispose()
        {
            ClearResourceItemEntries();
            base.Dispose();
        }

        /// <summary>
        /// This back button handler uses the popup's cancel callback 
        /// optionally override if needed
        /// </summary>
        public override void HandleBackButton()
        {
            // Ignored while the popup is not showing; otherwise it behaves like the close button.
            if (Showing)
            {
                OnCloseButtonClick();
            }
        }

        private string GetPropertyString(string propertyId)
        {
            // Returns empty when the key is missing or TryGet fails to give a string.
            string str;
            if (properties.TryGet<string>(propertyId, out str))
            {
                return str;
            }

            return string.Empty;
        }

        private ResourceItemEntry AddResourceItemEntry(ResourceItem resourceItem)
        {
            GameObject itemObject = GameObjectUtils.Instantiate(resourceItemEntryTemplate.gameObject);
            itemObject.SetActive(true);

            ResourceItemEntry resourceItemEntry = itemObject.GetComponent<ResourceItemEntry>();
            resourceItemEntry.Init(resourceItem);

            resourceItemEntries.Add(resourceItemEntry);

            itemObject.transform.SetParent(itemGrid.transform, false);
            itemObject.transform.localScale = Vector3.one;
            // The grid is repositioned after every added entry.
            itemGrid.Reposition();

            return resourceItemEntry;
        }

        public void ClearResourceItemEntries()
        {
            for (int i = 0; i < resourceItemEntries.Count; i++)
            {
                ResourceItemEntry resourceItemEntry = resourceItemEntries[i];
                resourceItemEntry.Dispose();
                Destroy(resourceItemEntry.gameObject);
                resourceItemEntry = null;
            }
            resourceItemEntries.Clear();
        }

        #region callbacks

        public virtual void OnSpendButtonClick()
        {
            // The CTA callback is stored for the hidden step, then the popup hides.
            callbackToCallOnHidden = ctaCallback;
            Hide();
        }

        public virtual void OnCloseButtonClick()
        {
            // Cancel path, used by the close button and by the back button handler.
            callbackToCallOnHidden = cancelCallback;
            Hide();
        }
        #endregion callbacks
        #region Getters / Setters

        protected override bool ShowForegroundUI
        {
            get { return true; }
        }

        protected override bool ShowVeil
        {
            get { return true; }
        }

        #endregion Getters / Setters
    }
}

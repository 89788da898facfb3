/*
 * Displays one bonus row of the bonus menu, with an optional tooltip. Init looks up the bonus type
 * for the given def. If the type is found, Init activates the object, builds a signed value string
 * for the label and an unsigned one for the tooltip, and fills the label from the type's localized
 * display name. When a tooltip receiver is assigned, its show event is routed to OnShowTooltip,
 * which passes the type's description id and replacements to the tooltip manager. Dispose releases
 * the receiver.
 */
using Core;
using Talrora.Managers;
using Talrora.DataModel;
using Talrora.UI.Tooltips;
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using Talrora.Utils;

namespace Talrora.GameStates.World
{
	public class BuildingBonusEntry : MonoBehaviour
	{
	    [SerializeField]
		private TextMeshPro bonusLabel;

        [SerializeField]
        private TooltipReceiver tooltipReceiver;

		private BuildingBonusDef buildingBonusDef;
        private BuildingBonusTypeDef buildingBonusTypeDef;
        private string bonusValueString = string.Empty;
        private string bonusValueTooltipString = string.Empty;

        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<BuildingBonusEntry>();

		public void Init(BuildingBonusDef buildingBonusDef)
		{
			this.buildingBonusDef = buildingBonusDef;

		    buildingBonusTypeDef = BuildingBonusManager.GetBuildingBonusTypeDef(buildingBonusDef.BonusTypeId);
		    // On a missing type def the object is not activated, and neither the label nor the
		    // tooltip is set.
		    if (buildingBonusTypeDef == null)
		    {
                logger.Error("Could not find BuildingBonusTypeDef with id '{0}'!", buildingBonusDef.BonusTypeId);
		        return;
		    }

            gameObject.SetActive(true);

            // The plus sign is added by hand for non-negative values: 5 becomes "+5", 0 becomes
            // "+0", and -3 stays "-3".
            bonusValueString = buildingBonusDef.BonusValue >= 0 ? string.Format("+{0}", buildingBonusDef.BonusValue) : string.Format("{0}", buildingBonusDef.BonusValue);
            // The tooltip drops the sign, so 5 gives "5" and -3 gives "3".
            bonusValueTooltipString = Mathf.Abs(buildingBonusDef.BonusValue).ToString();
            // {VALUE} and {ICON} in the display name text are replaced with the signed value and
            // the type's icon asset id.
            bonusLabel.text = LocalizationUtils.Get(buildingBonusTypeDef.DisplayNameId, new Dictionary<string, string>
            {
                {"{VALUE}", bonusValueString},
                {"{ICON}", buildingBonusTypeDef.IconAssetId}
            });

            if (tooltipReceiver != null)
		    {
		        tooltipReceiver.Init();
		        tooltipReceiver.ShowTooltipEvent = OnShowTooltip;
		    }
		}

        public void Dispose()
        {
            if (tooltipReceiver != null)
            {
                tooltipReceiver.Dispose();
                // Nulled so a second Dispose call skips the receiver.
                tooltipReceiver = null;
            }
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            var tooltipData = new PropertyContainer();
            // The tooltip text comes from the type's description id, with the unsigned value
            // substituted for {VALUE}.
            tooltipData.Add("loc_id", buildingBonusTypeDef.DescriptionStringId);
            tooltipData.Add("loc_replacements", new Dictionary<string, string>
            {
                {"{VALUE}", bonusValueTooltipString},
                {"{ICON}", buildingBonusTypeDef.IconAssetId}
            });
            // The tooltip is anchored on this entry's own transform, not on the tooltipTarget
            // argument.
            TooltipManager.ShowTooltip(TooltipManager.TooltipType.BODY, TooltipManager.TooltipShowSide.TOP, transform, tooltipData);
        }

	    public BuildingBonusDef BuildingBonusDef
	    {
	        get
	        {
	            return buildingBonusDef;
	        }
	    }
	}
}

/*
 * Shows or hides individual world HUD regions according to optional boolean entries in the command
 * data, then completes at once. Each key is read only when it is present as a bool, so an absent
 * key leaves that region as it is. For example, data of {"shopRegion": false} hides only the shop
 * region. The quest entry goes to the quest log's show and hide calls instead of the shared region
 * helper.
 */
using UnityEngine;

using gs;
using gs.data;

using Talrora.Command;
using Core;
using Talrora.GameStates.World;
using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// A command that toggles the different regions of the hud.
    /// </summary>
    public class SetHudRegionActiveCommand : BaseCommand
    {
        #region Consts
        
        /// <summary>
        /// Keys looked up in the command data; each one maps to one region of WorldUI.Instance.
        /// </summary>
        private const string LEVEL_REGION_KEY = "levelRegion";
        private const string CURRENCY_REGION_KEY = "currencyRegion";
        private const string SETTINGS_REGION_KEY = "settingRegion";
        private const string SHOP_REGION_KEY = "shopRegion";
        private const string QUEST_REGION = "questRegion";
        private const string SOCIAL_REGION = "socialRegion";
        
        #endregion
        
        // Constructors
        //---------------------------------------
        #region Constructors
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public SetHudRegionActiveCommand()
        { }

        #endregion
        
        // Overrides
        //---------------------------------------
        #region Overrides
        
        /// <summary>
        /// Called after command is created and fields are initialized.
        /// </summary>
        public override void Start()
        {
            // Fetched once and reused for every region below; the code expects the world UI to
            // exist when the command starts.
            WorldUI worldUI = WorldUI.Instance;

            if (gs.data.Data.Has<bool>(data, LEVEL_REGION_KEY))
            {
                SetRegionActive(worldUI.LevelProgressRegion, gs.data.Data.Get<bool>(data,LEVEL_REGION_KEY));
            }
            if (gs.data.Data.Has<bool>(data, CURRENCY_REGION_KEY))
            {
                SetRegionActive(worldUI.CurrencyStorageRegion, gs.data.Data.Get<bool>(data,CURRENCY_REGION_KEY));
            }
            if (gs.data.Data.Has<bool>(data, SETTINGS_REGION_KEY))
            {
                SetRegionActive(worldUI.SettingsRegion, gs.data.Data.Get<bool>(data,SETTINGS_REGION_KEY));
            }
            if (gs.data.Data.Has<bool>(data, SHOP_REGION_KEY))
            {
                SetRegionActive(worldUI.ShopRegion, gs.data.Data.Get<bool>(data,SHOP_REGION_KEY));
            }
            // The quest region is toggled through the world UI's quest log methods rather than
            // through SetRegionActive.
            if (gs.data.Data.Has<bool>(data, QUEST_REGION))
            {
                if (gs.data.Data.Get<bool>(data,QUEST_REGION))
                {
                    worldUI.ShowQuestLog();
                }
                else
                {
                    worldUI.HideQuestLog();
                }
            }
            if (gs.data.Data.Has<bool>(data, SOCIAL_REGION))
            {
                SetRegionActive(worldUI.SocialRegion, gs.data.Data.Get<bool>(data,SOCIAL_REGION));
            }
            // Completion is synchronous, so the command does not wait for any region transition to
            // finish.
            Complete();
        }

        #endregion
            
        #region Private
        
        /// <summary>
        /// Sets the given hud region active.
        /// </summary>
        /// <param name="region">The hud region.</param>
        /// <param name="active">True to show the region, false to hide it.</param>
        private void SetRegionActive(HudRegion region, bool active)
        {
            // Maps the flag to Show or Hide, each called with false as its argument.
            if (active)
            {
                region.Show(false);
            }
            else
            {
                region.Hide(false);
            }
        }
         
        #endregion
    }
}

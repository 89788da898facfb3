/*
 * Declares the town hall building menu, which adds only an asset id to BaseBuildingMenu.
 */
using UnityEngine;

using Talrora.Utils;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI.Popup;
using Talrora.Utils;

namespace Talrora.GameStates.World
{
    public class TownHallBuildingMenu : BaseBuildingMenu
	{
        public const string ASSET_ID = "townhallbuildingmenu";
    }
}

/*
 * A menu class whose only declared member is its prefab asset id.
 */
using Talrora.Analytics;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI;
using UnityEngine;

namespace Talrora.GameStates.World {
  public class LanguageSelectorMenu : BaseMenu, System.IDisposable {
    public static readonly string ASSET_ID = "SettingsUI_Language";
  }
}

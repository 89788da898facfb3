/*
 * A menu for entering or changing the city name. CreateInstance loads the prefab synchronously,
 * instantiates it under a parent and marks it to clean itself up. One static load proxy tracks the
 * asset, so each new instance unloads the previous load first. Show copies the current name into
 * the field and chooses the create or edit state. OK validates the name, stores ResultCityName and
 * closes, while cancel closes with the old name kept. When hiding finishes, a self-cleaning
 * instance disposes, destroys its object and unloads the asset.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using Crosstales.BWF;
using Crosstales.BWF.Manager;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.GameStates.World.UI.Settings {
  /// <summary>
  /// Displays the menu for changing the city name
  /// </summary>
  public class ChangeCityNameUI : BaseMenu, IDisposable {
    public const string ASSET_ID = "ChangeCityNameUI";

    private const string CREATE_STATE = "CreateName";
    private const string EDIT_STATE = "EditName";

    [SerializeField]
    private UIStateController stateController;

    [SerializeField]
    private TMPro.TMP_InputFieldNGUI nameInput;

    /// <summary>
    /// Localization keys shown in the error popup, one for each failed check.
    /// </summary>
    [SerializeField]
    private string errorTooShortLocKey = "error-city-name-too-short";
    [SerializeField]
    private string errorTooLongLocKey = "error-city-name-too-long";
    [SerializeField]
    private string errorProfaneLocKey = "error-city-name-profane";

    /// <summary>
    /// Languages checked by BadWordManager for a profane name.
    /// </summary>
    [SerializeField]
    private string[] checkedProfanityLanguages = new string[] { "global", "english" };
    
    /// <summary>
    /// Set by Show. Update and VerifyCityName read its length limits, so Show must run before the
    /// component updates.
    /// </summary>
    private CityNameParams cityNameParams;
    /// <summary>
    /// Static and shared by all instances, so only the most recent load is tracked.
    /// </summary>
    private static AssetLoadProxy assetLoadProxy;

    #region Public Properties

    /// <summary>
    /// When true, OnHideComplete destroys the object and unloads the asset.
    /// </summary>
    public bool CleanupSelf { get; set; }

    /// <summary>
    /// Starts as the name passed to Show and changes only when a name passes validation, so
    /// cancelling returns the original.
    /// </summary>
    public string ResultCityName { get; private set; }

    #endregion

    #region Public Methods

    public static ChangeCityNameUI CreateInstance(Transform parent) {
      if (assetLoadProxy != null) {
        AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
        assetLoadProxy = null;
      }

      assetLoadProxy = AssetManager.Instance.LoadAssetSync(ASSET_ID).AssetLoadProxy;

      ChangeCityNameUI result = AssetManager.Instance.Instantiate<GameObject>(ASSET_ID).GetComponent<ChangeCityNameUI>();
      result.transform.SetParent(parent, false);
      result.CleanupSelf = true;
      return result;
    }

    public void Show(CityNameParams cityNameParams, bool forced, Action onClosedCallback) {
      this.ResultCityName = cityNameParams.CityName;
      this.cityNameParams = cityNameParams;
      this.Init(onClosedCallback);
      // forced chooses the create state; otherwise the edit state is used.
      this.stateController.ChangeState(forced ? CREATE_STATE : EDIT_STATE);
      this.nameInput.text = cityNameParams.CityName;
      this.nameInput.ResetTextField();
      base.Show();
    }

    public void OnOkClicked() {
      string inputValue = this.nameInput.text;
      if (VerifyCityName(inputValue)) {
        this.ResultCityName = this.nameInput.text;
        this.OnCloseButtonPressed();
      }
    }

    public void OnCancelClicked() {
      this.OnCloseButtonPressed();
    }

    #endregion

    #region UIView Lifecycle Methods

    protected override void OnHideComplete() {
      base.OnHideComplete();
      if (this.CleanupSelf) {
        this.Dispose();
        Destroy(this.gameObject);
        if (assetLoadProxy != null) {
          AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
          assetLoadProxy = null;
        }
      }
    }

    #endregion

    #region MonoBehavior Lifecycle Callbacks

    private void Update() {
      // Trims the input to the maximum length on every frame.
      this.nameInput.ClampToCharLimit(this.cityNameParams.MaxCityNameLength);
    }

    #endregion

    #region Utility

    private bool VerifyCityName(string cityName) {
      string errorMsg = null;
      // Checks run in order and only the first failure is reported: too short, too long, then a
      // bad word. With a minimum of 3, "ab" reports the too-short key.
      if (cityName.Length < this.cityNameParams.MinCityNameLength) {
        errorMsg = this.errorTooShortLocKey;
      } else if (cityName.Length > this.cityNameParams.MaxCityNameLength) {
        errorMsg = this.errorTooLongLocKey;
      } else if (BadWordManager.Contains(cityName, this.checkedProfanityLanguages)) {
        errorMsg = this.errorProfaneLocKey;
      }

      // On failure, shows a one-button popup and keeps the menu open for another try.
      if (errorMsg != null) {
        PopupManager.Queue.Push(
            "generic",
            null,
            null,
            new PropertyContainer(new object[] {
              "numButtons", 1,
              "titleText", LocalizationUtils.Get("oh-no"),
              "bodyText",  LocalizationUtils.Get(errorMsg),
              "button1Text",  LocalizationUtils.Get("ok"),
            }),
            string.Empty);
        return false;
      }

      return true;
    }
    #endregion
  }


  /// <summary>
  /// The current name and the length bounds Show needs.
  /// </summary>
  public class CityNameParams {
    public string CityName { get; set; }
    public int MinCityNameLength { get; set; }
    public int MaxCityNameLength { get; set; }
  }
}

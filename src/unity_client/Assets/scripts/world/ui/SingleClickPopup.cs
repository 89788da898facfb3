/*
 * Holds a popup's title and body text. Its Start and Update do nothing.
 */
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.GameStates.World {
  public class SingleClickPopup : MonoBehaviour {
    public string TitleText;
    public string BodyText;

    void Start() {

    }

    void Update() {

    }
  }
}

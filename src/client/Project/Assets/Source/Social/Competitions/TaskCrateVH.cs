/*
 * Draws one crate slot of a turn-in task from a bucket's state and plays its fill animation. A
 * null bucket or a size of -1 hides the crate. Otherwise the crate switches between empty and
 * filled states, with the button and item icon active only while it is empty.
 */
using Core;
using Talrora.Managers;
using Talrora.Social.Competitions;
using Talrora.UI.State;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Talrora.Social
{
  public class TaskCrateVH : MonoBehaviour
  {
    private const string EMPTY = "Empty";
    private const string FILLED = "Filled";

    public const string FILL_CRATE_ANIM = "UI_GuildComp_CrateFill";

    [SerializeField]
    private UIStateController crateSC;
    [SerializeField]
    private Animation crateAnimation;
    [SerializeField]
    private AnimatorProxy animProxy;
    [SerializeField]
    private Talrora.UI.UIAsyncTexture itemIcon;
    [SerializeField]
    private TextMeshPro quantityLabel;
    [SerializeField]
    private UIButton button;

    /// <summary>
    /// Set on each UpdateView, so the crate sent with the pressed event carries its slot index.
    /// </summary>
    public int Index { get; private set; }

    public void PlayFillAnimation(Action onComplete)
    {
      // Earlier handlers are cleared first so repeated calls do not stack callbacks. onComplete
      // runs only when the fill animation itself completes.
      animProxy.ClearAllEvents();
      animProxy.AnimationComplete += (animation) =>
      {
        if (animation == FILL_CRATE_ANIM && onComplete != null)
        {
          onComplete();
        }
      };

      crateAnimation.Play(FILL_CRATE_ANIM);
    }

    public void UpdateView(int index, TaskBucket bucket, string itemId)
    {
      Index = index;

      var hasSize = bucket != null && bucket.Size != -1;

      if (gameObject.activeSelf != hasSize)
      {
        gameObject.SetActive(hasSize);
      }

      if (hasSize)
      {
        // A bucket counts as filled when FilledBy holds any non-empty string.
        bool filled = !string.IsNullOrEmpty(bucket.FilledBy);

        crateSC.ChangeState(filled ? FILLED : EMPTY);
        button.enabled = !filled;

        if (filled)
        {
          itemIcon.TextureAssetId = null;
        }
        else
        {
          itemIcon.MaxTweenAlpha = 0;
          itemIcon.SetTextureAssetId(ItemManager.GetIconAssetKey(itemId));
        }

        // The required quantity is shown for filled and empty crates alike.
        quantityLabel.text = LocalizationUtils.Get("quantity-required",
          new Dictionary<string, string>() {
            { "{QUANTITY}", bucket.Size.ToString() }
        });
      }
    }

    private void OnPressed()
    {
      GlobalEventDispatcher.DispatchEvent("CLAN_COMP_BUCKET_PRESSED", this);
    }
  }
}

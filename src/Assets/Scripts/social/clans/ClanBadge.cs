/*
 * Draws a clan badge as up to three stacked async textures, each showing one icon asset id.
 * Assigning a ClanProxy subscribes UpdateView to its OnUpdate event, so the badge redraws when the
 * clan changes. A missing proxy or clan shows a single placeholder layer. A clan's comma-separated
 * displayImage supplies one id per layer, and SeralizeCurrentBadge joins the layer ids back into
 * that form. The layers are gathered or created under this object the first time a badge is
 * applied.
 */
using System.Text;
using gs;
using gs.clan;
using Talrora.Managers;
using Talrora.UI;
using UnityEngine;

namespace Talrora.Social.Clans {
  public class ClanBadgeRenderer : MonoBehaviour {
    #region Constants

    /// <summary>
    /// UpdateBadge fills exactly this many layers and clears any that have no id.
    /// </summary>
    private const int CLAN_BADGE_LAYERS = 3;
    private const string NO_CLAN_BADGE = "icon_NoGuildBadge";

    #endregion

    /// <summary>
    /// A new array is built on every read. SetRandomBadge uses one entry as a single-layer badge.
    /// </summary>
    public static string[] IconIds {
      get {
        return new string[9] {
          "icon_GuildBadge01",
          "icon_GuildBadge02",
          "icon_GuildBadge03",
          "icon_GuildBadge04",
          "icon_GuildBadge05",
          "icon_GuildBadge06",
          "icon_GuildBadge07",
          "icon_GuildBadge08",
          "icon_GuildBadge09",
        };
      }
    }

    #region Instance Variables

    /// <summary>
    /// Layer textures, with index 0 first. CreateAsyncTextures replaces them when unset or not
    /// exactly CLAN_BADGE_LAYERS long.
    /// </summary>
    [SerializeField]
    private UIAsyncTexture[] badgeTextures;

    private ClanProxy clanProxy;

    #endregion

    #region Unity Callbacks

    /// <summary>
    /// Unsubscribes so the proxy's OnUpdate no longer calls into this destroyed component, then
    /// clears each layer's id.
    /// </summary>
    private void OnDestroy() {
      if (this.clanProxy != null) {
        this.clanProxy.OnUpdate -= this.UpdateView;
        this.clanProxy = null;
      }

      foreach (UIAsyncTexture texture in this.badgeTextures) {
        texture.TextureAssetId = null;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Moves the OnUpdate subscription from the old proxy to the new one, so only one proxy drives
    /// the renderer. It redraws at once only while the component is enabled.
    /// </summary>
    public ClanProxy ClanProxy {
      set {
        if (this.clanProxy != null) {
          this.clanProxy.OnUpdate -= this.UpdateView;
        }

        this.clanProxy = value;

        if (this.clanProxy != null) {
          this.clanProxy.OnUpdate += this.UpdateView;
        }

        if (this.enabled) {
          this.UpdateView();
        }
      }
    }

    /// <summary>
    /// Updates the badge to match the current clan.
    /// </summary>
    private void UpdateView() {
      // The placeholder fills layer 0, and UpdateBadge clears layers 1 and 2.
      if (this.clanProxy == null || this.clanProxy.Clan == null) {
        this.UpdateBadge(new string[1] { NO_CLAN_BADGE });
      } else {
        this.SetClanBadge(this.clanProxy.Clan);
      }
    }

    private void UpdateBadge(string[] badgeIconIds) {
      if (this.badgeTextures == null || this.badgeTextures.Length != CLAN_BADGE_LAYERS) {
        this.CreateAsyncTextures();
      }

      // For example, ids {"a","b"} set layer 0 to "a", layer 1 to "b" and layer 2 to null. A null
      // array clears all three layers, and ids beyond the third are ignored.
      for (int i = 0; i < CLAN_BADGE_LAYERS; ++i) {
        if (badgeIconIds != null && i < badgeIconIds.Length) {
          this.badgeTextures[i].SetTextureAssetId(badgeIconIds[i]);
        } else {
          this.badgeTextures[i].SetTextureAssetId(null);
        }
      }
    }

    /// <summary>
    /// Sets a random badge design for the clan
    /// </summary>
    public void SetRandomBadge() {
      // The int overload of Range excludes its upper bound, so the index runs from 0 to
      // IconIds.Length - 1.
      this.UpdateBadge(new string[1] { IconIds[UnityEngine.Random.Range(0, IconIds.Length)] });
    }

    /// <summary>
    /// Sets the badge according to the badge plist in a Clan.
    /// </summary>
    /// <param name="clan">The Clan to create the Badge from.</param>
    public void SetClanBadge(Clan clan) {
      // For example, "x,y,z" fills three layers, while a null or empty displayImage clears every
      // layer.
      if (!string.IsNullOrEmpty(clan.displayImage)) {
        this.UpdateBadge(clan.displayImage.Split(','));
      } else {
        this.UpdateBadge(null);
      }
    }

    /// <summary>
    /// Returns a plist of the currently displayed badge.
    /// </summary>
    /// <returns>The plist for the currenlty displayed badge.</returns>
    public string SeralizeCurrentBadge() {
      if (badgeTextures == null) {
        return string.Empty;
      }

      // Writes a comma after every layer except the last, in the comma-separated form SetClanBadge
      // splits. A null id appends nothing, so an empty third layer gives "a,b,".
      StringBuilder idsBuilder = new StringBuilder();
      for (int i = 0; i < CLAN_BADGE_LAYERS; ++i) {
        idsBuilder.Append(this.badgeTextures[i].TextureAssetId);
        if ((i + 1) != CLAN_BADGE_LAYERS) {
          idsBuilder.Append(",");
        }
      }

      return idsBuilder.ToString();
    }

    private int GetParentDepth() {
      UIWidget widget = this.GetComponent<UIWidget>();
      if (widget != null) {
        return widget.depth;
      }

      widget = this.transform.parent.GetComponent<UIWidget>();
      if (widget != null) {
        return widget.depth;
      }

      return 0;
    }

    private void CreateAsyncTextures() {
      this.badgeTextures = new UIAsyncTexture[CLAN_BADGE_LAYERS];
      int foundTextures = 0;
      // Layers take consecutive depths above the base. A base widget depth of 5 gives the layers
      // depths 6, 7 and 8, so later layers draw on top.
      int baseDepth = this.GetParentDepth() + 1;
      // The first three child textures found become layers and any others are disabled. Every
      // texture found has its id cleared.
      foreach (UIAsyncTexture asyncTexture in this.GetComponentsInChildren<UIAsyncTexture>()) {
        if (foundTextures < CLAN_BADGE_LAYERS) {
          this.badgeTextures[foundTextures] = asyncTexture;
          asyncTexture.depth = baseDepth + foundTextures;
          ++foundTextures;
        } else {
          asyncTexture.enabled = false;
        }

        asyncTexture.TextureAssetId = null;
      }

      // Creates new child objects for the missing layers so the array holds CLAN_BADGE_LAYERS
      // entries.
      for (int i = foundTextures; i < CLAN_BADGE_LAYERS; ++i) {
        UIAsyncTexture newTexture = new GameObject("Badge Texture", typeof(UIAsyncTexture))
            .GetComponent<UIAsyncTexture>();
        newTexture.transform.SetParent(this.transform, false);
        newTexture.depth = baseDepth + i;
        this.badgeTextures[i] = newTexture;
      }
    }
    #endregion
  }
}

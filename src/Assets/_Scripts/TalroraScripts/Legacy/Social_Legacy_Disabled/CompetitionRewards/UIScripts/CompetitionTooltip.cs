/*
 * Provides one movable tooltip reused for three kinds of content. Bucket-fill progress comes with
 * load and help callbacks, reward details with a choose callback, and league info with no
 * callback. Each Update method positions and activates the tooltip through Show, then picks a
 * state and fills its labels. Hide also clears every stored callback, and the button handlers
 * invoke the matching callback only when one is set, so a closed tooltip runs nothing.
 */
using System;
using Core;
using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.Social
{
    public class CompetitionTooltip : MonoBehaviour
    {
        public const string ASSET_ID = "SocialCompetitionToolTip";

        private const string LEAGUE_DESC_LOC = "clan-comp-league-desc";

        private const string WITH_BUTTON = "WithButton";
        private const string WITHOUT_BUTTON = "WithoutButton";
        private const string FILL_BUCKET = "FillBucket";

        [SerializeField]
        private UIPanel panel;
        [SerializeField]
        private UIStateController stateController;
        [SerializeField]
        private TextMeshPro headerLabel;
        [SerializeField]
        private TextMeshPro bodyLabel;
        [SerializeField]
        private UIAsyncTexture icon;

        [SerializeField]
        private VelvoVikUIButton fillButton;
        [SerializeField]
        private VelvoVikUIButton helpButton;

        /// <summary>
        /// Set only by the Update method for their mode; while null, the matching button handler
        /// does nothing.
        /// </summary>
        private Action onChosenPressed;
        private Action onLoadPressed;
        private Action onHelpPressed;

        public void Show(Vector3 position)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            transform.position = position;
        }

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            // Clearing the callbacks here drops any actions captured when the tooltip was opened.
            onChosenPressed = null;
            onLoadPressed = null;
            onHelpPressed = null;
        }

        public void UpdateForBucketFill(string iconId, int numerator, int denominator, Vector3 position, Action onLoadPressed, Action onHelpPressed)
        {
            Show(position);
            this.onLoadPressed = onLoadPressed;
            this.onHelpPressed = onHelpPressed;

            stateController.ChangeState(FILL_BUCKET);
            icon.SetTextureAssetId(iconId);
            // The header shows progress as n-of-m, for example 4 and 5.
            headerLabel.text = LocalizationUtils.Get("n-of-m", numerator.ToString(), denominator.ToString());
            // The fill button works only once the bucket is full: 4 of 5 disables it and 5 of 5
            // enables it. The help button is disabled in this mode.
            fillButton.enabled = numerator >= denominator;
            helpButton.enabled = false;
        }

        public void UpdateForRewards(RewardEntryVO entryVO, bool collectable, Vector3 position, Action onChosenPressed)
        {
            this.onChosenPressed = onChosenPressed;
            Show(position);

            // The choose button appears only when the reward is collectable.
            stateController.ChangeState(collectable ? WITH_BUTTON : WITHOUT_BUTTON);
            headerLabel.text = LocalizationUtils.Get(entryVO.DisplayNameId);
            bodyLabel.text = LocalizationUtils.Get(entryVO.DescriptionId);
        }

        public void UpdateForLeagueInfo(LeagueDef leagueDef, Vector3 position)
        {
            Show(position);

            stateController.ChangeState(WITHOUT_BUTTON);
            headerLabel.text = LocalizationUtils.Get(leagueDef.LeagueNameId);
            // {X} is replaced by the league's task count and {Y} by its checkpoint count.
            bodyLabel.text = LocalizationUtils.Get(LEAGUE_DESC_LOC, new System.Collections.Generic.Dictionary<string, string>
            {
                { "{X}", leagueDef.TaskCount.ToString() },
                { "{Y}", leagueDef.CheckpointCount.ToString() },
            });
        }

        public void OnClosePressed()
        {
            // Closing goes through Hide, so the stored callbacks are cleared as well.
            Hide();

        }

        public void OnChooseButtonPressed()
        {
            onChosenPressed?.Invoke();
        }

        public void OnLoadPressed()
        {
            onLoadPressed?.Invoke();
        }

        public void OnHelpPressed()
        {
            onHelpPressed?.Invoke();
        }

    }
}

/*
 * Drives one tab of a social hub tab strip. It wraps a toggle, mirrors the toggle's value into an
 * active or inactive visual state, and when the toggle turns on broadcasts "SOCIAL_TAB_CLICKED"
 * with the tab's index. A separate badge state controller and label show a count. Init sets the
 * index and hooks the toggle listener before any selection; Dispose removes the toggle's listeners
 * again.
 */
using UnityEngine;
using TMPro;
using Talrora.UI.State;

namespace Talrora.Social
{
    public class SocialHubTab : MonoBehaviour
    {
        private const string TAB_ACTIVE = "TabActive";
        private const string TAB_INACTIVE = "TabInactive";

        public const string BADGE_ACTIVE = "Active";
        public const string BADGE_INACTIVE = "Inactive";

        [SerializeField]
        private UIToggle toggle;

        [SerializeField]
        private UIStateController tabSC;
        [SerializeField]
        private UIStateController badgeSC;

        [SerializeField]
        private TextMeshPro badgeLabel;

        private int tabIndex;

        public bool IsSelected
        {
            get
            {
                return toggle.value;
            }
        }

        public void Init(int tabIndex, bool activeTab)
        {
            this.tabIndex = tabIndex;
            toggle.value = activeTab;
            SetTabState();

            if (toggle != null)
            {
                // The delegate is bound by method name, so OnTabSelected must keep that exact
                // name.
                toggle.onChange.Add(new EventDelegate(this, "OnTabSelected"));
            }
        }

        public void Dispose()
        {
            if (toggle != null)
            {
                // Clear removes every onChange listener on the toggle, not only the one added in
                // Init.
                toggle.onChange.Clear();
            }
        }
        
        public void SelectTab(bool value, bool notify = true)
        {
            // With notify, a changed value goes through toggle.Set, whose onChange reaches
            // OnTabSelected. An unchanged value calls OnTabSelected directly, so the tab-clicked
            // event still fires for an already selected tab. Without notify, only the visual state
            // is refreshed.
            bool changed = toggle.value != value;
            if (notify)
            {
                if (changed)
                {
                    toggle.Set(value);
                }
                else
                {
                    OnTabSelected();
                }
            }
            else
            {
                toggle.Set(value, false);
                SetTabState();
            }
        }

        public void SetBadgeValue(int value)
        {
            if(badgeSC == null)
            {
                return;
            }

            // Zero and negative counts both hide the badge; the label text is left as it was.
            if(value > 0)
            {
                badgeSC.ChangeState(BADGE_ACTIVE);
                badgeLabel.text = value.ToString() ;
            }
            else
            {
                badgeSC.ChangeState(BADGE_INACTIVE);
            }
        }

        private void OnTabSelected()
        {
            SetTabState();
            // Only the tab turning on broadcasts, so a switch that turns one tab off and another
            // on sends a single event.
            if (toggle.value)
            {
                Core.GlobalEventDispatcher.DispatchEvent("SOCIAL_TAB_CLICKED", tabIndex);
            }
        }

        private void SetTabState()
        {
            if (toggle.value)
            {
                tabSC.ChangeState(TAB_ACTIVE);
            }
            else
            {
                tabSC.ChangeState(TAB_INACTIVE);
            }
        }
    }
}

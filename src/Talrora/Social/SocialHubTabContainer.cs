/*
 * Manages an ordered list of social hub tabs. Each tab's position in the list is the index it is
 * given in Init, and every index argument here refers to that position. Init initializes every
 * tab, marks the default one, clears all badges and then selects the default with notification.
 * CurrentTab scans the tabs for the first selected one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.Social
{
    public class SocialHubTabContainer : MonoBehaviour
    {
        [SerializeField]
        private List<SocialHubTab> tabs;

        public int CurrentTab
        {
            get
            {
                for (int i = 0; i < tabs.Count; ++i)
                {
                    if (tabs[i].IsSelected)
                    {
                        return i;
                    }
                }

                // No selected tab yields -1, which callers treat as having no current tab.
                return -1;
            }
        }

        public void Init(int defaultTab = 0)
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                // Tab indices come from list order, so reordering the serialized list changes
                // which index each tab reports.
                tabs[i].Init(i, i == defaultTab);
                tabs[i].SetBadgeValue(0);
            }
            // The default tab is already on, so this takes the unchanged path in
            // SocialHubTab.SelectTab and broadcasts the tab-clicked event.
            SelectDefault(defaultTab);
        }

        public void Dispose()
        {
            foreach (SocialHubTab tab in tabs)
            {
                tab.Dispose();
            }
        }

        public void Reset ()
        {
            foreach(SocialHubTab tab in tabs)
            {
                tab.gameObject.SetActive(true);
                tab.SetBadgeValue(0);
            }
        }

        public void SelectDefault(int defaultTab = 0)
        {
            // No bounds check: the index must exist in the list.
            tabs[defaultTab].SelectTab(true);
        }

        public void SelectTab(int tabIndex, bool notify = true)
        {
            // Indices at or beyond the tab count are ignored.
            if (tabIndex < tabs.Count)
            {
                for (int i = 0; i < tabs.Count; ++i)
                {
                    // Every tab is set, so exactly the requested tab ends up selected and all
                    // others off.
                    tabs[i].SelectTab(i == tabIndex, notify);
                }
            }
        }

        /// <summary>
        /// Show/hide a particular tab
        /// </summary>
        public void SetTabActive(int tabIndex, bool active)
        {
            if (tabIndex < tabs.Count)
            {
                tabs[tabIndex].gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Show a badge notification on a particular tab
        /// </summary>
        public void SetTabBadge(int tabIndex, int value)
        {
            if (tabIndex < tabs.Count)
            {
                tabs[tabIndex].SetBadgeValue(value);
            }
        }

        /// <summary>
        /// Returns the position of a tab
        /// </summary>
        public Vector3 TabPosition(int tabIndex)
        {
            if (tabIndex < tabs.Count)
            {
                return tabs[tabIndex].transform.position;
            }
            // An out-of-range index returns the zero vector instead of failing.
            return Vector3.zero;
        }
    }
}

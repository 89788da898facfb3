/*
 * Holds an ordered array of per-state snapshots addressed by state index. StoreData captures a
 * GameObject into the snapshot at an index, ApplyData writes that snapshot back onto a GameObject,
 * and AddData and DeleteData grow or shrink the array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.UI.State
{
    [System.Serializable]
    public class UIStateDataContainer
    {
        [SerializeField] private UIStateDataMembers[] stateData = new UIStateDataMembers[0];

        public void StoreData(int stateIndex, GameObject go)
        {
            // An index at or past the end logs an error instead of storing anything.
            if (stateData.Length > stateIndex)
            {
                stateData[stateIndex].Store(go);
            }
            else
            {
                Debug.LogError("No state for that index");
            }
        }

        public void ApplyData(int stateIndex, GameObject go)
        {
            if (stateData.Length > stateIndex)
            {
                if (stateData[stateIndex] != null)
                {
                    stateData[stateIndex].Apply(go);
                }
                else
                {
                    Debug.LogError("No State Data");
                }
            }
            else
            {
                Debug.LogError("No state for that index");
            }
        }

        public void AddData()
        {
            // Arrays cannot grow, so the contents go through a List and are copied back; the new
            // entry stays empty until StoreData fills it.
            List<UIStateDataMembers> tempList = new List<UIStateDataMembers>(stateData);
            tempList.Add(new UIStateDataMembers());
            stateData = tempList.ToArray();
        }

        public void DeleteData(int stateIndex)
        {
            List<UIStateDataMembers> tempList = new List<UIStateDataMembers>(stateData);
            // Later entries shift down by one: deleting index 1 of three moves the old index 2 to
            // 1, so any state index kept elsewhere for later states now points one entry further
            // on.
            tempList.RemoveAt(stateIndex);
            stateData = tempList.ToArray();
        }
    }
}

/*
 * A numeric header whose label is rewritten with the number each time Index is set.
 */
using gs;
using Talrora.Social.Clans;
using System;
using UnityEngine;

namespace Talrora.Social
{
    public class StandingsHeaderVH : MonoBehaviour
    {
        [SerializeField]
        private TMPro.TextMeshPro headerTitle;

        /// <summary>
        /// The label isn't written for the initial 0; it changes only through assignments to Index.
        /// </summary>
        private int index = 0;
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
                headerTitle.text = index.ToString();
            }
        }
    }
}

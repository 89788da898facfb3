/*
 * Places a checkpoint marker on the standings bar at value times pixelPerPoint along local x,
 * labelled with its value.
 */
using gs;
using Talrora.Social.Clans;
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Talrora.Social
{
    public class StandingsCheckpointVH : MonoBehaviour
    {
        [SerializeField]
        private TMPro.TextMeshPro pointsLabel;

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        public void UpdateView(int value, float pixelPerPoint)
        {
            // Inserts a newline after every character except the last, stacking the digits
            // vertically, e.g. 250 becomes 2, 5 and 0 on three lines.
            pointsLabel.text = Regex.Replace(value.ToString(), @"(?<=.)(?!$)", "\n");

            var pos = Vector3.zero;
            // E.g. value 500 at 0.4 pixels per point sits at x = 200; y and z are reset to zero.
            pos.x = value * pixelPerPoint;
            transform.localPosition = pos;
        }
    }
}

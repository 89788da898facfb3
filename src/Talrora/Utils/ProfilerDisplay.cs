/*
 * Debug overlay that keeps a smoothed frame time in Update. While ShowDisplay is set, OnGUI draws
 * it with IMGUI as frames per second and milliseconds per frame, with a red X button that hides
 * the overlay. ToggleDisplay flips its visibility.
 */
using Core;
using Core.Logging;
using Talrora.Managers;
using UnityEngine;
using Time = UnityEngine.Time;

namespace Talrora.Utils
{
    /// <summary>
    /// Provides Debug Access to Profiler
    /// </summary>
    public class ProfilerDisplay : MonoBehaviour
    {
        #region Member Variables
        private float deltaTime;
        private float framesPerSecond;
        private float frameMilliseconds;
        private int numVisibleObjects;
        private bool showDisplay = false;
        #endregion

        public bool ShowDisplay
        {
            get
            {
                return this.showDisplay;
            }
            set
            {
                this.showDisplay = value;
            }
        }

        public void Update()
        {
            // Exponential moving average: each frame moves 10% of the way toward the latest delta,
            // e.g. from 0.016 toward 0.033 gives about 0.0177. A smoothed 0.02 s shows as 20 ms
            // and 50 fps.
            deltaTime += (UnityEngine.Time.deltaTime - deltaTime) * 0.1f;
            frameMilliseconds = deltaTime * 1000.0f;
            framesPerSecond = 1.0f / deltaTime;
        }

        void OnGUI()
        {
            if (!showDisplay)
            {
                return;
            }

            int w = Screen.width, h = Screen.height;
            GUIStyle style = new GUIStyle();

            float displayWidth = w / 2.0f;
            float displayHeight = h / 1.5f;

            // Centres a box half the screen wide and two thirds as high, e.g. 960x720 at (480,
            // 180) on a 1920x1080 screen.
            Rect rect = new Rect(w / 2 - displayWidth / 2.0f, h / 2 - displayHeight / 2.0f, displayWidth, displayHeight);
            Rect textLabel = new Rect(rect);
            textLabel.x += 10;
            textLabel.y += 30;
            style.alignment = TextAnchor.UpperLeft;
            style.fontSize = 15;
            style.normal.textColor = new Color(0.0f, 1.0f, 0.0f, 1.0f);
            // The format string reorders its arguments so that fps is printed first.
            string text = string.Format("({1:0.} fps) {0:0.0} ms/frame", frameMilliseconds, framesPerSecond);

            GUI.Box(rect, "Profiler Stats");
            GUI.Label(textLabel, text, style);

            // CREATE CLOSE BUTTON

            GUIStyle tabStyle = new GUIStyle();
            tabStyle.alignment = TextAnchor.UpperRight;
            tabStyle.fontSize = 45;

            // A square the size of the font (45 px), placed at the box's top-right corner.
            Rect closeButtonRect = new Rect(rect.x + rect.width - tabStyle.fontSize, rect.y, tabStyle.fontSize, tabStyle.fontSize);
            tabStyle.normal.textColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);

            if (GUI.Button(closeButtonRect, "X", tabStyle))
            {
                this.ShowDisplay = false;
            }
        }

        public void ToggleDisplay()
        {
            showDisplay = !this.showDisplay;
        }

    }
}

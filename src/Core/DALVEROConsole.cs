/*
 * Keeps a static log of up to 200 lines and shows the newest 40 in cloned text rows. Awake
 * registers Instance, clones the row template found at Content/Item and hides it; Log appends and
 * redraws, but redraws are skipped while the Content child is hidden. Show and OnToggleConsole
 * redraw on opening, so lines logged while hidden still appear. A separate routine turns
 * accelerometer peaks into a shake count and direction.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
namespace Core
{
    public class DALVEROConsole : MonoBehaviour
    {
        public class Item
        {
            public string Text;

            public Item(string text)
            {
                Text = text;
            }
        }

        /// <summary>
        /// Set by Awake; while it is null, Log drops its text and Show does nothing.
        /// </summary>
        public static DALVEROConsole Instance;

        /// <summary>
        /// Shared by all instances and kept oldest first; Log trims it by removing index 0, so the
        /// 201st call drops the first line.
        /// </summary>
        private static List<Item> items = new List<Item>();
        private static List<Text> textItems = new List<Text>();

        public static void Log(string text)
        {
            if (Instance == null || !consoleActive)
                return;

            Item item = new Item(text);

            items.Add(item);

            if (items.Count > 200)
                items.RemoveAt(0);

            Instance.UpdateConsoleItems();
        }

        private static bool consoleActive = true;

        private int numItems = 40;

        public void Awake()
        {
            Instance = this;

            // Cleared so that rows from an earlier Awake are not kept beside the new ones.
            textItems.Clear();

            Transform item = transform.FindChildComponent<Transform>("Content/Item");

            RectTransform contentTransform = transform.FindChildComponent<RectTransform>("Content/ScrollList/Content");

            for (int i = 0; i < numItems; i++)
            {
                Transform itemTransform = (Transform)Instantiate(item);

                Text text = itemTransform.GetComponent<Text>();
                // Rows show their index until the first redraw clears them.
                text.text = i.ToString();

                itemTransform.transform.SetParent(contentTransform, false);

                textItems.Add(itemTransform.GetComponent<Text>());
            }

            // The template is hidden so it doesn't appear as an extra row.
            item.gameObject.SetActive(false);
        }

        void UpdateConsoleItems()
        {
            // Hidden panels skip the redraw; Show and OnToggleConsole redraw when opening.
            if (!transform.FindChild("Content").gameObject.activeSelf)
                return;

            foreach (Text text in textItems)
                text.text = string.Empty;

            int index = 0;

            // Walks from the newest entry backwards and stops at numItems rows: with A, B, C
            // logged, the rows read C, B, A and the rest stay blank.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                textItems[index].text = items[i].Text;

                index++;

                if (index == numItems)
                    break;
            }
        }

        public int shakeDir = 0;
        public int shakeCount = 0;

        private int countPos = 0;
        private int countNeg = 0;
        private int lastPeak = 0;
        private int firstPeak = 0;
        private bool counting = false;
        private float timer = 0;

        public float avrgTime = 0.5f;
        public float peakLevel = 0.6f;
        public float endCountTime = 0.6f;

        private Vector3 avrgAcc = Vector3.zero;

        private bool ShakeDetector()
        {
            Vector3 acc = Input.acceleration;

            // The lerp factor avrgTime * deltaTime, about 0.008 at 60 fps, makes avrgAcc a slow
            // average; subtracting it leaves only quick changes.
            avrgAcc = Vector3.Lerp(avrgAcc, acc, avrgTime * Time.deltaTime);

            acc -= avrgAcc;

            int newPeak = 0;

            if (acc.y > peakLevel)
                newPeak = 1;

            if (acc.y < -peakLevel)
                newPeak = -1;

            // Only frames where the peak class changes do any work.
            if (newPeak == lastPeak)
                return false;

            lastPeak = newPeak;

            if (newPeak != 0)
            {
                timer = 0;

                if (newPeak > 0)
                    countPos++;
                else
                    countNeg++;

                if (!counting)
                {
                    counting = true;
                    firstPeak = newPeak;
                }
            }
            else if (counting)
            {
                timer += Time.deltaTime;

                // A burst ends once the time added on returns to 0 passes endCountTime; peaks +,
                // -, + give shakeDir 1 and shakeCount 2.
                if (timer > endCountTime)
                {
                    counting = false;
                    shakeDir = firstPeak;

                    if (countPos > countNeg)
                        shakeCount = countPos;
                    else
                        shakeCount = countNeg;

                    countPos = 0;
                    countNeg = 0;

                    return true;
                }
            }

            return false;
        }
        void Update()
        {
        }

        public static void Show(bool show)
        {
            if (Instance == null)
                return;

            Instance.transform.FindChild("Content").gameObject.SetActive(show);

            if (show)
                Instance.UpdateConsoleItems();
        }

        public void OnToggleConsole()
        {
            var content = transform.FindChild("Content").gameObject;

            bool active = !content.activeSelf;

            content.SetActive(active);

            if (active)
                Instance.UpdateConsoleItems();
        }
    }
}

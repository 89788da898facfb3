/*
 * Spawns narrative speech bubble prefabs on the game's overlay container and tracks every live one
 * in a static list. Bubbles created with destroyOnClick are destroyed and removed from the list as
 * soon as they raise HiddenEvent. The rest stay until DestroySpeechBubble or Dispose is called.
 */
using System;
using System.Collections.Generic;


using gs;
using gs.data;
using gs.log;
using UnityEngine;

using Core.AssetManager;

using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Utils;
using Talrora.UI;
using Talrora.GameStates;


namespace Talrora.Managers
{
    public class NarrativeSpeechBubbleManager
    {
        private static List<NarrativeSpeechBubble> narrativeSpeechBubbles = new List<NarrativeSpeechBubble>();

        #region Initializing/Disposing

        public static void Dispose()
        {
            foreach (NarrativeSpeechBubble narrativeSpeechBubble in narrativeSpeechBubbles)
            {
                // Passing false keeps the list intact while it is being enumerated, since removing
                // inside foreach would throw. The list is cleared once afterwards.
                DestroySpeechBubble(narrativeSpeechBubble, false);
            }
            narrativeSpeechBubbles.Clear();
        }

        #endregion

        #region Public Functions

        public static NarrativeSpeechBubble Create(string bodyTextId, string footerTextId, string anchoringState, bool destroyOnClick = true)
        {
            NarrativeSpeechBubble speechBubble = AssetManager.Instance.Instantiate<GameObject>("NarrativeSpeechBubble").GetComponent<NarrativeSpeechBubble>();
            // Passing false for worldPositionStays keeps the prefab's local layout relative to the
            // overlay instead of its world position.
            speechBubble.transform.SetParent(TalroraGameStateController.Instance.OverlayContainer, false);

            speechBubble.Init(bodyTextId, footerTextId, anchoringState, destroyOnClick);
            
            if (destroyOnClick)
            {
                speechBubble.HiddenEvent += OnDestroySpeechBubble;
            }

            narrativeSpeechBubbles.Add(speechBubble);

            return speechBubble;
        }

        public static void DestroySpeechBubble(NarrativeSpeechBubble speechBubble, bool removeFromList = true)
        {
            if (speechBubble == null)
            {
                return;
            }
            
            if (removeFromList)
            {
                narrativeSpeechBubbles.Remove(speechBubble);
            }

            speechBubble.Dispose();
            // Unity destroys the object at the end of the frame, after Dispose has already run on
            // the component.
            UnityEngine.Object.Destroy(speechBubble.gameObject);
            speechBubble = null;
        }

        private static void OnDestroySpeechBubble(NarrativeSpeechBubble speechBubble)
        {
            DestroySpeechBubble(speechBubble);
        }

        #endregion
    }
}

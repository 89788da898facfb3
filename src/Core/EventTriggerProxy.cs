using System;
using UnityEngine;

namespace Core
{
    /// <summary>Component that reports clicks on its object (from NGUI's OnClick or from a caller) to listeners.</summary>
    public class EventTriggerProxy : MonoBehaviour
    {
        public event Action<GameObject> ClickedEvent;

        public void OnClicked()
        {
            if (ClickedEvent != null)
            {
                ClickedEvent(gameObject);
            }
        }

        private void OnClick()
        {
            OnClicked();
        }
    }
}

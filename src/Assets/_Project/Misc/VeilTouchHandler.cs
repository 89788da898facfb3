using UnityEngine;

using System;
using System.Collections.Generic;
using Core;
using Talrora.Managers;

namespace Talrora.Misc
{
	public class VeilTouchHandler : MonoBehaviour
	{
		public List<Action> clickEvents = new List<Action>();
        
		// callback
		public void OnClick()
		{
			// This is the most recently pushed action. With an empty list the index is 0 and the
			// Count check skips the call.
			int lowestArrayIndex = Mathf.Max(0, clickEvents.Count-1);
			if (clickEvents.Count > lowestArrayIndex)
			{
				Action a = clickEvents[lowestArrayIndex];
				// Removed before invoking so the action can push itself again.
				clickEvents.RemoveAt(lowestArrayIndex);
				a.Invoke();
			}
		}
		
		// Adds your click event to the top of the clickEvents list.
		// If that click event is already on the list we remove it and add it to top.
		public void PushVeilTouch(Action onClick)
		{
			RemoveVeilTouch(onClick);
			clickEvents.Add (onClick);
		}
		
		// Removes click event from the clickEvents list
		public void RemoveVeilTouch(Action onClick)
		{ 
			if (clickEvents.Contains(onClick))
			{
				clickEvents.RemoveAll((x)=>{return (x == onClick);});
			}
		}
	}
}

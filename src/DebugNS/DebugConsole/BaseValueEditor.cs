/*
 * Base for debug console value editors: Init stores the config JSON and a change callback, which
 * subclasses fire through DispatchStateChangedEvent; a null callback is skipped.
 */
using System;
using UnityEngine;

namespace Talrora.DebugConsole
{
	public abstract class BaseValueEditor : MonoBehaviour
	{
        protected JSONObject configJson;
        protected Action<string> StateChangedCallback;

		public abstract void Reset();

        public virtual void Init(JSONObject configJson, Action<string> stateChangedCallback)
        {
            this.configJson = configJson;
            this.StateChangedCallback = stateChangedCallback;
        }

		protected void DispatchStateChangedEvent(string path)
		{
			if (StateChangedCallback != null)
			{
				StateChangedCallback(path);
			}
		}
	}
}

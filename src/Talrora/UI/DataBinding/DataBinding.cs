using System;
using UnityEngine;

namespace Talrora.UI.DataBinding
{
	/// <summary>
	/// Binds a menu's view to a data source (e.g. the id of the def it shows).
	/// Views listen to dataReference.SourceUpdated and read dataReference.Source.
	/// </summary>
	public class DataBinding : MonoBehaviour
	{
		public DataReference dataReference = new DataReference();
	}

	/// <summary>
	/// The data source a DataBinding points at.
	/// </summary>
	[Serializable]
	public class DataReference
	{
		public event Action<object> SourceUpdated;

		public object Source { get; private set; }

		public void UpdateSource(object source)
		{
			Source = source;

			if (SourceUpdated != null)
			{
				SourceUpdated(source);
			}
		}
	}
}

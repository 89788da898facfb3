using UnityEngine;
using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Talrora.Social.Competitions
{
	[Serializable]
	/// <summary>
	/// Definition for localized task type info.
	/// </summary>
	public class TaskTypeInfoDef
	{
		/// <summary>
		/// Public key name for this definition's data; this class never reads it.
		/// </summary>
		public const string PATH = "tasktypeinfo";
		/// <summary>
		/// Localization ID field
		/// </summary>
		private const string TASK_NAME_ID = "tasktypenameid";
		/// <summary>
		/// Key for the localization ID of the task type's description.
		/// </summary>
		private const string TASK_DESC_ID = "tasktypedescid";

		/// <summary>
		/// The name of the Task type.
		/// </summary>
		public string TaskTypeNameId {get; private set;}
		/// <summary>
		/// Localization ID of the task type's description.
		/// </summary>
		public string TaskTypeDescId {get; private set;}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">Input data.</param>
		public TaskTypeInfoDef (object data)
		{
			// Sanity checks.
			if (data == null)
				throw new ArgumentNullException("data");
			if ((IDictionary<string, object>)Data.As(data) == null)
				throw new ArgumentException("data is not a map", "data");
			
			// Both localization IDs are read with Get and have no fallback.
			TaskTypeNameId = Data.Get<string>(data, TASK_NAME_ID);
			TaskTypeDescId = Data.Get<string>(data, TASK_DESC_ID);
		}
	}
}

/*
 * Writes the client identity and bundle version into a text label, polling both every frame and
 * redrawing only when either changes.
 */
namespace Talrora.UI.Localization
{
	using System;

	using UnityEngine;

	using Talrora.Managers;
	using Talrora.Utils;


	public class PlayerIdVersionRenderer : MonoBehaviour
	{
		[SerializeField]
		private TMPro.TextMeshPro text;

		[SerializeField]
		[TextArea]
		private string format;

		private string lastId;
		private string lastVersion;


		private void SetValues(string id, string version)
		{
			// Returning early on an unchanged pair avoids rebuilding the string and reassigning
			// the label every frame.
			if (id == lastId && version == lastVersion)
			{
				return;
			}

			lastId = id;
			lastVersion = version;

			// The format receives the id as {0} and the version as {1}.
			this.text.text = string.Format(this.format, id, version);
		}

		private void Update()
		{
			string id = ServerIdentityManager.ClientIdentity;
			string version = Talrora.Utils.Environment.Instance.BundleVersion;
			this.SetValues(id, version);
		}
	}
}

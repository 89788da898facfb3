/*
 * Visit screen container: its buttons dispatch exit, report and add-friend events through the
 * state machine, where VisitState handles exit and report. Setting Contact passes it to the
 * renderer and refreshes visibility.
 */
using Talrora.Social.Contacts;
using Talrora.Social.UI;
using UnityEngine;

namespace Talrora.GameStates.Visit
{
	public class VisitUI : Core.BaseGameStateContainer
	{
		public const string EXIT_VISIT_EVENT = "exit_visit_event";
		public const string REPORT_VISIT_EVENT = "report_visit_event";
		public const string ADD_FRIEND_VISIT_EVENT = "add_friend_visit_event";
		
		[SerializeField]
		[Tooltip("Container that's enabled or disabled if the viewed player can be friended or not, respectively")]
		private GameObject friendableContainer;
		
		[SerializeField]
		[Tooltip("Container that owns all the visited player's displayed information")]
		private GameObject playerInfoContainer;
		
		[SerializeField]
		[Tooltip("Controller for the contact (player) info")]
		private ContactRenderer contactRenderer;
		
		private Contact contact;
		public Contact Contact
		{
			get
			{
				return contact;
			}
			set
			{
				contact = value;
				// The renderer gets the new contact before Refresh recomputes which panels show.
				contactRenderer.Contact = value;
				Refresh();
			}
		}
		
		public override void Begin()
		{
			base.Begin();
			// Refreshes on Begin so visibility is right even if Contact is never set.
			Refresh();
		}
		
		// UI Events
		public void OnExitButtonClicked()
		{
			DispatchEvent(EXIT_VISIT_EVENT);
		}
		
		public void OnReportButtonClicked()
		{
			DispatchEvent(REPORT_VISIT_EVENT);
		}
		
		public void OnAddFriendButtonClicked()
		{
			DispatchEvent(ADD_FRIEND_VISIT_EVENT);
		}
		
		private void Refresh()
		{
			// Player info shows only for a known contact; the friendable container is always
			// hidden.
			playerInfoContainer.SetActive(contact != null);
			
			friendableContainer.SetActive(false);
		}
	}
}

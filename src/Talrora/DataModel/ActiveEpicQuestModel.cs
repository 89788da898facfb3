using System;
using Talrora.Managers;

namespace Talrora.DataModel
{
	/// <summary>
	/// The epic quest the player is on. When the quests change, Update finds the next active epic quest;
	/// it becomes current on SwapActiveQuestModel (right away when asked), and DispatchModelSwapEvent
	/// tells the listeners with ActiveEpicQuestChanged set.
	/// </summary>
	public class ActiveEpicQuestModel : IDisposable
	{
		public class OnUpdateEventArgs : EventArgs
		{
			public OnUpdateEventArgs(bool activeEpicQuestChanged)
			{
				ActiveEpicQuestChanged = activeEpicQuestChanged;
			}

			public bool ActiveEpicQuestChanged { get; private set; }
		}

		public delegate void OnUpdateHandler(ActiveEpicQuestModel activeEpicQuestModel, OnUpdateEventArgs e);

		public event OnUpdateHandler OnUpdate;

		private EpicQuestModel epicQuestModel;
		private EpicQuestModel pendingEpicQuestModel;

		public ActiveEpicQuestModel(EpicQuestDef def)
		{
			epicQuestModel = def != null ? new EpicQuestModel(def) : null;
			TalroraQuestManager.OnQuestStateChanged += OnQuestStateChanged;
		}

		public EpicQuestModel EpicQuestModel
		{
			get { return epicQuestModel; }
		}

		public EpicQuestDef EpicQuestDef
		{
			get { return epicQuestModel != null ? epicQuestModel.Def : null; }
		}

		public bool HasNewEpicQuest
		{
			get { return pendingEpicQuestModel != null; }
		}

		/// <summary>
		/// Looks for a new active epic quest; swaps to it now if swapImmediately, else keeps it pending.
		/// Dispatches OnUpdate either way.
		/// </summary>
		public void Update(bool swapImmediately)
		{
			EpicQuestDef activeDef = TalroraQuestManager.FindActiveEpicQuestDef();
			if (activeDef != null && activeDef != EpicQuestDef && (pendingEpicQuestModel == null || pendingEpicQuestModel.Def != activeDef))
			{
				pendingEpicQuestModel = new EpicQuestModel(activeDef);
			}

			if (swapImmediately && HasNewEpicQuest)
			{
				SwapActiveQuestModel();
				DispatchModelSwapEvent();
			}
			else
			{
				Dispatch(false);
			}
		}

		public void SwapActiveQuestModel()
		{
			if (pendingEpicQuestModel != null)
			{
				epicQuestModel = pendingEpicQuestModel;
				pendingEpicQuestModel = null;
			}
		}

		public void DispatchModelSwapEvent()
		{
			Dispatch(true);
		}

		private void Dispatch(bool activeEpicQuestChanged)
		{
			if (OnUpdate != null)
			{
				OnUpdate(this, new OnUpdateEventArgs(activeEpicQuestChanged));
			}
		}

		private void OnQuestStateChanged(object sender, EventArgs e)
		{
			Update(false);
		}

		public void Dispose()
		{
			TalroraQuestManager.OnQuestStateChanged -= OnQuestStateChanged;
		}
	}
}

using System.Collections.Generic;
using Talrora.Managers;

namespace Talrora.DataModel
{
	/// <summary>
	/// An epic quest and its sub quest chains. State is the quest state of the epic quest.
	/// </summary>
	public class EpicQuestModel
	{
		public const int STATE_LEVEL_LOCKED = (int)QuestState.Locked;
		public const int STATE_UNLOCKED = (int)QuestState.Available;
		public const int STATE_CHOOSING = STATE_UNLOCKED;
		public const int STATE_STARTED = (int)QuestState.InProgress;
		public const int STATE_GOALS_COMPLETED = (int)QuestState.AbleToComplete;
		public const int STATE_COMPLETED = (int)QuestState.Completed;
		public const int STATE_REWARDS_GRANTED = (int)QuestState.RewardsGranted;

		private EpicQuestDef def;

		public EpicQuestModel(EpicQuestDef def)
		{
			this.def = def;
			SubQuestChains = new SubQuestChainModel[def.SubQuestChainList.Count];
			for (int i = 0; i < SubQuestChains.Length; i++)
			{
				SubQuestChains[i] = new SubQuestChainModel(def.SubQuestChainList[i]);
			}
		}

		public EpicQuestDef Def
		{
			get { return def; }
		}

		/// <summary>
		/// One chain per config quest chain; an entry may be set to null to skip it.
		/// </summary>
		public SubQuestChainModel[] SubQuestChains { get; private set; }

		public int State
		{
			get { return TalroraQuestManager.GetQuestState(def.Id); }
		}

		/// <summary>
		/// The epic quest id and the ids of all its sub quests.
		/// </summary>
		public IEnumerable<string> AllQuestIds
		{
			get
			{
				yield return def.Id;
				foreach (SubQuestModel model in AllSubQuests)
				{
					yield return model.Def.Id;
				}
			}
		}

		public int VisibleTotalSubQuests
		{
			get
			{
				int count = 0;
				foreach (SubQuestModel model in AllSubQuests)
				{
					if (model.Def.Visible)
					{
						count++;
					}
				}
				return count;
			}
		}

		public int VisibleCompletedSubQuests
		{
			get
			{
				int count = 0;
				foreach (SubQuestModel model in AllSubQuests)
				{
					if (model.Def.Visible && TalroraQuestManager.IsQuestCompleted(model.Def.Id))
					{
						count++;
					}
				}
				return count;
			}
		}

		private IEnumerable<SubQuestModel> AllSubQuests
		{
			get
			{
				foreach (SubQuestChainModel chain in SubQuestChains)
				{
					if (chain == null)
					{
						continue;
					}
					foreach (SubQuestModel model in chain)
					{
						yield return model;
					}
				}
			}
		}
	}
}

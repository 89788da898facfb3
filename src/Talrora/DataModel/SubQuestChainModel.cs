using System.Collections.Generic;
using Talrora.Managers;

namespace Talrora.DataModel
{
	/// <summary>
	/// The sub quests of one chain of an epic quest, in order from the chain's start quest to its end quest
	/// (found by following each quest's unlock requirement back from the end), linked through Prev/Next.
	/// </summary>
	public class SubQuestChainModel : List<SubQuestModel>
	{
		private EpicQuestDef.SubQuestChainDef def;

		public SubQuestChainModel(EpicQuestDef.SubQuestChainDef def)
		{
			this.def = def;

			SubQuestDef startDef = TalroraQuestManager.GetQuestDef<SubQuestDef>(def.QuestChainStartId);
			SubQuestDef questDef = string.IsNullOrEmpty(def.QuestChainEndId) ? startDef : TalroraQuestManager.GetQuestDef<SubQuestDef>(def.QuestChainEndId);
			while (questDef != null)
			{
				SubQuestModel model = new SubQuestModel(questDef);
				if (Count > 0)
				{
					model.Next = this[0];
					this[0].Prev = model;
				}
				Insert(0, model);

				if (questDef == startDef || Count > 1000)
				{
					break;
				}
				questDef = model.UnlockReqSubQuestDef;
			}
		}

		public EpicQuestDef.SubQuestChainDef Def
		{
			get { return def; }
		}

		public SubQuestModel Root
		{
			get { return Count > 0 ? this[0] : null; }
		}

		/// <summary>
		/// The first quest of the chain not completed yet, or null when all are.
		/// </summary>
		public SubQuestModel Active
		{
			get { return Find(x => !TalroraQuestManager.IsQuestCompleted(x.Def.Id)); }
		}

		public bool IsCompleted
		{
			get { return Active == null; }
		}
	}
}

/*
 * Wraps one sub-quest definition and resolves its single prerequisite sub-quest definition once,
 * at construction. It links to neighbouring models through Prev and Next, which other code sets.
 * The current state is not stored but read from TalroraQuestManager on every access.
 */
using gs.data;
using gs.log;
using Talrora.Managers;

namespace Talrora.DataModel {
    public class SubQuestModel {

        private static readonly Logger logger = gs.LoggerFactory.GetLogger<SubQuestModel>();

        private SubQuestDef subQuestDef;
        private SubQuestDef unlockReqSubQuestDef;
        private SubQuestModel prev;
        private SubQuestModel next;

        public SubQuestModel(SubQuestDef subQuestDef) {
            this.subQuestDef = subQuestDef;
            this.unlockReqSubQuestDef = GetUnlockReqSubQuestDef(subQuestDef);
        }

        /// <summary>
        /// Only exactly one requirement ID resolves to a definition. No requirement logs an error
        /// and more than one logs a warning; both return null.
        /// </summary>
        private SubQuestDef GetUnlockReqSubQuestDef(SubQuestDef def) {
            var reqs = def.UnlockRequirement.RequirementQuestIds;
            if (reqs == null || reqs.Count == 0) {
                logger.Error("SubQuestDef with id '{0}' has no unlock quest requirement!", def.Id);
                return null;
            }
            else {
                var reqId = reqs[0];
                if (reqs.Count > 1) {
                    logger.Warn("SubQuestDef with id '{0}' has more than one unlock quest requirement.", def.Id);
                    return null;
                }
                else {
                    return TalroraQuestManager.GetQuestDef<SubQuestDef>(reqId);
                }
            }
        }

        public SubQuestDef Def {
            get {
                return subQuestDef;
            }
        }
        public SubQuestDef UnlockReqSubQuestDef {
            get {
                return unlockReqSubQuestDef;
            }
        }
        /// <summary>
        /// Setting Prev or Next changes only this model; the other model's link is left as it was.
        /// </summary>
        public SubQuestModel Prev {
            get {
                return prev;
            }
            set {
                prev = value;
            }
        }
        public SubQuestModel Next {
            get {
                return next;
            }
            set {
                next = value;
            }
        }
        /// <summary>
        /// Not cached, so two reads can differ if the manager's state changes in between.
        /// </summary>
        public int CurrentState {
            get {
                return TalroraQuestManager.GetQuestState(this.Def.Id);
            }
        }

        public override string ToString() {
            return string.Format("{0}", Def.Id);
        }

    }
}

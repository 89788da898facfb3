using Talrora.GameStates.World;
using Talrora.UI.MenuPopups;
namespace Talrora.GameStates.World
{
    public class QuestLogRegion : HudRegion
    {
        public override void Dispose()
        {

        }
        protected override bool Unlocked()
        {
            return false;

        }
        protected override void SetRegionActive(bool active)
        {

        }
    }
}

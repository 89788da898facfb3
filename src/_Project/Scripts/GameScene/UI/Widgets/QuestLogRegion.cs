/*
 * HUD region for the quest log that never reports itself unlocked; its other overrides do nothing.
 */
using Talrora.GameStates.World;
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

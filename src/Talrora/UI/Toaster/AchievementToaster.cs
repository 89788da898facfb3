/*
 * Achievement toaster that adds nothing to the base toaster's show, idle and hide cycle beyond
 * reporting the ACHIEVEMENT type.
 */
namespace Talrora.UI.Toaster
{
    using Core;

    public class AchievementToaster : BaseToaster
    {
        public const string ASSET_ID = "AchievementToaster";

        public override void Init(PropertyContainer data)
        {
            base.Init(data);
        }

        public override string ToasterType
        {
            get
            {
                return ToasterTypes.ACHIEVEMENT;
            }
        }
    }
}

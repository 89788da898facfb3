/*
 * Records an experience change (old and new totals, plus the level curve entries before and after)
 * and raises Applied when Apply is called.
 */
using System;
namespace Talrora.DataModel
{
    public class XpDeltaContext : IContext, IDeltaContext
    {
        public event EventHandler Applied = (sender, e) => { };

        public XpDeltaContext (long oldXp, long newXp, XPCurveDef.XPCurveEntry oldLevelCurve, XPCurveDef.XPCurveEntry newLevelCurve)
        {
            OldXp = oldXp;
            NewXp = newXp;
            OldLevelCurve = oldLevelCurve;
            NewLevelCurve = newLevelCurve;
        }

        public long OldXp
        {
            get;
            private set;
        }

        public long NewXp
        {
            get;
            private set;
        }

        public long DeltaValue
        {
            get
            {
                return NewXp - OldXp;
            }
        }

        public XPCurveDef.XPCurveEntry OldLevelCurve
        {
            get;
            private set;
        }

        public XPCurveDef.XPCurveEntry NewLevelCurve
        {
            get;
            private set;
        }

        public long DeltaLevel
        {
            get
            {
                // Levels are widened to long before subtracting. Moving from a level 3 entry to a
                // level 5 entry gives 2, and the result is 0 when the level is unchanged.
                return (long) NewLevelCurve.Level - (long) OldLevelCurve.Level;
            }
        }

        public void Apply ()
        {
            Applied(this, EventArgs.Empty);
        }
    }
}

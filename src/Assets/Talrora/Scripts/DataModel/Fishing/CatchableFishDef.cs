/*
 * Fish catchable whose Type "fish" matches the factory's case. Clone wraps the result of
 * gs.data.Data.Clone on this config in a new definition.
 */
namespace Talrora.DataModel.Fishing
{
   public class CatchableFishDef : CatchableDef
   {
      public const string TYPE = "fish";

      public CatchableFishDef(object config = null) : base(config) {}

      public override string Type { get { return TYPE; } }
      public override ChunkObjectDef Clone()
      {
         return new CatchableFishDef(gs.data.Data.Clone(Config));
      }
   }
}

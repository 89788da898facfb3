/*
 * Abstract base for catchable chunk objects; each subclass supplies the type string used when
 * serializing it, and its own Clone.
 */
namespace Talrora.DataModel.Fishing
{
   public abstract class CatchableDef : ChunkObjectDef
   {
      public abstract string Type { get; }
      public abstract override ChunkObjectDef Clone();

      protected CatchableDef(object config = null) : base(config) {}
   }
}

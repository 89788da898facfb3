/*
 * Maps a catchable type string to its definition class. "fish" is the only type handled; any other
 * value, including null, throws ArgumentException naming the type parameter.
 */
using System;

namespace Talrora.DataModel.Fishing
{
   public static class CatchableDefFactory
   {
      public static CatchableDef Get(string type, object config)
      {
         switch(type)
         {
            case "fish": return new CatchableFishDef(config);
            default: throw new ArgumentException(string.Format("No CatchableDef derivation registered for type {0}", type), "type");
         }
      }
   }
}

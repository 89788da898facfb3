/*
 * A concrete List of floats with only a parameterless constructor.
 */
using System.Collections.Generic;

public class FloatList : List<float> {
  public FloatList() : base() {}
}

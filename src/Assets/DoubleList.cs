/*
 * A concrete List of doubles with only a parameterless constructor.
 */
using System.Collections.Generic; 

public class DoubleList : List<double> { 
  public DoubleList() : base() {}
}

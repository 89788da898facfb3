/*
 * A concrete Dictionary from string keys to int values, using the default comparer.
 */
using System.Collections.Generic; 

public class StringIntegerMap : Dictionary<string, int> {
  public StringIntegerMap() : base() {}
}

/*
 * A concrete Dictionary from string keys to string values, using the default comparer.
 */
using System.Collections.Generic; 

public class StringStringMap : Dictionary<string, string> {
  public StringStringMap() : base() {}
}

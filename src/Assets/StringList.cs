/*
 * A concrete List of strings with empty, capacity and copy constructors.
 */
using System.Collections.Generic;

public class StringList : List<string> {
  public StringList() {}
  public StringList(int capacity) : base(capacity) {}
  public StringList(StringList other) : base(other) {}
}

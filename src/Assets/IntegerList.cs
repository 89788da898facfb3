/*
 * A concrete List of ints with empty, capacity and copy constructors.
 */
using System.Collections.Generic;

public class IntegerList : List<int>
{
	public IntegerList()
	{
	}
	
	public IntegerList( int capacity ) : base(capacity)
	{
	}
	
	public IntegerList( IntegerList other ) : base(other)
	{
	}
}

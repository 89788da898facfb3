/*
 * Marks a field for JSONSerializer; a non-empty name given here replaces the field name as JSON
 * key.
 */
using System;

namespace Core.JSON
{
	public class SerializeJSON : Attribute
	{
		public readonly string FieldNameOverride = string.Empty;

		public SerializeJSON()
		{
		}

		public SerializeJSON( string fieldNameOverride )
		{
			FieldNameOverride = fieldNameOverride;
		}
	}
}

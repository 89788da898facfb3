/*
 * Converts objects to and from JSON text by reflection, touching only instance fields marked with
 * the SerializeJSON attribute. Serialize walks fields through ConvertToJSONObject, choosing per
 * field among List<>, Dictionary<,>, arrays, simple types and nested objects. Deserialize walks
 * the same fields through ConvertFromJSONObject, builds fresh collections and child instances,
 * then calls OnPostDeserialize on objects implementing IJSONDeserializable. Three public
 * type-keyed maps hold converters for int, string, float, double and bool: one writes values as
 * text, one parses dictionary keys from text, and one reads values from JSON nodes. Adding an
 * entry to the maps widens what both directions treat as a simple value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Core.Logging;
using gs;

namespace Core.JSON
{
	public static class JSONSerializer
	{
		public const string LOG_CATEGORY = "JSONSerializer";

		public delegate string SimpleTypeSerializer( object srcObject );
		public delegate object SimpleTypeStringDeserializer( string source );
		public delegate object SimpleTypeDeserializer( JSONObject jsonObject );
		
		public enum FieldTypes
		{
			Simple,
			Object,
			Array,
			List,
			Dictionary,
			NotSupported
		}
		
		
		/// <summary>
		/// Converters from a boxed value to text; each casts to its exact type, so a boxed value of
		/// another type throws InvalidCastException. Float and double format with the current
		/// culture, and bool gives "True" or "False".
		/// </summary>
		private static SimpleTypeSerializer s_intToStringSerializer = (srcObject) => 
		{ 
			return ( ( int ) srcObject ).ToString();
		};
		
		private static SimpleTypeSerializer s_stringToStringSerializer = (srcObject) => 
		{ 
			return ( ( string ) srcObject ).ToString();
		};
		
		private static SimpleTypeSerializer s_floatToStringSerializer = (srcObject) => 
		{ 
			return ( ( float ) srcObject ).ToString();
		};
		
		private static SimpleTypeSerializer s_doubleToStringSerializer = (srcObject) => 
		{ 
			return ( ( double ) srcObject ).ToString();
		};
		
		private static SimpleTypeSerializer s_boolToStringSerializer = (srcObject) => 
		{ 
			return ( ( bool ) srcObject ).ToString();
		};


		/// <summary>
		/// Parse dictionary keys back from JSON key text; int.Parse, float.Parse and double.Parse
		/// throw FormatException on text they cannot read, e.g. a key "abc" for an int-keyed
		/// dictionary.
		/// </summary>
		private static SimpleTypeStringDeserializer s_intFromStringDeserializer = (source) =>
		{
			return int.Parse( source );
		};

		private static SimpleTypeStringDeserializer s_stringFromStringDeserializer = source =>
		{
			return source;
		};
		
		private static SimpleTypeStringDeserializer s_floatFromStringDeserializer = (source) =>
		{
			return float.Parse( source );
		};
		
		private static SimpleTypeStringDeserializer s_doubleFromStringDeserializer = (source) =>
		{
			return double.Parse( source );
		};
		
		private static SimpleTypeStringDeserializer s_boolFromStringDeserializer = (source) =>
		{
			return bool.Parse( source );
		};


		/// <summary>
		/// Reads a numeric node directly, otherwise parses its str text. The cast to int drops any
		/// fraction, e.g. 3.9 becomes 3, and unreadable text yields 0 because TryParse sets result
		/// to 0 on failure.
		/// </summary>
		private static SimpleTypeDeserializer s_intFromJSONDeserializer = (jsonObject) =>
		{
			if ( jsonObject.type == JSONObject.Type.NUMBER )
				return ( int ) jsonObject.n;
			
			int result = 0;
			int.TryParse( jsonObject.str, out result );
			
			return result;
		};
		
		private static SimpleTypeDeserializer s_stringFromJSONDeserializer = (jsonObject) =>
		{
			return jsonObject.str;
		};
		
		/// <summary>
		/// Unlike the int reader, the float and double readers use Parse on text, so unreadable
		/// text throws instead of giving 0.
		/// </summary>
		private static SimpleTypeDeserializer s_floatFromJSONDeserializer = (jsonObject) =>
		{
			if ( jsonObject.type == JSONObject.Type.NUMBER )
				return jsonObject.n;
			
			return float.Parse( jsonObject.str );
		};
		
		private static SimpleTypeDeserializer s_doubleFromJSONDeserializer = (jsonObject) =>
		{
			if ( jsonObject.type == JSONObject.Type.NUMBER )
				return ( double ) jsonObject.n;
			
			return double.Parse( jsonObject.str );
		};
		
		/// <summary>
		/// Takes the node's boolean when it is a BOOL node; otherwise bool.Parse accepts "true" or
		/// "false" in any letter case, which matches the "True"/"False" text the bool writer emits,
		/// and throws on anything else.
		/// </summary>
		private static SimpleTypeDeserializer s_boolFromJSONDeserializer = (jsonObject) =>
		{
			if ( jsonObject.type == JSONObject.Type.BOOL )
				return jsonObject.b;
			
			return bool.Parse( jsonObject.str );
		};



		/// <summary>
		/// Drives serialization: a declared field type found here is written as text, dictionary
		/// key types must appear here, and IsValidType consults it too.
		/// </summary>
		public static Dictionary<Type,SimpleTypeSerializer> SimpleTypeSerializerMap = new Dictionary<Type, SimpleTypeSerializer>()
		{
			{ typeof( int ), s_intToStringSerializer },
			{ typeof( string ), s_stringToStringSerializer },
			{ typeof( float ), s_floatToStringSerializer },
			{ typeof( double ), s_doubleToStringSerializer },
			{ typeof( bool ),  s_boolToStringSerializer }
		};
		

		/// <summary>
		/// Used only to turn dictionary keys, which JSON holds as text, back into their declared
		/// key type.
		/// </summary>
		public static Dictionary<Type,SimpleTypeStringDeserializer> SimpleTypeStringDeserializerMap = new Dictionary<Type, SimpleTypeStringDeserializer>()
		{
			{ typeof( int ), s_intFromStringDeserializer },
			{ typeof( string ), s_stringFromStringDeserializer },
			{ typeof( float ), s_floatFromStringDeserializer },
			{ typeof( double ), s_doubleFromStringDeserializer },
			{ typeof( bool ), s_boolFromStringDeserializer }
		};

		
		
		/// <summary>
		/// Used for simple fields, list and array elements, and dictionary values when reading; a
		/// type found here is read from its node instead of being built as a nested object.
		/// </summary>
		public static Dictionary<Type,SimpleTypeDeserializer> SimpleTypeDeserializerMap = new Dictionary<Type, SimpleTypeDeserializer>()
		{
			{ typeof( int ), s_intFromJSONDeserializer },
			{ typeof( string ), s_stringFromJSONDeserializer },
			{ typeof( float ), s_floatFromJSONDeserializer },
			{ typeof( double ), s_doubleFromJSONDeserializer },
			{ typeof( bool ), s_boolFromJSONDeserializer }
		};
		

		// Serializes an object into a JSON object
		public static string Serialize( object srcObject )
		{
			// ConvertToJSONObject fills this container in place; if srcObject is null it logs and
			// returns null without touching the container, so the text of an empty JSONObject is
			// returned.
			var json = new JSONObject();
			ConvertToJSONObject( json, srcObject );
			
			return json.ToString();
		}
		
		
		// Recurses through all of srcObject's fields finding the ones marked for serialization and puts them in json
		private static JSONObject ConvertToJSONObject( JSONObject containerJson, object srcObject )
		{
			if ( srcObject == null )
			{
				Logger.LogError( LOG_CATEGORY, "srcObject is null, cannot serialize" );
				return null;
			}

			// Passing null asks for a new container, which is how list items and dictionary values
			// get their own node.
			if ( containerJson == null )
				containerJson = new JSONObject();
			
			// Private fields declared in base classes are not returned for the runtime type, so
			// only its own private fields and inherited public or protected ones can be written.
			FieldInfo[] fields = srcObject.GetType().GetFields( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField );
			foreach( var field in fields )
			{
				// Fields without the attribute are skipped, so a type with no marked fields
				// serializes to an empty object.
				if ( field.GetCustomAttributes( typeof( SerializeJSON ), true ).Length == 0 )
					continue;
				
				string fieldName = field.Name;
				var fieldAttribute = field.GetCustomAttributes( typeof( SerializeJSON ), true )[0] as SerializeJSON;
				// A non-empty override replaces the field name as the JSON key; reading applies
				// the same rule, so both directions agree on the key.
				if ( fieldAttribute != null && !string.IsNullOrEmpty( fieldAttribute.FieldNameOverride ) )
					fieldName = fieldAttribute.FieldNameOverride;
				object fieldObject = field.GetValue( srcObject );
				
				// Null fields are omitted entirely, so when read back they hit the missing-key
				// warning and keep their current value.
				if ( fieldObject == null )
					continue;
				
				// Generic fields are limited to List<T> and Dictionary<K,V>; other generic types
				// such as Nullable<int> are logged and skipped.
				if ( field.FieldType.IsGenericType )
				{
					if ( field.FieldType.GetGenericTypeDefinition() == typeof( List<> ) )
					{
						Type[] genericArguments = field.FieldType.GetGenericArguments();
						if ( genericArguments.Length != 1 )
						{
							Logger.LogError( LOG_CATEGORY, "Unable to serialize list '" + fieldName + "' due to presence of multiple generic arguments" );
						}
						else
						{
							// Items are converted by the declared element type, not each item's
							// runtime type, so a List<object> holding ints would be written as
							// empty objects.
							Type genericType = genericArguments[0];
							
							IEnumerable enumerable = ( IEnumerable ) fieldObject;
							
							JSONObject listObject = new JSONObject();
							
							foreach( object item in enumerable )
							{
								// Null items are dropped, so the written list can be shorter than
								// the source list and later indices shift down.
								if ( item == null )
									continue;
								Logger.Log( LOG_CATEGORY, "Serializing List<> item " + item.ToString() );
								if ( SimpleTypeSerializerMap.ContainsKey( genericType ) )
								{
									listObject.Add( SimpleTypeSerializerMap[genericType]( item ) );
								}
								else
								{
									// The item is non-null here, so the call returns a new
									// container rather than null.
									var childObject = ConvertToJSONObject( null, item );
									if ( childObject.type != JSONObject.Type.NULL )
										listObject.Add( childObject );
								}
							}
							
							if ( listObject.type != JSONObject.Type.NULL )
								containerJson.AddField( fieldName, listObject );
						}
					}
					else if ( field.FieldType.GetGenericTypeDefinition() == typeof( Dictionary<,> ) )
					{
						Type[] genericArguments = field.FieldType.GetGenericArguments();
						if ( genericArguments.Length != 2 )
						{
							Logger.LogError( LOG_CATEGORY, "Unable to serialize dictionary '" + fieldName + "' due to presence of multiple generic arguments" );
						}
						else
						{
							// Keys are written with ToString, e.g. int key 5 becomes "5", and are
							// read back through SimpleTypeStringDeserializerMap.
							Type keyType = genericArguments[0];
							
							// Dictionary must have a key type that can be represented as a string
							if ( !SimpleTypeSerializerMap.ContainsKey( keyType ) )
							{
								Logger.LogError( LOG_CATEGORY, "Dictionary " + fieldName + " must use key types that are simple (int, string etc)" );
							}
							else
							{
								IEnumerable enumerable = ( IEnumerable ) fieldObject;

								JSONObject dictionaryObject = new JSONObject();

								foreach( object item in enumerable )
								{
									var key = item.GetType().GetProperty("Key").GetValue(item,null);
									var val = item.GetType().GetProperty("Value").GetValue(item,null);
									if ( val == null )
										continue;
									// Unlike lists, values are matched by their runtime type, so a
									// Dictionary<string, object> holding 3 writes it as text
									// through the int converter.
									if ( SimpleTypeSerializerMap.ContainsKey( val.GetType() ) )
									{
										dictionaryObject.AddField( key.ToString(), SimpleTypeSerializerMap[val.GetType()]( val ) );
									}
									else
									{
										// Nested values are added even when empty, unlike list and
										// array children, which are filtered on the NULL type.
										var childObject = ConvertToJSONObject( null, val );
										dictionaryObject.AddField( key.ToString(), childObject );
									}
								}
								
								containerJson.AddField( fieldName, dictionaryObject );
							}
						}
					}
					else
					{
						Logger.LogError( LOG_CATEGORY, "Field " + fieldName + " is an unsupported type " + field.FieldType.GetGenericTypeDefinition() );
						continue;
					}
				}

				// Not a generic type, but could still be an array
				else if ( field.FieldType.IsArray )
				{
					Array arrayObject = ( Array ) fieldObject;
					
					if ( arrayObject == null )
					{
						Logger.LogError( LOG_CATEGORY, "Unable to serialize array " + field );
					}
					else
					{
						JSONObject listObject = new JSONObject();
						
						Type elementType = field.FieldType.GetElementType();
						
						// Simple element types go straight through the converter element by
						// element; other elements are serialized as nested objects.
						if ( SimpleTypeSerializerMap.ContainsKey( elementType ) )
						{
							for ( int i = 0; i < arrayObject.Length; i++ )
							{
								listObject.Add( SimpleTypeSerializerMap[elementType]( arrayObject.GetValue( i ) ) );
							}
						}
						else
						{
							for ( int i = 0; i < arrayObject.Length; i++ )
							{
								// A null element makes ConvertToJSONObject log and return without
								// touching childObject.
								var childObject = new JSONObject();
								ConvertToJSONObject( childObject, arrayObject.GetValue( i ) );
								
								if ( childObject.type != JSONObject.Type.NULL )
									listObject.Add( childObject );
							}
						}
						
						if ( listObject.type != JSONObject.Type.NULL )
							containerJson.AddField( fieldName, listObject );
					}
				}
				else
				{
					// Any other type missing from the map, including enums and primitives such as
					// long, is treated as a nested object and only its marked fields are written.
					SimpleTypeSerializer simpleTypeSerializer = null;
					
					if ( SimpleTypeSerializerMap.TryGetValue( field.FieldType, out simpleTypeSerializer ) )
					{
						// This is a simple type!
						string stringValue = simpleTypeSerializer( fieldObject );
						containerJson.AddField( fieldName, stringValue );
					}
					
					else
					{
						// This is a class
						var childJson = new JSONObject();
						ConvertToJSONObject( childJson, field.GetValue( srcObject ) );
					
						if ( childJson.type != JSONObject.Type.NULL )
							containerJson.AddField( fieldName, childJson );
					}
				}
				
			}
			
			// The same container that was passed in, or the new one made for a null argument.
			return containerJson;
		}
		
		
		// Recurses through all of json's keys, populating the fields of srcObject
		public static void Deserialize( JSONObject json, object srcObject )
		{
			// Fields are populated first, so OnPostDeserialize sees the finished object even when
			// some fields were skipped with warnings.
			ConvertFromJSONObject( json, srcObject );
			
			var srcDeserializable = srcObject as IJSONDeserializable;
			if ( srcObject != null && srcObject is IJSONDeserializable )
				srcDeserializable.OnPostDeserialize();
		}
		
		
		// Recurses through all of json's keys, populating the fields of srcObject
		private static void ConvertFromJSONObject( JSONObject json, object srcObject )
		{
			if ( srcObject == null )
			{
				Logger.LogError( LOG_CATEGORY, "srcObject is NULL, cannot convert from supplied JSON object " + json.ToString() );
				return;
			}
			
			if ( json == null )
			{
				Logger.LogError( LOG_CATEGORY, "JSON is NULL, cannot convert to supplied object " + srcObject.GetType().Name );
				return;
			}
			
			// Uses the same field set and key naming as serialization, so a key written by
			// Serialize maps back to the same field.
			FieldInfo[] fields = srcObject.GetType().GetFields( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField );
			
			foreach( var field in fields )
			{
				var attributes = field.GetCustomAttributes( typeof( SerializeJSON ), true );

				if ( attributes.Length == 0 )
					continue;
				
				var attribute = attributes[0] as SerializeJSON;
				
				string keyName = field.Name;
				
				if ( !string.IsNullOrEmpty( attribute.FieldNameOverride ) )
					keyName = attribute.FieldNameOverride;
				
				// The mapping between serialized keys and object variables are determined by the key in the attribute
				// or, if it's not specified - from the field name
				
				// Does the serialized object contain this key?
				JSONObject valueJson = json[keyName];
				// A missing key leaves the field untouched rather than resetting it, so values
				// already set on the passed object survive.
				if ( valueJson == null )
				{
					Logger.LogWarning( LOG_CATEGORY, "Unable to locate parameter " + keyName + " in source object" );
					continue;
				}
				
				// KEY FOUND - Deserialize
				
				if ( field.FieldType.IsGenericType )
				{
					// A new list of the declared type replaces whatever the field held; items are
					// converted when the element type is in SimpleTypeDeserializerMap, otherwise
					// built with Activator.CreateInstance, which needs a parameterless
					// constructor.
					if ( field.FieldType.GetGenericTypeDefinition() == typeof( List<> ) )
					{
						Logger.Log( LOG_CATEGORY, "Deserializing generic list '" + field.Name + "' with " + valueJson.list.Count + " items" );
						Type genericType = field.FieldType.GetGenericArguments()[0];
						
						var listType = typeof( List<> ).MakeGenericType( new[] { genericType } );
						
						SimpleTypeDeserializer simpleTypeDeserializer = null;
						SimpleTypeDeserializerMap.TryGetValue( genericType, out simpleTypeDeserializer );
						
						IList listObject = Activator.CreateInstance( listType ) as IList;
						
						for ( int i = 0; i < valueJson.list.Count; i++ )
						{
							if ( simpleTypeDeserializer != null )
							{
								listObject.Add( simpleTypeDeserializer( valueJson.list[i] ) );
							}
							else
							{
								var itemObject = Activator.CreateInstance( genericType );
								ConvertFromJSONObject( valueJson[i], itemObject );
								
								listObject.Add( itemObject );
							}
						}
						
						field.SetValue( srcObject, listObject );
					}
					else if ( field.FieldType.GetGenericTypeDefinition() == typeof( Dictionary<,> ) )
					{
						Logger.Log( LOG_CATEGORY, "Deserializing generic dictionary '" + field.Name + "'" );

						Type keyType = field.FieldType.GetGenericArguments()[0];
						Type valueType = field.FieldType.GetGenericArguments()[1];

						var dictionaryType = typeof( Dictionary<,> ).MakeGenericType( field.FieldType.GetGenericArguments() );

						SimpleTypeDeserializer simpleTypeDeserializer = null;
						SimpleTypeDeserializerMap.TryGetValue( valueType, out simpleTypeDeserializer );
											
						IDictionary dictionaryObject = Activator.CreateInstance( dictionaryType ) as IDictionary;
						
						// A node with no keys skips the field before assignment, so it keeps its
						// previous dictionary rather than receiving an empty one.
						if (valueJson.keys == null)
						{
							Logger.Log(LOG_CATEGORY, "No keys to deserialize, skipping");
							continue;
						}
						
						for ( int i = 0; i < valueJson.keys.Count; i++ )
						{
							var key = valueJson.keys[i];
							Logger.Log( LOG_CATEGORY, "Deserializing key " + key + " (index " + i + ")" );
							var val = valueJson[key];
							
							// Key text is parsed by the key type's string converter; a key type
							// missing from that map makes the indexer throw KeyNotFoundException,
							// and two texts that parse to the same key, e.g. "1" and "01" for int,
							// make Add throw.
							var descKey = SimpleTypeStringDeserializerMap[keyType]( key );
							
							if ( simpleTypeDeserializer != null )
							{
								dictionaryObject.Add( descKey, simpleTypeDeserializer( val ) );
								Logger.Log( LOG_CATEGORY, "Deserialized simple type " + valueType.Name );
							}
							else
							{
								var valObject = Activator.CreateInstance( valueType );
								ConvertFromJSONObject( val, valObject );
								dictionaryObject.Add( descKey, valObject );
								Logger.Log( LOG_CATEGORY, "Deserialized type " + valueType.Name );
							}
						}
						
						field.SetValue( srcObject, dictionaryObject );
					}
				}

				// Not a generic type, but could still be an array
				else if ( field.FieldType.IsArray )
				{
					if ( !IsValidType( field ) )
					{
						Logger.LogWarning( LOG_CATEGORY, "Unable to deserialze parameter " + field.Name + " type is invalid" );
						continue;
					}
					
					// The array is sized from the node's list, e.g. three JSON items give a new
					// length-3 array that replaces the field.
					int arrayLength = valueJson.list.Count;
					Logger.Log( LOG_CATEGORY, "Deserializing array '" + field.Name + "' with " + arrayLength + " items" );
							
					SimpleTypeDeserializer simpleTypeDeserializer = null;
					SimpleTypeDeserializerMap.TryGetValue( field.FieldType.GetElementType(), out simpleTypeDeserializer );
					
					Array arrayObject = Array.CreateInstance( field.FieldType.GetElementType(), arrayLength );
					
					for ( int i = 0; i < arrayLength; i++ )
					{
						var itemValue = valueJson.list[i];
						// A null entry leaves that slot at its default, such as 0 for int[] or
						// null for a class element.
						if ( itemValue == null )
						{
							Logger.LogWarning( LOG_CATEGORY, "No JSON available to deserialize '" + field.Name + "'" );
							continue;
						}
						
						if ( simpleTypeDeserializer != null )
						{
							object simpleObject = simpleTypeDeserializer( itemValue );
							arrayObject.SetValue( simpleObject , i );
						}
						else
						{
							object complexObject = Activator.CreateInstance( field.FieldType.GetElementType() );
							ConvertFromJSONObject( itemValue, complexObject );
							arrayObject.SetValue( complexObject, i );
						}
					}
					
					field.SetValue( srcObject, arrayObject );
				}
				else
				{
					// Is this a simple type?
					SimpleTypeDeserializer jsonTypeDeserializer = null;
					
					if ( SimpleTypeDeserializerMap.TryGetValue( field.FieldType, out jsonTypeDeserializer ) )
					{
						// This is a simple type!						
						Logger.Log( LOG_CATEGORY, "Deserializing simple type '" + field.Name + "' from json '" + valueJson.ToString() + "'" );

						if ( valueJson == null )
						{
							Logger.LogError( LOG_CATEGORY, "Field JSON is null" );
						}
						else
						{
							object simpleObject = jsonTypeDeserializer( valueJson );
						
							// When the converter returns null the field keeps its current value.
							if ( simpleObject != null )
								field.SetValue( srcObject, simpleObject );
						}
					}
					
					// Else this is a complex object
					else
					{
						Logger.Log( LOG_CATEGORY, "Deserializing child object parameter '" + field.Name + "'" );
						
						// This is an object!
						object fieldObject = Activator.CreateInstance( field.FieldType );
							
						if ( fieldObject != null )
						{
							ConvertFromJSONObject( valueJson, fieldObject );
							field.SetValue( srcObject, fieldObject );
						}
					}
				}
			}
		}
		
		
		// Returns true if the field type can be used
		private static bool IsValidType( FieldInfo fieldInfo )
		{
			if ( SimpleTypeSerializerMap.ContainsKey( fieldInfo.FieldType ) )
				return true;
			
			if ( fieldInfo.FieldType.IsArray && SimpleTypeSerializerMap.ContainsKey( fieldInfo.FieldType.GetElementType() ) )
				return true;
			
			if ( fieldInfo.FieldType.IsArray )
				return true;
			
			return false;
		}
	}
}

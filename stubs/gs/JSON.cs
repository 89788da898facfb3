// Stand-in for the maker's gs game-services SDK (gs.data.JSON): JSON text to and from
// Dictionary<string,object> / List<object> trees (integers as long, other numbers as double),
// done with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace gs.data
{
	public static class JSON
	{
		/// <summary>Parses JSON text; null when the text is empty or not JSON.</summary>
		public static object Parse(string text)
		{
			if (string.IsNullOrEmpty(text)) return null;
			try
			{
				using (var reader = new JsonTextReader(new StringReader(text)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					if (!reader.Read()) return null;
					var value = ReadValue(reader);
					while (reader.Read())
					{
						if (reader.TokenType != JsonToken.Comment) throw new JsonReaderException("Unexpected content after the JSON value");
					}
					return value;
				}
			}
			catch (JsonException e)
			{
				LoggerFactory.GetLogger("gs.data.JSON").Warn("Can't parse JSON: {0}", e.Message);
				return null;
			}
		}

		/// <summary>Parses JSON text and reads it as T (default when it can't).</summary>
		public static T Parse<T>(string text)
		{
			return Data.Opt<T>(Parse(text), null, default(T));
		}

		private static object ReadValue(JsonTextReader reader)
		{
			while (reader.TokenType == JsonToken.Comment) reader.Read();
			switch (reader.TokenType)
			{
				case JsonToken.StartObject:
					var map = new Dictionary<string, object>();
					while (reader.Read() && reader.TokenType != JsonToken.EndObject)
					{
						if (reader.TokenType == JsonToken.Comment) continue;
						var key = (string)reader.Value;
						reader.Read();
						map[key] = ReadValue(reader);
					}
					return map;
				case JsonToken.StartArray:
					var list = new List<object>();
					while (reader.Read() && reader.TokenType != JsonToken.EndArray)
					{
						if (reader.TokenType == JsonToken.Comment) continue;
						list.Add(ReadValue(reader));
					}
					return list;
				case JsonToken.Integer:
					return reader.Value is long ? reader.Value : (object)Convert.ToDouble(reader.Value);
				case JsonToken.Float:
					return Convert.ToDouble(reader.Value);
				case JsonToken.String:
				case JsonToken.Boolean:
					return reader.Value;
				case JsonToken.Null:
				case JsonToken.Undefined:
					return null;
				default:
					throw new JsonReaderException("Unexpected token " + reader.TokenType);
			}
		}

		public static string Stringify(object value)
		{
			return Stringify(value, Formatting.None);
		}

		public static string Stringify(object value, Formatting formatting)
		{
			return JsonConvert.SerializeObject(value, formatting);
		}
	}
}

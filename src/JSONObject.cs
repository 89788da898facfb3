/*
 * Holds a JSON value as a tree of nodes, where each node's type field selects which data fields
 * are in use. Trees are built by hand through Add, AddField and SetField, or from text by a
 * recursive-descent parser, and written back as compact or indented text. Parse and ParseString
 * share one index passed by ref; each advances it past what it consumed and reports malformed
 * structure with FormatException. Write walks the tree recursively, and a depth of -1 means
 * compact output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// A JSON value as a tree (used by the debug console, Environment and Core.JSON.JSONSerializer): an object keeps
/// its field names in <see cref="keys"/> and the values in <see cref="list"/>, an array its items in <see cref="list"/>.
/// Parsed from text by the string constructor, written back by ToString.
/// </summary>
public class JSONObject
{
    /// <summary>
    /// NULL is the default, so a fresh node writes as null; the first Add or AddField turns it into
    /// an array or an object.
    /// </summary>
    public enum Type
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    public Type type = Type.NULL;
    /// <summary>
    /// Holds the children of an ARRAY or OBJECT. For an OBJECT, list[i] is the value of the field
    /// named keys[i], so the two lists must keep the same length and order.
    /// </summary>
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    /// <summary>
    /// Every number is stored as a single-precision float, so 16777217 reads back as 16777216.
    /// </summary>
    public float n;
    public bool b;

    public JSONObject()
    {
    }

    /// <summary>
    /// Empty or null text leaves a NULL node. Otherwise the value parsed from the start of the text
    /// is copied in, and a FormatException from malformed text escapes the constructor.
    /// </summary>
    public JSONObject(string json, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        int index = 0;
        JSONObject parsed = Parse(json, ref index);
        // CopyFrom takes over the parsed node's lists rather than copying them.
        CopyFrom(parsed);
    }

    public JSONObject(JSONObject[] objects)
    {
        type = Type.ARRAY;
        // The list is new, but it holds the same child nodes as the array.
        list = new List<JSONObject>(objects);
    }

    public static JSONObject CreateStringObject(string value)
    {
        // A null string makes a NULL node, which writes as null rather than as an empty string.
        return new JSONObject { type = value == null ? Type.NULL : Type.STRING, str = value };
    }

    public static JSONObject Create(float value)
    {
        return new JSONObject { type = Type.NUMBER, n = value };
    }

    public static JSONObject Create(bool value)
    {
        return new JSONObject { type = Type.BOOL, b = value };
    }

    public int Count
    {
        get { return list != null ? list.Count : 0; }
    }

    public JSONObject this[int index]
    {
        // Returns null for an index out of range, or for a node with no list, instead of throwing.
        get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
    }

    public JSONObject this[string name]
    {
        get { return GetField(name); }
    }

    public bool HasField(string name)
    {
        return keys != null && keys.Contains(name);
    }

    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT || keys == null)
        {
            return null;
        }

        int index = keys.IndexOf(name);
        // With repeated names, IndexOf returns the first field. Because keys and list share
        // indices, the key's position is also the value's position.
        return index >= 0 ? list[index] : null;
    }

    public void Add(JSONObject value)
    {
        if (type == Type.NULL)
        {
            type = Type.ARRAY;
            list = new List<JSONObject>();
        }

        // A null value is stored as a NULL node, so every list entry can be written.
        list.Add(value ?? new JSONObject());
    }

    public void Add(string value)
    {
        Add(CreateStringObject(value));
    }

    public void AddField(string name, JSONObject value)
    {
        if (type == Type.NULL)
        {
            type = Type.OBJECT;
            list = new List<JSONObject>();
            keys = new List<string>();
        }

        if (keys == null)
        {
            keys = new List<string>();
        }

        // Names are appended without checking for an existing field, so AddField can create
        // duplicates; SetField replaces instead.
        keys.Add(name);
        list.Add(value ?? new JSONObject());
    }

    public void AddField(string name, string value)
    {
        AddField(name, CreateStringObject(value));
    }

    public void AddField(string name, float value)
    {
        AddField(name, Create(value));
    }

    public void AddField(string name, bool value)
    {
        AddField(name, Create(value));
    }

    /// <summary>Sets a field of this object, replacing any value it had.</summary>
    public void SetField(string name, JSONObject value)
    {
        // Only the first field with this name is replaced. When there is none, or the node is not
        // an object, the call falls through to AddField, which turns a NULL node into an object.
        int index = keys != null && type == Type.OBJECT ? keys.IndexOf(name) : -1;

        if (index >= 0)
        {
            list[index] = value ?? new JSONObject();
        }
        else
        {
            AddField(name, value);
        }
    }

    public override string ToString()
    {
        return ToString(false);
    }

    /// <summary>The JSON text; <paramref name="pretty"/> puts each field and item on its own indented line.</summary>
    public string ToString(bool pretty)
    {
        StringBuilder builder = new StringBuilder();
        // Depth 0 starts indented output at the outer level, while -1 selects compact output;
        // negative depths stay negative through the recursion.
        Write(builder, pretty ? 0 : -1);
        return builder.ToString();
    }

    private void CopyFrom(JSONObject other)
    {
        type = other.type;
        list = other.list;
        keys = other.keys;
        str = other.str;
        n = other.n;
        b = other.b;
    }

    private void Write(StringBuilder builder, int depth)
    {
        switch (type)
        {
            case Type.STRING:
                WriteString(builder, str);
                break;
            case Type.NUMBER:
                // The "R" format with the invariant culture gives a round-trip float with a dot as
                // the decimal separator, so 0.5 writes as 0.5 in every locale.
                builder.Append(n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL:
                builder.Append(b ? "true" : "false");
                break;
            case Type.ARRAY:
                builder.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    NewItem(builder, i, depth);
                    // Children are written one indentation level deeper, or stay compact when
                    // depth is negative.
                    list[i].Write(builder, depth < 0 ? depth : depth + 1);
                }
                // Closes on a new line at the node's own depth, except for an empty list, so []
                // and {} stay on one line.
                NewLine(builder, list.Count, depth);
                builder.Append(']');
                break;
            case Type.OBJECT:
                builder.Append('{');
                for (int i = 0; i < list.Count; i++)
                {
                    NewItem(builder, i, depth);
                    WriteString(builder, keys[i]);
                    // In pretty mode {"a":1} comes out as {, then a new line indented two spaces
                    // holding "a": 1, then a new line and }. Compact output writes "a":1 with no
                    // space.
                    builder.Append(depth < 0 ? ":" : ": ");
                    list[i].Write(builder, depth < 0 ? depth : depth + 1);
                }
                NewLine(builder, list.Count, depth);
                builder.Append('}');
                break;
            default:
                builder.Append("null");
                break;
        }
    }

    private static void NewItem(StringBuilder builder, int index, int depth)
    {
        // Every item after the first is preceded by a comma. In pretty mode each item then starts
        // on a new line indented one level deeper than its container.
        if (index > 0)
        {
            builder.Append(',');
        }

        NewLine(builder, 1, depth < 0 ? depth : depth + 1);
    }

    private static void NewLine(StringBuilder builder, int count, int depth)
    {
        if (depth >= 0 && count > 0)
        {
            builder.Append('\n').Append(' ', depth * 2);
        }
    }

    private static void WriteString(StringBuilder builder, string value)
    {
        builder.Append('"');
        foreach (char c in value)
        {
            switch (c)
            {
                case '"': builder.Append("\\\""); break;
                case '\\': builder.Append("\\\\"); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\t': builder.Append("\\t"); break;
                default:
                    if (c < ' ')
                    {
                        builder.AppendFormat("\\u{0:x4}", (int)c);
                    }
                    else
                    {
                        builder.Append(c);
                    }
                    break;
            }
        }
        builder.Append('"');
    }

    private static JSONObject Parse(string json, ref int index)
    {
        // Reads one value starting at index, after skipping whitespace, and picks the branch by
        // its first character. It leaves index just past the value.
        SkipWhitespace(json, ref index);

        if (index >= json.Length)
        {
            throw new FormatException("Unexpected end of JSON text");
        }

        char c = json[index];

        if (c == '{')
        {
            JSONObject obj = new JSONObject { type = Type.OBJECT, list = new List<JSONObject>(), keys = new List<string>() };
            index++;
            SkipWhitespace(json, ref index);

            if (index < json.Length && json[index] == '}')
            {
                index++;
                return obj;
            }

            // Each field is a quoted key, a colon and a value. After a value, a comma loops to the
            // next field and anything else must be the closing brace. So a trailing comma, as in
            // {"a":1,}, fails where the next key's quote is expected.
            while (true)
            {
                SkipWhitespace(json, ref index);
                string key = ParseString(json, ref index);
                SkipWhitespace(json, ref index);
                Expect(json, ref index, ':');
                obj.keys.Add(key);
                obj.list.Add(Parse(json, ref index));
                SkipWhitespace(json, ref index);

                if (index < json.Length && json[index] == ',')
                {
                    index++;
                    continue;
                }

                Expect(json, ref index, '}');
                return obj;
            }
        }

        if (c == '[')
        {
            JSONObject array = new JSONObject { type = Type.ARRAY, list = new List<JSONObject>() };
            index++;
            SkipWhitespace(json, ref index);

            if (index < json.Length && json[index] == ']')
            {
                index++;
                return array;
            }

            // Items use the same loop. In [1,] the value after the comma starts with ], which no
            // branch accepts, so the number branch throws.
            while (true)
            {
                array.list.Add(Parse(json, ref index));
                SkipWhitespace(json, ref index);

                if (index < json.Length && json[index] == ',')
                {
                    index++;
                    continue;
                }

                Expect(json, ref index, ']');
                return array;
            }
        }

        if (c == '"')
        {
            return CreateStringObject(ParseString(json, ref index));
        }

        // Literals are matched case-sensitively by ordinal comparison, so True or NULL fall
        // through to the number branch and throw.
        if (string.CompareOrdinal(json, index, "true", 0, 4) == 0)
        {
            index += 4;
            return Create(true);
        }

        if (string.CompareOrdinal(json, index, "false", 0, 5) == 0)
        {
            index += 5;
            return Create(false);
        }

        if (string.CompareOrdinal(json, index, "null", 0, 4) == 0)
        {
            index += 4;
            return new JSONObject();
        }

        int start = index;
        // Anything else is read as a number: the run of sign, digit, dot and exponent characters
        // is cut out and parsed with the invariant culture. For example, "12.5e1," yields 125 and
        // stops at the comma, while a bare word gives an empty run and throws.
        while (index < json.Length && "+-0123456789.eE".IndexOf(json[index]) >= 0)
        {
            index++;
        }

        float number;
        if (index == start || !float.TryParse(json.Substring(start, index - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        {
            throw new FormatException(string.Format("Invalid JSON value at {0}", start));
        }

        return Create(number);
    }

    private static string ParseString(string json, ref int index)
    {
        Expect(json, ref index, '"');
        StringBuilder builder = new StringBuilder();

        while (index < json.Length)
        {
            char c = json[index++];

            if (c == '"')
            {
                return builder.ToString();
            }

            // A backslash escapes the next character; \", \\ and \/ fall to the default case and
            // add the character itself.
            if (c == '\\' && index < json.Length)
            {
                char escaped = json[index++];
                switch (escaped)
                {
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'u':
                        builder.Append((char)int.Parse(json.Substring(index, 4), NumberStyles.HexNumber));
                        index += 4;
                        break;
                    default: builder.Append(escaped); break;
                }
            }
            else
            {
                builder.Append(c);
            }
        }

        // Reached when the text ends before a closing quote, including after a lone backslash at
        // the very end.
        throw new FormatException("Unterminated JSON string");
    }

    private static void SkipWhitespace(string json, ref int index)
    {
        while (index < json.Length && char.IsWhiteSpace(json[index]))
        {
            index++;
        }
    }

    private static void Expect(string json, ref int index, char expected)
    {
        if (index >= json.Length || json[index] != expected)
        {
            throw new FormatException(string.Format("Expected '{0}' at {1} in JSON text", expected, index));
        }

        index++;
    }
}

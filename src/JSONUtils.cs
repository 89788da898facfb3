/*
 * Reads typed values out of a JSONObject tree by field name or dotted path, and writes string,
 * bool or node values into a field. Each typed read first finds the node through Json, then
 * converts it by the node's type. A missing node, or a type the read does not convert, gives the
 * caller's default.
 */
using System.Globalization;

/// <summary>
/// Typed reads and writes of JSONObject values by path. A path is a field name, or field names joined by
/// dots to reach into nested objects; a missing or unreadable value gives the default.
/// </summary>
public static class JSONUtils
{
    public static JSONObject Json(JSONObject json, string path)
    {
        if (json == null || string.IsNullOrEmpty(path))
        {
            return null;
        }

        // The whole path is first tried as one field name, so a key that itself contains dots,
        // such as "a.b", wins over the nested lookup.
        JSONObject value = json.GetField(path);
        if (value != null)
        {
            return value;
        }

        JSONObject current = json;
        // Each dotted segment steps one object deeper, and a missing step makes the rest null. For
        // example, in {"a":{"b":2}} the path "a.b" finds 2.
        foreach (string name in path.Split('.'))
        {
            current = current != null ? current.GetField(name) : null;
        }

        return current;
    }

    public static string String(JSONObject json, string path, string defaultValue)
    {
        JSONObject value = Json(json, path);

        if (value == null || value.type == JSONObject.Type.NULL)
        {
            return defaultValue;
        }

        // Non-string values come back as compact JSON text, so the number 3 gives "3" and an
        // object gives its {...} text.
        return value.type == JSONObject.Type.STRING ? value.str : value.ToString();
    }

    public static int Integer(JSONObject json, string path, int defaultValue)
    {
        JSONObject value = Json(json, path);
        int result;

        if (value == null)
        {
            return defaultValue;
        }

        switch (value.type)
        {
            case JSONObject.Type.NUMBER:
                // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
                return (int)value.n;
            case JSONObject.Type.BOOL:
                return value.b ? 1 : 0;
            case JSONObject.Type.STRING:
                float parsed;
                // Text is tried as an integer first and then as a float. So "7" gives 7, "2.9"
                // gives 2, and "abc" gives the default.
                if (int.TryParse(value.str, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }
                return float.TryParse(value.str, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? (int)parsed : defaultValue;
            default:
                return defaultValue;
        }
    }

    public static float Float(JSONObject json, string path, float defaultValue)
    {
        JSONObject value = Json(json, path);
        float result;

        if (value == null)
        {
            return defaultValue;
        }

        switch (value.type)
        {
            case JSONObject.Type.NUMBER:
                return value.n;
            case JSONObject.Type.BOOL:
                return value.b ? 1f : 0f;
            case JSONObject.Type.STRING:
                return float.TryParse(value.str, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
            default:
                return defaultValue;
        }
    }

    public static bool Boolean(JSONObject json, string path, bool defaultValue)
    {
        JSONObject value = Json(json, path);
        bool result;

        if (value == null)
        {
            return defaultValue;
        }

        switch (value.type)
        {
            case JSONObject.Type.BOOL:
                return value.b;
            case JSONObject.Type.NUMBER:
                return value.n != 0f;
            case JSONObject.Type.STRING:
                // bool.TryParse accepts only true or false, in any case, so "1" or "yes" give the
                // default.
                return bool.TryParse(value.str, out result) ? result : defaultValue;
            default:
                return defaultValue;
        }
    }

    /// <summary>Sets the field <paramref name="name"/> of <paramref name="json"/> and returns the value set.</summary>
    public static JSONObject Set(JSONObject json, string name, string value)
    {
        return Set(json, name, JSONObject.CreateStringObject(value));
    }

    public static JSONObject Set(JSONObject json, string name, bool value)
    {
        return Set(json, name, JSONObject.Create(value));
    }

    public static JSONObject Set(JSONObject json, string name, JSONObject value)
    {
        // The name is a single field name, not a dotted path. An existing field is replaced;
        // otherwise a new one is added.
        json.SetField(name, value);
        return value;
    }
}

// Replacement for MiniJSON (MiniJSON.Json), written for the stand-in build: parsing is handed to Newtonsoft.Json and the result converted to MiniJSON's plain types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        // Objects -> Dictionary<string, object>, arrays -> List<object>, integers -> long, other numbers -> double,
        // strings, bools and null. Null, empty or invalid input gives null.
        public static object Deserialize(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    reader.DateParseHandling = DateParseHandling.None;
                    JToken token = JToken.ReadFrom(reader);
                    while (reader.Read())
                    {
                        if (reader.TokenType != JsonToken.Comment)
                        {
                            // Trailing content other than comments makes the whole result null
                            // here, whereas MiniJSON stops after the first value and ignores the
                            // rest of the text.
                            return null; // trailing content
                        }
                    }
                    return Convert(token);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JProperty p in ((JObject)token).Properties())
                    {
                        dict[p.Name] = Convert(p.Value);
                    }
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(Convert(item));
                    }
                    return list;
                case JTokenType.Integer:
                    object v = ((JValue)token).Value;
                    return v is long ? v : System.Convert.ToDouble(v, CultureInfo.InvariantCulture); // beyond long range
                case JTokenType.Float:
                    return System.Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                case JTokenType.Boolean:
                    return (bool)((JValue)token).Value;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value?.ToString();
            }
        }

        // IDictionary -> object, IList -> array, strings, bools, numbers (floating point always with a '.' or an
        // exponent, culture-invariant), null; anything else is written as its ToString() string.
        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object value)
        {
            switch (value)
            {
                case null:
                    sb.Append("null");
                    break;
                case string s:
                    WriteString(sb, s);
                    break;
                case bool b:
                    sb.Append(b ? "true" : "false");
                    break;
                case IDictionary dict:
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry e in dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteString(sb, e.Key.ToString());
                        sb.Append(':');
                        Write(sb, e.Value);
                    }
                    sb.Append('}');
                    break;
                case IList list:
                    sb.Append('[');
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        Write(sb, list[i]);
                    }
                    sb.Append(']');
                    break;
                case float _: case double _:
                    WriteFloating(sb, ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
                    break;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _:
                    sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
                    break;
                default:
                    // A decimal reaches this default case and is written as a quoted string,
                    // whereas MiniJSON writes a decimal as a number.
                    WriteString(sb, value.ToString());
                    break;
            }
        }

        static void WriteFloating(StringBuilder sb, string text)
        {
            if (text == "NaN" || text.Contains("Infinity"))
            {
                // NaN and infinities become null here, whereas MiniJSON appends their R-format
                // text as it is.
                sb.Append("null"); // not representable in JSON
                return;
            }
            sb.Append(text);
            if (text.IndexOf('.') < 0 && text.IndexOf('E') < 0)
            {
                // A whole float such as 3 is written as 3.0 here, whereas MiniJSON writes the bare
                // R-format text, 3.
                sb.Append(".0");
            }
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }
    }
}

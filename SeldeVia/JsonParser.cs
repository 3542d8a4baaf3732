using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using Serilog;

namespace SeldeVia
{
    /// <summary>
    /// Reads JSON text into the Json* types and writes them back in mini form (no white-space).
    /// Reading goes through System.Text.Json; numbers keep the text they were read from.
    /// </summary>
    public static class JsonParser
    {
        private static readonly JsonDocumentOptions _options = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip
        };

        /// <summary>
        /// Any JSON value. Empty or invalid text gives null.
        /// </summary>
        public static IJsonType ParseJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            try
            {
                using (var doc = JsonDocument.Parse(json, _options))
                {
                    return convert(doc.RootElement);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "JsonParser.ParseJson");
                return null;
            }
        }

        /// <summary>
        /// A JSON object. Text that is empty, invalid or holds another kind of value gives null.
        /// </summary>
        public static JsonObject ParseString(string json)
        {
            return ParseJson(json) as JsonObject;
        }

        public static string SaveString(IJsonType json)
        {
            if (json == null)
            {
                return string.Empty;
            }
            var writer = new JsonWriter();
            json.Write(writer);
            return writer.ToString();
        }

        private static IJsonType convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JsonObject();
                    foreach (var property in element.EnumerateObject())
                    {
                        // A repeated name keeps the last value.
                        obj[property.Name] = convert(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    var array = new JsonArray();
                    foreach (var item in element.EnumerateArray())
                    {
                        array.Add(convert(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return new JsonString(element.GetString());
                case JsonValueKind.Number:
                    var text = element.GetRawText();
                    double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value);
                    return new JsonNumber(value, text);
                case JsonValueKind.True:
                    return JsonBoolean.True;
                case JsonValueKind.False:
                    return JsonBoolean.False;
                default:
                    return JsonNull.Null;
            }
        }
    }

    /// <summary>
    /// Receives the parts of a JSON text in order; separators are the writer's concern.
    /// </summary>
    public interface IJsonWriter
    {
        void WriteBeginObject();
        void WriteEndObject();
        void WriteBeginArray();
        void WriteEndArray();
        void WriteName(string name);
        /// <summary>
        /// A string value, quoted and escaped; null writes null.
        /// </summary>
        void WriteValue(string value);
        /// <summary>
        /// A number, true, false or null, written as given.
        /// </summary>
        void WriteRawValue(string value);
    }

    internal sealed class JsonWriter : IJsonWriter
    {
        private readonly StringBuilder _text = new StringBuilder();
        // One entry per open object or array: true until its first member is written.
        private readonly Stack<bool> _first = new Stack<bool>();
        private bool _afterName;

        public void WriteBeginObject()
        {
            beforeValue();
            _text.Append('{');
            _first.Push(true);
        }

        public void WriteEndObject()
        {
            _first.Pop();
            _text.Append('}');
        }

        public void WriteBeginArray()
        {
            beforeValue();
            _text.Append('[');
            _first.Push(true);
        }

        public void WriteEndArray()
        {
            _first.Pop();
            _text.Append(']');
        }

        public void WriteName(string name)
        {
            beforeValue();
            writeString(name ?? string.Empty);
            _text.Append(':');
            _afterName = true;
        }

        public void WriteValue(string value)
        {
            beforeValue();
            if (value == null)
            {
                _text.Append("null");
            }
            else
            {
                writeString(value);
            }
        }

        public void WriteRawValue(string value)
        {
            beforeValue();
            _text.Append(value);
        }

        public override string ToString()
        {
            return _text.ToString();
        }

        private void beforeValue()
        {
            if (_afterName)
            {
                _afterName = false;
                return;
            }
            if (_first.Count > 0)
            {
                if (_first.Pop())
                {
                    _first.Push(false);
                }
                else
                {
                    _first.Push(false);
                    _text.Append(',');
                }
            }
        }

        private void writeString(string value)
        {
            _text.Append('"');
            foreach (var c in value)
            {
                switch (c)
                {
                    case '"': _text.Append("\\\""); break;
                    case '\\': _text.Append("\\\\"); break;
                    case '\b': _text.Append("\\b"); break;
                    case '\f': _text.Append("\\f"); break;
                    case '\n': _text.Append("\\n"); break;
                    case '\r': _text.Append("\\r"); break;
                    case '\t': _text.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            _text.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            _text.Append(c);
                        }
                        break;
                }
            }
            _text.Append('"');
        }
    }
}

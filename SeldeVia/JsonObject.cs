using System;
using System.Collections.Generic;

namespace SeldeVia
{
    /// <summary>
    /// A JSON object: names in the order they were added, each with its value. Adding a name that
    /// is already there replaces its value; a null value is stored as JsonNull.
    /// </summary>
    public class JsonObject : OrderedDictionary<string, IJsonType>, IJsonType
    {
        public JsonTypeCode JsonTypeCode => JsonTypeCode.Object;

        public new IJsonType this[string key]
        {
            get => base[key];
            set => base[key] = value ?? JsonNull.Null;
        }

        public new void Add(string key, IJsonType value)
        {
            this[key] = value;
        }

        public void Add(string key, string value)
        {
            this[key] = value == null ? null : new JsonString(value);
        }

        public void Add(string key, long value)
        {
            this[key] = new JsonNumber(value);
        }

        public void Add(string key, double value)
        {
            this[key] = new JsonNumber(value);
        }

        public void Add(string key, bool value)
        {
            this[key] = value ? JsonBoolean.True : JsonBoolean.False;
        }

        public void Write(IJsonWriter writer)
        {
            writer.WriteBeginObject();
            foreach (var item in this)
            {
                writer.WriteName(item.Key);
                (item.Value ?? JsonNull.Null).Write(writer);
            }
            writer.WriteEndObject();
        }

        public override string ToString()
        {
            return JsonParser.SaveString(this);
        }
    }

    public interface IJsonArray : IJsonType, IList<IJsonType>
    {
    }

    public class JsonArray : List<IJsonType>, IJsonArray
    {
        public JsonTypeCode JsonTypeCode => JsonTypeCode.Array;

        public void Write(IJsonWriter writer)
        {
            writer.WriteBeginArray();
            foreach (var item in this)
            {
                (item ?? JsonNull.Null).Write(writer);
            }
            writer.WriteEndArray();
        }

        public override string ToString()
        {
            return JsonParser.SaveString(this);
        }
    }
}

using System;
using System.Globalization;

namespace SeldeVia
{
    public sealed class JsonNumber : IJsonNumber
    {
        // The text the number was read from, so that it is written back unchanged (long ids keep
        // every digit).
        private readonly string _text;

        public JsonNumber(double value)
        {
            Value = value;
        }

        public JsonNumber(long value)
        {
            Value = value;
            _text = value.ToString(CultureInfo.InvariantCulture);
        }

        internal JsonNumber(double value, string text)
        {
            Value = value;
            _text = text;
        }

        public double Value { get; }

        public JsonTypeCode JsonTypeCode => JsonTypeCode.Number;

        public static explicit operator JsonNumber(double value)
        {
            return new JsonNumber(value);
        }

        /// <summary>
        /// Numbers compare by value; a null equals only null.
        /// </summary>
        public static bool operator ==(JsonNumber left, JsonNumber right)
        {
            return ReferenceEquals(left, right) || (left is not null && left.Equals(right));
        }

        public static bool operator !=(JsonNumber left, JsonNumber right)
        {
            return !(left == right);
        }

        public void Write(IJsonWriter writer)
        {
            // JSON has no NaN or infinity.
            writer.WriteRawValue(double.IsFinite(Value) ? ToString() : "null");
        }

        public override string ToString()
        {
            if (_text != null)
            {
                return _text;
            }
            if (Value == Math.Floor(Value) && Math.Abs(Value) < 1e15)
            {
                return ((long)Value).ToString(CultureInfo.InvariantCulture);
            }
            return Value.ToString("R", CultureInfo.InvariantCulture);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return Value.ToString(format, formatProvider);
        }

        public int CompareTo(IJsonNumber other)
        {
            return other == null ? 1 : Value.CompareTo(other.Value);
        }

        public int CompareTo(double other)
        {
            return Value.CompareTo(other);
        }

        public bool Equals(IJsonNumber other)
        {
            return other != null && Value.Equals(other.Value);
        }

        public bool Equals(double other)
        {
            return Value.Equals(other);
        }

        public override bool Equals(object obj)
        {
            return obj is IJsonNumber number ? Equals(number) : obj is double d && Equals(d);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }

    public sealed class JsonString : IJsonString
    {
        public JsonString(string value)
        {
            Value = value ?? string.Empty;
        }

        public string Value { get; }

        public JsonTypeCode JsonTypeCode => JsonTypeCode.String;

        public void Write(IJsonWriter writer)
        {
            writer.WriteValue(Value);
        }

        public override string ToString()
        {
            return Value;
        }

        public bool Equals(IJsonString other)
        {
            return other != null && string.Equals(Value, other.Value);
        }

        public bool Equals(string other)
        {
            return string.Equals(Value, other);
        }

        public int CompareTo(IJsonString other)
        {
            return string.CompareOrdinal(Value, other?.Value);
        }

        public int CompareTo(string other)
        {
            return string.CompareOrdinal(Value, other);
        }

        public override bool Equals(object obj)
        {
            return obj is IJsonString str ? Equals(str) : obj is string s && Equals(s);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }

    public sealed class JsonBoolean : IJsonBoolean
    {
        public static readonly JsonBoolean True = new JsonBoolean(true);
        public static readonly JsonBoolean False = new JsonBoolean(false);

        private JsonBoolean(bool value)
        {
            Value = value;
        }

        public bool Value { get; }

        public JsonTypeCode JsonTypeCode => JsonTypeCode.Boolean;

        public void Write(IJsonWriter writer)
        {
            writer.WriteRawValue(ToString());
        }

        public override string ToString()
        {
            return Value ? "true" : "false";
        }

        public bool Equals(IJsonBoolean other)
        {
            return other != null && Value == other.Value;
        }

        public bool Equals(bool other)
        {
            return Value == other;
        }

        public override bool Equals(object obj)
        {
            return obj is IJsonBoolean b ? Equals(b) : obj is bool v && Equals(v);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }

    /// <summary>
    /// The JSON null. Its text is empty; it is written as null.
    /// </summary>
    public sealed class JsonNull : IJsonType
    {
        public static readonly JsonNull Null = new JsonNull();

        private JsonNull()
        {
        }

        public JsonTypeCode JsonTypeCode => JsonTypeCode.Null;

        public void Write(IJsonWriter writer)
        {
            writer.WriteRawValue("null");
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}

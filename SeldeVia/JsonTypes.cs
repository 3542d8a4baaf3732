using System;
namespace SeldeVia
{
    /// <summary>
    /// Serialized enums are stored by their number, so reordering members changes the meaning of
    /// stored data.
    /// </summary>
    [Serializable]
    public enum JsonTypeCode
    {
        /// <summary>
        /// Members are implicit from 0: String = 0 through Array = 5.
        /// </summary>
        String,
        Number,
        Boolean,
        Null,
        Object,
        Array
    }

    [Serializable]
    public enum JsonStructType
    {
        /// <summary>
        /// None = 0 marks a value that is neither an array nor an object.
        /// </summary>
        None,
        Array,
        Object
    }

    //--------------------------- 以下方法都为了避免用dynamic 类型来进行序列化json对象--------------------------------

    /// <summary>
    /// Provids an API for an individual Json type.
    /// </summary>
    public interface IJsonType
    {
        /// <summary>
        /// Used internally to get the type code for the Json value.
        /// </summary>
        /// <value>The Json type code.</value>
        JsonTypeCode JsonTypeCode { get; }

        /// <summary>
        /// Writes the Json type instance to the supplied writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <remarks>
        /// <para>
        /// NOTE: Writes the JSON in mini form (no white-space).
        /// </para>
        /// </remarks>
        void Write(IJsonWriter writer);
    }
    /// <summary>
    /// Provides an API for a Json boolean type.
    /// </summary>
    public interface IJsonBoolean : IJsonType, IEquatable<IJsonBoolean>, IEquatable<bool>
    {
        /// <summary>
        /// Gets the boolean value of the type.
        /// </summary>
        /// <value>The boolean value of the type.</value>
        bool Value { get; }
    }
    /// <summary>
    /// Provides an API for a Json number type.
    /// </summary>
    public interface IJsonNumber : IJsonType, IComparable<IJsonNumber>, IEquatable<IJsonNumber>, IComparable<double>, IEquatable<double>, IFormattable
    {
        /// <summary>
        /// Gets the number value of the type.
        /// </summary>
        /// <value>The number value of the type.</value>
        double Value { get; }
    }
    /// <summary>
    /// Provides an API for a Json string type.
    /// </summary>
    public interface IJsonString : IJsonType, IEquatable<IJsonString>, IEquatable<string>, IComparable<IJsonString>, IComparable<string>
    {
        /// <summary>
        /// Gets the string value of the type.
        /// </summary>
        /// <value>The string value of the type.</value>
        string Value { get; }
    }
    //--------------------------- 以上方法都为了避免用dynamic 类型来进行序列化json对象--------------------------------
}

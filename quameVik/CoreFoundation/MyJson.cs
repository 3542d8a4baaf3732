/*
 * Converts between .NET objects and JSON in two layers. Reflection over public instance fields and
 * properties turns objects into plain List<object>, Dictionary<object, object> and scalar values
 * (SerializeToObject, SerializeToDictionary), and turns such values back into typed objects
 * (DeserializeFromObject). ConvertToJson and ConvertFromJson map those plain values to and from an
 * IJsonType tree, and JsonParser turns that tree into text and back. SerializeToJsonString and
 * DeserializeFromJsonString run these steps in that order. Most methods log failures through
 * Common.LogException and swallow them, so callers get null, a default or a partly filled result
 * instead of an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Converts between object-JSON representations.
	/// </summary>
	public class MyJson
	{
		/// <summary>
		/// Cached so DeserializeFromObject can see when the target type is plain object and hand
		/// back the parsed dictionary unchanged.
		/// </summary>
		static Type typeofObject = typeof(object);

		/// <summary>
		/// Scalar types that are filled in once by the static constructor and only read afterwards.
		/// IsValue and IsClass use this list to tell values from objects that need reflection, and
		/// list deserialization uses it to drop null items. Lookups compare exact types, so
		/// nullable forms such as int? are not in it.
		/// </summary>
		static List<Type> typeofValueCollection = new List<Type>();

		static MyJson()
		{
			typeofValueCollection.Add(typeof(string));
			typeofValueCollection.Add(typeof(char));

			typeofValueCollection.Add(typeof(bool));

			typeofValueCollection.Add(typeof(DateTime));

			typeofValueCollection.Add(typeof(double));
			typeofValueCollection.Add(typeof(float));
			typeofValueCollection.Add(typeof(Int64));
			typeofValueCollection.Add(typeof(Int32));
			typeofValueCollection.Add(typeof(Int16));
			typeofValueCollection.Add(typeof(byte));
			typeofValueCollection.Add(typeof(UInt64));
			typeofValueCollection.Add(typeof(UInt32));
			typeofValueCollection.Add(typeof(UInt16));
			typeofValueCollection.Add(typeof(SByte));
			typeofValueCollection.Add(typeof(Decimal));
			typeofValueCollection.Add(typeof(IntPtr));
		}

		/// <summary>
		/// 把C#对象转换为Json
		/// </summary>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static IJsonType ConvertToJson(object objValue, bool convertEnumToLong = true)
		{
			// Starting from JsonNull means a null input, an unsupported type and an exception
			// caught below all give a JSON null rather than a C# null.
			IJsonType jsonValue = JsonNull.Null;

			try
			{
				if (null == objValue)
				{
					return jsonValue;
				}

				// Each branch tests the exact boxed type, so every numeric width gets its own
				// JsonNumber overload. Enums are tested only after lists and dictionaries.
				if (objValue is string)
				{
					//string转换为JsonString
					jsonValue = new JsonString(objValue as string);
				}
				else if (objValue is char)
				{
					//char转换为JsonNumber
					jsonValue = new JsonNumber(Convert.ToInt32(objValue));
				}
				else if (objValue is IntPtr)
				{
					// IntPtr is widened to 64 bits so the same code works on 32-bit and 64-bit
					// processes.
					jsonValue = new JsonNumber(((IntPtr)objValue).ToInt64());
				}
				else if (objValue is Int16)
				{
					jsonValue = new JsonNumber(((Int16)objValue));
				}
				else if (objValue is UInt16)
				{
					jsonValue = new JsonNumber(((UInt16)objValue));
				}
				else if (objValue is Int32)
				{
					jsonValue = new JsonNumber(((Int32)objValue));
				}
				else if (objValue is UInt32)
				{
					jsonValue = new JsonNumber(((UInt32)objValue));
				}
				else if (objValue is Int64)
				{
					jsonValue = new JsonNumber(((Int64)objValue));
				}
				else if (objValue is UInt64)
				{
					jsonValue = new JsonNumber(((UInt64)objValue));
				}
				else if (objValue is float)
				{
					jsonValue = new JsonNumber(((float)objValue));
				}
				else if (objValue is double)
				{
					jsonValue = new JsonNumber(((double)objValue));
				}
				else if (objValue is decimal)
				{
					// Decimal has no JsonNumber branch of its own and goes through double, so
					// digits beyond double precision are lost.
					jsonValue = new JsonNumber(Convert.ToDouble(objValue));
				}
				else if (objValue is bool || objValue is Boolean)
				{
					jsonValue = ((bool)objValue) ? JsonBoolean.True : JsonBoolean.False;
				}
				else if (objValue is byte || objValue is Byte)
				{
					jsonValue = new JsonNumber(((byte)objValue));
				}
				else if (objValue is sbyte || objValue is SByte)
				{
					jsonValue = new JsonNumber(((sbyte)objValue));
				}
				else if (objValue is DateTime)
				{
					// Written at whole-second precision with no time zone, for example 2001-02-03
					// 04:05:06. Reading it back gives a string that DeserializeFromObject hands to
					// Convert.ChangeType to rebuild a DateTime.
					jsonValue = new JsonString(((DateTime)objValue).ToString("yyyy-MM-dd HH:mm:ss"));
				}
				else if (objValue is Byte[])
				{
					// This branch is reached through ConvertToJsonString or a direct call.
					// SerializeToObject turns arrays into lists first, so SerializeToJsonString
					// never sends a byte[] here.
					jsonValue = new JsonString(Convert.ToBase64String(((byte[])objValue)));
				}
				else if (objValue is IList<object>)
				{
					// Only IList<object> and IDictionary<object, object> are accepted, which is
					// the shape SerializeToObject produces. Because IList<T> is not covariant, a
					// List<int> passed in directly falls through to the unsupported branch.
					jsonValue = ConvertToArray(objValue, convertEnumToLong);
				}
				else if (objValue is IDictionary<object, object>)
				{
					jsonValue = ConvertToDictionary(objValue, convertEnumToLong);
				}
				else if (objValue is Enum)
				{
					// With the default true the enum becomes its numeric value, for example 2.
					// With false it becomes the enum's ToString text, which is its member name.
					if (convertEnumToLong)
					{
						jsonValue = new JsonNumber(Convert.ToInt64(objValue));
					}
					else
					{
						jsonValue = new JsonString(objValue.ToString());
					}
				}
				else
				{
					// An unsupported type is logged and returns JSON null. Inside an array or
					// object it therefore shows up as a null element instead of ending the
					// conversion.
					Common.LogException("不支持的数据类型：" + objValue.GetType().FullName, "MyJson.ConvertToJson");
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "MyJson.ConvertToJson");
			}
			return jsonValue;
		}

		/// <summary>
		/// 转换C#列表对象为JSON
		/// </summary>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static JsonArray ConvertToArray(object objValue, bool convertEnumToLong = true)
		{
			// Returns null when the input is null or not an IList<object>. If an exception is
			// caught partway, it returns the array built so far.
			JsonArray jsonValue = null;
			try
			{
				if (null != objValue && objValue is IList<object>)
				{
					jsonValue = new JsonArray();
					foreach (var item in objValue as IList<object>)
					{
						// ConvertToJson catches its own errors, so an element that fails becomes
						// JSON null and the loop goes on.
						IJsonType valueItem = ConvertToJson(item, convertEnumToLong);
						jsonValue.Add(valueItem);
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "MyJson.ConvertToArray");
			}
			return jsonValue;
		}

		/// <summary>
		/// 转换C#字典对象为JSON
		/// </summary>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static JsonObject ConvertToDictionary(object objValue, bool convertEnumToLong = true)
		{
			JsonObject jsonValue = null;
			try
			{
				if (null != objValue && objValue is IDictionary<object, object>)
				{
					jsonValue = new JsonObject();
					foreach (var entry in objValue as IDictionary<object, object>)
					{
						IJsonType valueItem = ConvertToJson(entry.Value, convertEnumToLong);
						// Every key becomes text through ToString, so keys 1 and "1" produce the
						// same JSON name.
						jsonValue.Add(entry.Key.ToString(), valueItem);
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "MyJson.ConvertToDictionary");
			}
			return jsonValue;
		}

		/// <summary>
		/// 转换JSON字符串为C#对象
		/// </summary>
		/// <param name="strJson"></param>
		/// <returns></returns>
		public static object ConvertFromJsonString(string strJson)
		{
			object objValue = null;
			// A null or empty string returns null without calling the parser.
			if (!string.IsNullOrEmpty(strJson))
			{
				// A string argument binds to this overload rather than the object one, so every
				// typed deserializer that passes a string parses with ParseJson.
				IJsonType jsonValue = JsonParser.ParseJson(strJson);
				if (null != jsonValue)
				{
					objValue = ConvertFromJson(jsonValue);
				}
			}

			return objValue;
		}

		/// <summary>
		/// 转换Json对象为C#对象
		/// </summary>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static object ConvertFromJson(IJsonType objValue)
		{
			object val = null;
			try
			{
				// JsonNull and a null reference both give null. Strings, numbers and booleans
				// return the Value of their wrapper, and arrays and objects are converted
				// recursively.
				if (null != objValue && !(objValue is JsonNull))
				{
					if (objValue is JsonString)
					{
						val = (objValue as JsonString).Value;
					}
					else if (objValue is JsonNumber)
					{
						val = (objValue as JsonNumber).Value;
					}
					else if (objValue is JsonBoolean)
					{
						val = (objValue as JsonBoolean).Value;
					}
					else if (objValue is JsonArray)
					{
						val = ConvertFromArray(objValue);
					}
					else if (objValue is JsonObject)
					{
						val = ConvertFromDictionary(objValue);
					}
					else
					{
						Common.LogException("不支持的数据类型：" + objValue.GetType().FullName, "MyJson.ConvertFromJson");
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "MyJson.ConvertFromJson");
			}
			return val;
		}

		/// <summary>
		/// 转换JSON为C#列表对象
		/// </summary>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static List<object> ConvertFromArray(IJsonType objValue)
		{
			// The list is never null. A non-array input gives an empty list, and an exception
			// partway gives the items converted so far.
			List<object> valueList = new List<object>();
			try
			{
				if (null != objValue && objValue is JsonArray)
				{
					foreach (IJsonType jsonValue in(objValue as JsonArray))
					{
						object item = ConvertFromJson(jsonValue);
						valueList.Add(item);
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "MyJson.ConvertFromArray");
			}

			return valueList;
		}

		/// <summary>
		/// 转换JSON为C#字典对象
		/// </summary>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static Dictionary<object, object> ConvertFromDictionary(IJsonType objValue)
		{
			Dictionary<object, object> valueList = new Dictionary<object, object>();
			try
			{
				if (null != objValue && objValue is JsonObject)
				{
					foreach (var entry in objValue as JsonObject)
					{
						object key = entry.Key;
						object value = ConvertFromJson(entry.Value);
						// Dictionary.Add throws on a repeated key. The catch below then returns
						// only the entries added before it.
						valueList.Add(key, value);
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "MyJson.ConvertFromDictionary");
			}
			return valueList;
		}

		/// <summary>
		/// 把C#字典或列表对象转换为字符串字符
		/// </summary>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static string ConvertToJsonString(object objValue)
		{
			string strJson = string.Empty;
			// No SerializeToObject step happens here, so only values ConvertToJson accepts
			// directly are written: scalars, IList<object> and IDictionary<object, object>.
			// Anything else becomes "null" text through JsonNull.
			IJsonType jsonValue = ConvertToJson(objValue);
			if (null != jsonValue)
			{
				strJson = JsonParser.SaveString(jsonValue);
			}
			return strJson;
		}

		/// <summary>
		/// 把Json格式字符串解析为C#对象
		/// </summary>
		/// <param name="objJson"></param>
		/// <returns></returns>
		public static object ConvertFromJsonString(object objJson)
		{
			object objValue = null;
			if (null != objJson)
			{
				// Only callers whose argument has the static type object reach this overload,
				// which uses ParseString and expects an object at the top level.
				JsonObject jsonValue = JsonParser.ParseString(objJson.ToString());
				if (null != jsonValue)
				{
					objValue = ConvertFromJson(jsonValue);
				}
			}
			return objValue;
		}

		/// <summary>
		/// 把Json格式字符串解析为C#字典对象
		/// </summary>
		/// <param name="objJson"></param>
		/// <returns></returns>
		public static Dictionary<object, object> ConvertFromJsonStringAsDictionary(object objJson)
		{
			// The as cast gives null when the parsed top-level value is not an object, for example
			// an array.
			return ConvertFromJsonString(objJson) as Dictionary<object, object>;
		}

		/// <summary>
		/// 把Json格式字符串解析为C#列表对象
		/// </summary>
		/// <param name="objJson"></param>
		/// <returns></returns>
		public static List<object> ConvertFromJsonStringAsArray(object objJson)
		{
			return ConvertFromJsonString(objJson) as List<object>;
		}

		/// <summary>
		/// 绝对路径
		/// </summary>
		/// <param name="jsonFile"></param>
		/// <returns></returns>
		public static T DeserializeFromJsonFile<T>(string jsonFile)
		{
			// default(T) is null for reference types, so a missing or empty file then gives null.
			return DeserializeFromJsonFile(jsonFile, default(T));
		}

		/// <summary>
		/// 绝对路径
		/// </summary>
		/// <param name="jsonFile"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static T DeserializeFromJsonFile<T>(string jsonFile, T defaultValue)
		{
			T value = defaultValue;

			// A missing file or an empty file returns defaultValue. Exceptions from
			// File.ReadAllText are not caught and reach the caller.
			if (File.Exists(jsonFile))
			{
				string content = File.ReadAllText(jsonFile, Encoding.UTF8);
				if (!string.IsNullOrEmpty(content))
				{
					value = DeserializeFromJsonString(content, defaultValue);
				}
			}

			return value;
		}

		/// <summary>
		/// 反序列化:JSON格式字符串 ->C#对象
		/// </summary>
		/// <param name="t"></param>
		/// <param name="strJson"></param>
		/// <returns></returns>
		public static object DeserializeFromJsonString(Type t, string strJson)
		{
			return DeserializeFromJsonString(t, strJson, null, true);
		}

        public static object DeserializeFromJsonString(Type t, string strJson, bool ignoreCase)
        {
            return DeserializeFromJsonString(t, strJson, null, ignoreCase);
        }

		/// <summary>
		/// 反序列化:JSON格式字符串 ->C#对象
		/// </summary>
		/// <param name="t"></param>
		/// <param name="strJson"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static object DeserializeFromJsonString(Type t, string strJson, object defaultValue)
		{
			return DeserializeFromJsonString(t, strJson, defaultValue, true);
		}

		/// <summary>
		/// 反序列化:JSON格式字符串 ->C#对象
		/// </summary>
		/// <param name="t"></param>
		/// <param name="strJson"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static object DeserializeFromJsonString(Type t, string strJson, object defaultValue, bool ignoreCase)
		{
			object value = defaultValue;
			// The top level must be a JSON object with at least one key. "{}", "[1]" or invalid
			// text all return defaultValue unchanged.
			Dictionary<object, object> dicJson = ConvertFromJsonString(strJson) as Dictionary<object, object>;
			if (null != dicJson && dicJson.Count > 0)
			{
                // The result is stored even when it is null, for example when a member-free target
                // could not be built, so defaultValue is returned only when the JSON object is
                // empty or missing.
                value = DeserializeFromObject(t, dicJson, defaultValue, ignoreCase);
			}
			return value;
		}

		/// <summary>
		/// 反序列化:JSON格式字符串 ->C#对象
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="strJson"></param>
		/// <returns></returns>
		public static T DeserializeFromJsonString<T>(string strJson)
		{
			return DeserializeFromJsonString<T>(strJson, default(T));
		}

        public static T DeserializeFromJsonString<T>(string strJson, bool ignoreCase)
        {
            return DeserializeFromJsonString<T>(strJson, default(T), ignoreCase);
        }

		/// <summary>
		/// 反序列化:JSON格式字符串 ->C#对象
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="strJson"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static T DeserializeFromJsonString<T>(string strJson, T defaultValue)
		{
			// The two-argument form matches member names to keys case-insensitively.
			return DeserializeFromJsonString(strJson, defaultValue, true);
		}

		/// <summary>
		/// 反序列化:JSON格式字符串 ->C#对象
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="strJson"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static T DeserializeFromJsonString<T>(string strJson, T defaultValue, bool ignoreCase)
		{
			T value = defaultValue;
			Dictionary<object, object> dicJson = ConvertFromJsonString(strJson) as Dictionary<object, object>;
			if (null != dicJson && dicJson.Count > 0)
			{
				// Here defaultValue is the object to fill: DeserializeFromObject writes into it
				// when its runtime type is exactly T.
				value = DeserializeFromObject(dicJson, defaultValue, ignoreCase);
			}
			return value;
		}

		/// <summary>
		/// 获取枚举底层数据类型
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public static Type GetEnumUnderlyingType(Type t)
		{
			// Throws ArgumentException for any type that is not an enum.
			if (t.IsEnum == false)
			{
				throw new ArgumentException("t is not enum.", "t");
			}

			// An enum type has exactly one instance field, which holds its value, so that field's
			// type is the underlying integral type, for example Int32 for an enum declared without
			// a base type. Any other count throws.
			var vFieldInfos = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (vFieldInfos == null || vFieldInfos.Length != 1)
			{
				throw new ArgumentException(string.Empty, "t");
			}

			return vFieldInfos[0].FieldType;
		}

		/// <summary>
		/// 获取枚举对象
		/// </summary>
		/// <param name="t"></param>
		/// <param name="enumValue"></param>
		/// <returns></returns>
		public static object GetEnum(Type t, object enumValue)
		{
			// A string with no digits according to Common.GetNumber is matched by member name.
			// Anything else, numeric strings included, is converted to the underlying type and
			// matched by value.
			object val = null;

			//获取枚举数据类型
			Type enumDataType = GetEnumUnderlyingType(t);

			//如果是string
			if (enumValue is string && Common.GetNumber(enumValue as string, false).Length == 0)
			{
				string strEnum = enumValue.ToString();
				foreach (object item in Enum.GetValues(t))
				{
					// Names are compared exactly and case-sensitively, so "red" does not match a
					// member named Red. No match leaves val null.
					if (item.ToString() == strEnum)
					{
						val = item;
						break;
					}
				}
			}
			else
			{
				// For example, the string "2" or a number 2 becomes the Int32 2, which is then
				// compared with each defined value converted the same way. A value that cannot be
				// converted throws to the caller.
				object tmpEnumVal = Convert.ChangeType(enumValue, enumDataType);
				foreach (object item in Enum.GetValues(t))
				{
					object tmpEnumItem = Convert.ChangeType(item, enumDataType);
					if (tmpEnumItem.Equals(tmpEnumVal))
					{
						val = item;
						break;
					}
				}

				// A number that matches no defined member is returned as the raw underlying value,
				// not as an enum instance, so this path never returns null.
				if (val == null)
				{
					val = tmpEnumVal;
				}
			}

			if (null == val)
			{
				// Only the name path reaches this message. The null is returned, and callers then
				// leave the member unchanged.
				Console.WriteLine(string.Format("{0} has not enum value of {1}", enumValue, t.FullName));
			}

			return val;
		}

		/// <summary>
		/// 反序列化: 基于类似JSON的对象 ->C#对象
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static T DeserializeFromObject<T>(object objValue)
		{
			// Casting the result throws when it is null and T is a value type, because no default
			// is available here.
			return (T)DeserializeFromObject(typeof(T), objValue, null, true);
		}

		/// <summary>
		/// 反序列化: 基于类似JSON的对象 ->C#对象
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static T DeserializeFromObject<T>(object objValue, bool ignoreCase)
		{
			return (T)DeserializeFromObject(typeof(T), objValue, null, ignoreCase);
		}

		/// <summary>
		/// 反序列化: 基于类似JSON的对象 ->C#对象
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="objValue"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static T DeserializeFromObject<T>(object objValue, T defaultValue)
		{
			// This overload reaches the four-argument form through the three-argument one, so it
			// also matches names case-insensitively.
			return (T)DeserializeFromObject(typeof(T), objValue, defaultValue);
		}

		/// <summary>
		/// 反序列化: 基于类似JSON的对象 ->C#对象
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="objValue"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static T DeserializeFromObject<T>(object objValue, T defaultValue, bool ignoreCase)
		{
			return (T)DeserializeFromObject(typeof(T), objValue, defaultValue, ignoreCase);
		}

		/// <summary>
		/// 反序列化: 基于类似JSON的对象 ->C#对象
		/// </summary>
		/// <param name="t"></param>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static object DeserializeFromObject(Type t, object objValue)
		{
			return DeserializeFromObject(t, objValue, null);
		}

		/// <summary>
		/// 反序列化: 基于类似JSON的对象 ->C#对象
		/// </summary>
		/// <param name="t"></param>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static object DeserializeFromObject(Type t, object objValue, bool ignoreCase)
		{
			return DeserializeFromObject(t, objValue, null, ignoreCase);
		}

		/// <summary>
		/// 反序列化: 基于类似JSON的对象 ->C#对象
		/// </summary>
		/// <param name="t"></param>
		/// <param name="objValue"></param>
		/// <param name="objDefaultValue"></param>
		/// <returns></returns>
		public static object DeserializeFromObject(Type t, object objValue, object objDefaultValue)
		{
			return DeserializeFromObject(t, objValue, objDefaultValue, true);
		}

		/// <summary>
		/// 反序列化: 基于类似JSON的对象 ->C#对象
		/// </summary>
		/// <param name="t"></param>
		/// <param name="objValue"></param>
		/// <param name="objDefaultValue"></param>
		/// <returns></returns>
		public static object DeserializeFromObject(Type t, object objValue, object objDefaultValue, bool ignoreCase)
		{
			// Stays null when t or objValue is null, when a list target is neither an array nor a
			// generic type, or when an exception reaches the outer catch.
			object value = null;

			try
			{
				if (t != null && null != objValue)
				{
					Type dataType = objValue.GetType();
					// The branch is chosen by the runtime type name of the parsed value, so only
					// System.Collections.Generic Dictionary and List instances are treated as JSON
					// objects and arrays.
					if (dataType.FullName.StartsWith("System.Collections.Generic.Dictionary"))
					{
						//如果类型T是object
						if (t == typeofObject)
						{
							value = objValue;
							return value;
						}

						//默认值
						if (null != objDefaultValue && objDefaultValue.GetType() == t)
						{
							// defaultValue is filled in place only when its runtime type is
							// exactly t. A derived instance is ignored and a new t is created.
							value = objDefaultValue;
						}
						else
						{
							// Needs a public parameterless constructor. Without one this throws,
							// the outer catch logs it and the method returns null.
							value = Activator.CreateInstance(t);
						}

						if (null == value)
						{
							Common.LogException(string.Format("Failed to create instance of {0}", t.FullName), "MyJson.DeserializeFromObject");
						}

						// A dictionary with other type arguments gives null here, and the key loop
						// below then throws per member and is logged.
						Dictionary<object, object> valDic = objValue as Dictionary<object, object>;
						int validProing = 0;
						// Public instance members are visited, but the switch assigns only fields
						// and properties. For a struct t, value is a boxed copy, so the
						// assignments land in the box that is returned.
						foreach (var member in t.GetMembers(BindingFlags.Instance | BindingFlags.Public))//只处理public字段和属性
						{
							string strDataType = string.Empty;
							object val = null;
							try
							{
								// A linear scan in which the first key matching the member name
								// wins. With ignoreCase, keys "id" and "ID" both match a member
								// Id, and whichever comes first in the dictionary is used.
								foreach (string key in valDic.Keys)
								{
									if (string.Compare(key, member.Name, ignoreCase) == 0)
									{
										val = valDic[key];
										break;
									}
								}

								// A missing key or a JSON null leaves the member at its
								// constructor or default value.
								if (null == val)
								{
									continue;
								}

								// Counts members that found a matching key. It is counted before
								// conversion, so a member whose conversion fails still counts.
								validProing++;

								switch (member.MemberType)
								{
									case MemberTypes.Field:
										FieldInfo fieldInfo = member as FieldInfo;
										strDataType = fieldInfo.FieldType.FullName;

										if (val is Dictionary<object, object> || val is List<object>)
										{
											// A string field given a nested object or array
											// receives that value written back out as JSON text,
											// for example a field holding "{\"a\":1}".
											if (fieldInfo.FieldType == typeof(string))
											{
												string valStr = SerializeToJsonString(val, true);
												fieldInfo.SetValue(value, valStr);
											}
											else
											{
												// A null result leaves the field as it was instead
												// of clearing it.
												object valItem = DeserializeFromObject(fieldInfo.FieldType, val, null, ignoreCase);
												if (null != valItem)
												{
													fieldInfo.SetValue(value, valItem);
												}
											}
										}
										else if (fieldInfo.FieldType.IsEnum)
										{
											object tmpEnum = GetEnum(fieldInfo.FieldType, val);
											if (null != tmpEnum)
											{
												fieldInfo.SetValue(value, tmpEnum);
											}
										}
										else
										{
											// Converts scalars to the field type, for example a
											// parsed number to an Int32 field or "2001-02-03
											// 04:05:06" to a DateTime. A value that cannot be
											// converted throws and is logged per member.
											fieldInfo.SetValue(value, Convert.ChangeType(val, fieldInfo.FieldType));
										}
										break;
									case MemberTypes.Property:
										PropertyInfo propertyInfo = member as PropertyInfo;
										strDataType = propertyInfo.PropertyType.FullName;
										if (false == propertyInfo.CanWrite)
										{
											// Read-only properties are skipped, but they already
											// added to validProing.
											continue;
										}

										if (val is Dictionary<object, object> || val is List<object>)
										{
											// Unlike fields, string properties get no
											// re-serialized JSON text. A nested value for one
											// becomes null and the property keeps its old value.
											object valItem = DeserializeFromObject(propertyInfo.PropertyType, val, null, ignoreCase);
											if (null != valItem)
											{
												propertyInfo.SetValue(value, valItem, null);
											}
										}
										else if (propertyInfo.PropertyType.IsEnum)
										{
											object tmpEnum = GetEnum(propertyInfo.PropertyType, val);
											if (null != tmpEnum)
											{
												propertyInfo.SetValue(value, tmpEnum, null);
											}
										}
										else
										{
											propertyInfo.SetValue(value, Convert.ChangeType(val, propertyInfo.PropertyType), null);
										}
										break;
								}
							}
							catch (Exception ex)
							{
								// The catch is per member, so one bad value is logged and the
								// remaining members are still filled.
								Common.LogException(string.Format(@"Failed to deserialize member of {0} from {1}.
    Exception: {2}", strDataType, val == null ? "" : val.ToString(), ex.ToString()), "MyJson.DeserializeFromObject");
							}
						}
						// When no public member matched a key, the raw dictionary is returned in
						// place of the new instance only if it is itself a t, such as a
						// Dictionary<object, object>; any other t keeps the new instance or default.
						if (validProing == 0 && t.IsInstanceOfType(objValue))
						{
							value = objValue;
						}
					}
					else if (dataType.FullName.StartsWith("System.Collections.Generic.List"))
					{
						// Array targets convert each item directly with Convert.ChangeType and do
						// not recurse, so items must already be convertible scalars.
						if (t.IsArray)
						{
							Type elementType = t.GetElementType();
							ArrayList listValue = new ArrayList();
							foreach (object item in objValue as IEnumerable)
							{
								try
								{
									// Items that fail are logged and left out, so [1, "x", 3] into
									// int[] gives a two-element array {1, 3}.
									listValue.Add(Convert.ChangeType(item, elementType));
								}
								catch (Exception ex)
								{
									Common.LogException(ex.ToString(), "MyJson.DeserializeFromObject");
								}
							}
							// ToArray with the element type yields a typed array such as int[]
							// rather than object[].
							value = listValue.ToArray(elementType);
						}
						else if (t.IsGenericType)
						{
							Type[] genericArgTypes = t.GetGenericArguments();
							if (null == genericArgTypes || genericArgTypes.Length == 0)
							{
								Console.WriteLine(string.Format("{0} has no generic arg types from {1}", t.FullName, objValue.ToString()));
								return value;
							}

							Type genericArgType = genericArgTypes[0];
							// The target must be creatable without arguments and implement IList,
							// such as List<T>. Otherwise the method returns null.
							IList collection = Activator.CreateInstance(t) as IList;
							if (null == collection)
							{
								return value;
							}

							foreach (object item in objValue as IEnumerable)
							{
								try
								{
									// Items recurse with the default case-insensitive matching,
									// whatever ignoreCase the caller passed.
									object x = DeserializeFromObject(genericArgType, item, null);
									if (null == x)
									{
										// Null items are dropped for scalar and enum element types
										// but kept for others. [1, null, 2] into List<int> gives
										// {1, 2}; into a list of class objects the null stays in
										// place.
										if (genericArgType.IsEnum || typeofValueCollection.Contains(genericArgType))
										{
											continue;
										}
									}
									collection.Add(x);
								}
								catch (Exception ex)
								{
									Common.LogException(ex.ToString(), "MyJson.DeserializeFromObject");
								}
							}
							value = collection;
						}
					}
					else if (t.IsEnum)
					{
						// Scalars for enum targets go through GetEnum, so both member names and
						// numbers are accepted.
						value = GetEnum(t, objValue);
					}
					else
					{
						// Other scalars are converted to t, for example a parsed number to Int64.
						// A failure is logged by the outer catch and the method returns null.
						value = Convert.ChangeType(objValue, t);
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "MyJson.DeserializeFromObject");
			}

			return value;
		}

		/// <summary>
		/// 序列化: C#对象 ->字典对象
		/// </summary>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static Dictionary<object, object> SerializeToDictionary(object objValue, bool convertEnumToLong = true)
		{
			// Always returns a dictionary, empty for null input. If a getter throws, the catch
			// returns the entries collected before it.
			Dictionary<object, object> dataList = new Dictionary<object, object>();

			try
			{
				if (null != objValue)
				{
					Type t = objValue.GetType();

					//FieldInfo
					FieldInfo[] fieldInfos = t.GetFields(BindingFlags.Instance | BindingFlags.Public);//取消|BindingFlags.NonPublic支持
					foreach (FieldInfo fieldInfo in fieldInfos)
					{
						// Fields are written first and properties after them. Indexing by name
						// means a property with the same name as a field overwrites it.
						dataList[fieldInfo.Name] = SerializeToObject(fieldInfo.GetValue(objValue), convertEnumToLong);
					}

					//PropertyInfo
					PropertyInfo[] propertyInfos = t.GetProperties(BindingFlags.Instance | BindingFlags.Public);//取消|BindingFlags.NonPublic支持
					foreach (PropertyInfo propertyInfo in propertyInfos)
					{
						// GetValue with no index arguments throws for an indexed property, which
						// ends the whole loop through the outer catch.
						dataList[propertyInfo.Name] = SerializeToObject(propertyInfo.GetValue(objValue, null), convertEnumToLong);
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "MyJson.SerializeToDictionary");
			}

			return dataList;
		}

		/// <summary>
		/// 序列化:C#对象 ->类似JSON的简易对象（List、Dictionary、基础类型）
		/// </summary>
		/// <param name="objValue"></param>
		/// <param name="convertEnumToLong"></param>
		/// <returns></returns>
		public static object SerializeToObject(object objValue, bool convertEnumToLong = true)
		{
			object value = null;
			try
			{
				if (null != objValue)
				{
					Type t = objValue.GetType();
					// A list is detected by its full name, by the List`1 name in any namespace, by
					// the ListOfValue name, or by being an array. Each of these becomes a
					// List<object>.
					if (t.FullName.StartsWith("System.Collections.Generic.List") || t.IsArray
						|| t.Name == "List`1"
						|| t.Name == "ListOfValue")
					{
						List<object> dataList = new List<object>();
						foreach (object item in objValue as IEnumerable)
						{
							if (item == null)
							{
								dataList.Add(null);
							}
							else
							{
								Type typeItem = item.GetType();
								// Each element is handled one level deep: enums follow
								// convertEnumToLong, objects IsClass accepts become dictionaries,
								// and everything else, nested lists included, is added unchanged.
								if (typeItem.IsEnum)
								{
									if (convertEnumToLong)
									{
										dataList.Add(Convert.ToInt64(item));
									}
									else
									{
										dataList.Add(item);
									}
								}
								else if (IsClass(typeItem))
								{
									dataList.Add(SerializeToDictionary(item, convertEnumToLong));
								}
								else
								{
									dataList.Add(item);
								}
							}
							
						}
						value = dataList;
					}
					else if (t.FullName.StartsWith("System.Collections.Generic.Dictionary"))
					{
						Dictionary<object, object> dicList = new Dictionary<object, object>();
						// The dictionary is read through the non-generic IDictionary, and keys are
						// copied unchanged. They become text only later, in ConvertToDictionary.
						foreach (DictionaryEntry item in objValue as IDictionary)
						{
							if (item.Value == null)
							{
								dicList.Add(item.Key, null);
							}
							else
							{
								Type typeItem = item.Value.GetType();
								if (typeItem.IsEnum)
								{
									if (convertEnumToLong)
									{
										dicList.Add(item.Key, Convert.ToInt64(item.Value));
									}
									else
									{
										dicList.Add(item.Key, item.Value);
									}
								}
								else if (IsClass(typeItem))
								{
									dicList.Add(item.Key, SerializeToDictionary(item.Value, convertEnumToLong));
								}
								else
								{
									dicList.Add(item.Key, item.Value);
								}
							}
							
						}
						value = dicList;
					}
					else if (t.IsEnum)
					{
						if (convertEnumToLong)
						{
							value = Convert.ToInt64(objValue);
						}
						else
						{
							// As in lists and dictionaries, the enum is kept so that it is
							// written by its name.
							Type enumDataType = GetEnumUnderlyingType(t);
							value = objValue;
						}
					}
					else if (IsClass(t))
					{
						// Any other object that IsClass accepts is flattened through its public
						// fields and properties, which in turn call back here for each member
						// value.
						value = SerializeToDictionary(objValue, convertEnumToLong);
					}
					else
					{
						// Scalars listed in typeofValueCollection, and other types IsClass
						// rejects, pass through unchanged.
						value = objValue;
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "MyJson.SerializeToObject");
			}

			return value;
		}

		/// <summary>
		/// 查找对象
		/// </summary>
		/// <param name="objValue"></param>
		/// <param name="strKey"></param>
		/// <returns></returns>
		public static object SearchObjectByKey(object objValue, string strKey)
		{
			// Searches depth-first and returns the first value whose key matches. A key holding
			// null is indistinguishable from no match, and a scalar input returns null.
			object value = null;
			try
			{
				if (null != objValue)
				{
					Type t = objValue.GetType();
					if (t.FullName.StartsWith("System.Collections.Generic.List") || t.IsArray
						|| t.Name == "List`1"
						|| t.Name == "ListOfValue")
					{
						List<object> dataList = new List<object>();
						foreach (object item in objValue as IEnumerable)
						{
							// List elements are searched in order, and the first non-null hit ends
							// the loop.
							value = SearchObjectByKey(item, strKey);
							if (null != value)
							{
								break;
							}
						}
					}
					else if (t.FullName.StartsWith("System.Collections.Generic.Dictionary"))
					{
						Dictionary<object, object> dicList = new Dictionary<object, object>();
						foreach (DictionaryEntry item in objValue as IDictionary)
						{
							// Keys are compared as text, exactly and case-sensitively. A matching
							// key stops the search even when its value is null. Otherwise the
							// value is searched recursively before the next key.
							if (item.Key.ToString() == strKey)
							{
								value = item.Value;
								break;
							}
							else
							{
								value = SearchObjectByKey(item.Value, strKey);
								if (null != value)
								{
									break;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex, "MyJson.SearchObjectByKey");
			}
			return value;
		}

		/// <summary>
		/// 是否是值类型
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public static bool IsValue(Type t)
		{
			// True only for the exact types in typeofValueCollection, so enums and nullable types
			// give false.
			return typeofValueCollection.Contains(t);
		}

		/// <summary>
		/// 是否是可继续序列化的类型
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public static bool IsClass(Type t)
		{
			// True for every type not excluded below, including structs such as Guid, so these are
			// flattened into dictionaries by their public members.
			bool isOk = true;

			//如果是值
			if (typeofValueCollection.Contains(t)
				//如果是列表
				|| t.FullName.StartsWith("System.Collections.Generic.List")
				|| t.FullName.StartsWith("System.Collections.Generic.Dictionary")
				|| t.IsSubclassOf(typeof(IJsonType)) || t == typeof(IJsonType)//JSON类型
				)
			{
				isOk = false;
			}

			return isOk;
		}

		/// <summary>
		/// 将目标对象序列化为JSON字符串
		/// </summary>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static string SerializeToJsonString(object objValue, bool convertEnumToLong = true)
		{
			string strJson = string.Empty;

			if (null != objValue)
			{
				object dicValue = SerializeToObject(objValue, convertEnumToLong);
				if (null != dicValue)
				{
					// Plain values from SerializeToObject are turned into a JSON tree and then
					// into text. A null input returns an empty string.
					strJson = JsonParser.SaveString(ConvertToJson(dicValue, convertEnumToLong));
				}
			}

			return strJson;
		}

		/// <summary>
		/// 将目标对象序列化后保存为JSON文件
		/// </summary>
		/// <param name="objValue"></param>
		/// <param name="savePath"></param>
		/// <returns></returns>
		public static bool SerializeToJsonFile(object objValue, string savePath)
		{
			bool isOk = false;
			// Always uses the default setting, so enums are written as numbers.
			string strJson = SerializeToJsonString(objValue);

			if (false == string.IsNullOrEmpty(strJson))
			{
				// The target's directory is handed to Folder.CheckFolder before the file is
				// opened.
				Folder.CheckFolder(Path.GetDirectoryName(savePath));

				// Any existing file is overwritten. Encoding.UTF8 makes StreamWriter write a byte
				// order mark, and I/O exceptions are not caught.
				using (StreamWriter sw = new StreamWriter(savePath, false, Encoding.UTF8))
				{
					sw.Write(strJson);
				}

				isOk = true;
			}

			return isOk;
		}

		//克隆
		public static T Clone<T>(object srcValue, T dstValue)
		{
			// Copies by round-tripping through JSON text. The copy therefore carries only public,
			// writable members that survive serialization.
			T value = dstValue;
			string content = string.Empty;
			// A string source is taken as JSON text that is already serialized, not as a value to
			// copy.
			if (srcValue is string)
			{
				content = (string)srcValue;
			}
			else
			{
				content = SerializeToJsonString(srcValue);
			}

			if (false == string.IsNullOrEmpty(content))
			{
				// When dstValue's runtime type is exactly T, DeserializeFromObject fills that same
				// instance, so for a class it is updated in place as well as returned.
				T t = DeserializeFromJsonString<T>(content, dstValue);
				// For a value-type T this test is always true. For a class, a null result keeps
				// dstValue.
				if (null != t)
				{
					value = t;
				}
			}

			return value;
		}
	}
}

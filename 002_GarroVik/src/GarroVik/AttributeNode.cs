/*
 * Holds one text attribute: a key, a value, an index, and an optional KeyValue and Location. The
 * constants give the key names "image_cell", "bold", "italic", both bold-italic orders and "link".
 * Every constructor sets Location to 0, and the one-argument constructor leaves Key empty.
 */
using AppKit;
using System;
using System.Runtime.InteropServices;
using Foundation;
using CoreGraphics;


namespace GarroVik
{
    public class AttributeNode
    {
		public const string Image_Cell_Key = "image_cell";
		public const string Bold_Key = "bold";
		public const string Italic_Key = "italic";
		public const string ItalicBold_Key = "italicbold";
		public const string BoldItalic_Key = "bolditalic";
		public const string Link_Key = "link";

		string _key = "";
		string _value = "";
		int _location = 0;
		int _index = 0;
		string _keyValue = "";

		public string Key
		{
			get { return _key; }
			set { _key = value; }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public int Location
		{
			get { return _location; }
			set { _location = value; }
		}

		public int Index
		{
			get { return _index; }
			set { _index = value; }
		}

		public string KeyValue
		{
			get { return _keyValue; }
			set { _keyValue = value; }
		}
		public AttributeNode(string value)
		{
			_location = 0;
			_key = "";
			_value = value;
		}
		public AttributeNode(string key, string value, int index)
		{
			_location = 0;
			_key = key;
			_value = value;
			_index = index;
		}
		public AttributeNode(string key, string value, int index, string keyValue)
		{
			_location = 0;
			_key = key;
			_value = value;
			_index = index;
			_keyValue = keyValue;
		}

		/// <summary>
		/// Joins key and index with an underscore. For example, key "bold" with index 3 gives
		/// "bold_3".
		/// </summary>
		public string IndexKey
		{
			get
			{
				return String.Format("{0}_{1}", _key, _index);
			}
		}
    }
}

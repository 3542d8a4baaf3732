/*
 * Holds one attribute span: a key, such as one of the constants below, with its value, an index
 * and an optional key value. Every constructor starts Location at 0.
 */
namespace GarroVik
{
	using System;

	public class AttributeNode
	{
		public const string Image_Cell_Key = "image_cell";

		public const string Bold_Key = "bold";

		public const string Italic_Key = "italic";

		public const string ItalicBold_Key = "italicbold";

		public const string BoldItalic_Key = "bolditalic";

		public const string Link_Key = "link";

		public string Key { get; set; }

		public string Value { get; set; }

		public int Location { get; set; }

		public int Index { get; set; }

		public string KeyValue { get; set; }

		public AttributeNode(string value)
		{
			this.Location = 0;

			// A value-only node gets an empty key, so its IndexKey reads "-0" while Index stays at
			// its default.
			this.Key = "";

			this.Value = value;
		}

		public AttributeNode(string key, string value, int index)
		{
			this.Location = 0;

			this.Key = key;

			this.Value = value;

			this.Index = index;
		}

		public AttributeNode(string key, string value, int index, string keyValue)
		{
			this.Location = 0;

			this.Key = key;

			this.Value = value;

			this.Index = index;

			this.KeyValue = keyValue;
		}

		public string IndexKey
		{
			get
			{
				// Joins the key and index, so key "bold" with index 3 gives "bold-3".
				return string.Format("{0}-{1}", this.Key, this.Index);
			}
		}
	}
}

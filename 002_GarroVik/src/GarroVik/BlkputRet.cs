/*
 * Holds one result record as plain mutable values: a 64-bit offset and length, an index, two
 * flags, three strings and an unsigned 32-bit number. Every property reads and writes only its own
 * field with no checks, so nothing ties the values together.
 */
using System;

namespace GarroVik
{
	public class BlkputRet
	{
		private long offset;
		private long length;
		private bool isSent;
		private int index;
		private bool ok;
		private string ctx;
		private string checkSum;
		private uint crc32;
		private string eTag;

		public long Offset
		{
			get
			{
				return offset;
			}
			set
			{
				offset = value;
			}
		}

		public long Length
		{
			get
			{
				return length;
			}
			set
			{
				length = value;
			}
		}

		public bool IsSent
		{
			get
			{
				return isSent;
			}
			set
			{
				isSent = value;
			}
		}

		public int Index
		{
			get
			{
				return index;
			}
			set
			{
				index = value;
			}
		}

		public bool OK
		{
			get
			{
				return ok;
			}
			set
			{
				ok = value;
			}
		}

		public string Ctx
		{
			get
			{
				return ctx;
			}
			set
			{
				ctx = value;
			}
		}

		public string CheckSum
		{
			get
			{
				return checkSum;
			}
			set
			{
				checkSum = value;
			}
		}

		public uint Crc32
		{
			get
			{
				return crc32;
			}
			set
			{
				crc32 = value;
			}
		}

		public string ETag
		{
			get
			{
				return eTag;
			}
			set
			{
				eTag = value;
			}
		}

		/// <summary>
		/// Sets nothing, so numbers start at zero, flags at false and strings at null until
		/// assigned.
		/// </summary>
		public BlkputRet()
		{
		}
	}
}

/*
 * Holds one message tied to an AirDevice, with text fields for sender, type, content, account and
 * tag, plus a flag saying whether it should be inserted into a database. The constructor gives
 * From and PType the same TiQNarfireE(50486) string and empties the other text fields. It also
 * sets NeedInsertToDb to true and stamps Date with the local time.
 */
using System;

namespace GarroVik
{
    public class AirMsgBase
    {
        private string from;

		private AirDevice device;

		private string pType;

		private string content;

		private string accountId;

		private string tag;

		private bool needInsertToDb;

		public DateTime Date;

		/// <summary>
		/// The constructor does not set this field, so it is 0 until assigned.
		/// </summary>
		public int PID;

		public AirMsgBase(AirDevice dev)
		{
			JGHvlmaMwHbxHtC2gsP.qq5pxWaWN1aR9dE9tgZ.GBSTP54ziiW6i();
			from = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(50486);
			pType = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(50486);
			content = "";
			accountId = "";
			tag = "";
			needInsertToDb = true;
			Date = System.DateTime.Now;
			device = dev;
		}

		public string Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		public string AccountID
		{
			get
			{
				return accountId;
			}
			set
			{
				accountId = value;
			}
		}

		public string Content
		{
			get
			{
				return content;
			}
			set
			{
				content = value;
			}
		}

		public string From
		{
			get
			{
				return from;
			}
			set
			{
				from = value;
			}
		}

		public AirDevice Device
		{
			get
			{
				return device;
			}
			set
			{
				device = value;
			}
		}

		public string PType
		{
			get
			{
				return pType;
			}
			set
			{
				pType = value;
			}
		}

		public bool NeedInsertToDb
		{
			get
			{
				return needInsertToDb;
			}
			set
			{
				needInsertToDb = value;
			}
		}
    }
}

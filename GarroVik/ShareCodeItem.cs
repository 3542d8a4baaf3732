/*
 * Holds one saved share code entry with its display fields and edit and group flags. Value builds
 * a compact JSON string from only the last time, name, remark and device id. Index, ShareCode,
 * GroupBy and both flags are left out of it.
 */
using System;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class ShareCodeItem
	{
		int mIndex;
		string mName;
		string mRemark;
		string mShareCode;
		string mGroupBy;
		string mDeviceId;
		DateTime mLastDatetime;
		bool mIsGroup;

		bool mIsEdit;

		public int Index {
			get{ return mIndex; }
			set{ mIndex = value; }
		}

		public string Name { 
			get{ return mName; }
			set{ mName = value; }
		}

		public string Remark { 
			get{ return mRemark; }
			set{ mRemark = value; }
		}

		public string ShareCode { 
			get{ return mShareCode; }
			set{ mShareCode = value; }
		}

		public string GroupBy { 
			get{ return mGroupBy; }
			set{ mGroupBy = value; }
		}

		public string DeviceId { 
			get{ return mDeviceId; }
			set{ mDeviceId = value; }
		}

		public DateTime LastDatetime { 
			get{ return mLastDatetime; }
			set{ mLastDatetime = value; }
		}

		public bool IsGroup { 
			get{ return mIsGroup; }
			set{ mIsGroup = value; }
		}

		public bool IsEdit {
			get{ return mIsEdit; }
			set{ mIsEdit = value; }
		}

		public string Value { 
			get{ 
				JObject jvalue = new JObject ();
				jvalue.Add ("lastTime", this.LastDatetime);
				jvalue.Add ("name", this.Name);
				jvalue.Add ("remark", this.Remark);
				jvalue.Add ("deviceId", this.DeviceId);
				// Formatting.None writes the object on one line. The empty converter array keeps
				// Json.NET's default conversion, so LastDatetime is written as an ISO 8601 date
				// string.
				return jvalue.ToString (Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonConverter[]{ }); 
			}
		}
	}
}

namespace GarroVik
{
	/// <summary>
	/// Result of a virtual display request; a fresh instance starts as Unknow with an empty key,
	/// never null.
	/// </summary>
	public class ExecuteVDSResult
	{
		public VDSResultEnum Code {
			get;
			set;
		}

		public string MqttKey
		{
			get;
			set;
		}
        public ExecuteVDSResult ()
        {
			Code = VDSResultEnum.Unknow;
			MqttKey = "";
		}
	}

	public class ExecuteCameraResult
	{
		public ExecuteCameraResult ()
		{
			Code = CameraResultEnum.Unknow;

			CameraCount = 0;
			CameraId = 0;
			// -99 marks an orientation the phone has not reported yet.
			Orientation = -99;
			IsSupport = false;
			MqttKey = "";
		}
		/// <summary>
		/// Only Code is set here, so the nullable flags stay null and MqttKey stays null rather
		/// than empty.
		/// </summary>
		public ExecuteCameraResult(CameraResultEnum defaultCode) {
			Code = defaultCode;
		}


		public CameraResultEnum Code {
			get;
			set;
		}

		/// <summary>
		/// 摄像头数量
		/// </summary>
		/// <value>The count of the camera.</value>
		public int CameraCount {
			get;
			set;
		}

		/// <summary>
		/// 屏幕方向
		/// </summary>
		public int Orientation {
			get;
			set;
		}

		/// <summary>
		/// 摄像头Id
		/// </summary>
		public int CameraId {
			get;
			set;
		}

		/// <summary>
		/// 设备支持
		/// </summary>
		public bool? IsSupport {
			get;
			set;
		}

		/// <summary>
		/// 应用程序获取权限
		/// </summary>
		public bool? HasPermission {
			get;
			set;
		}

		/// <summary>
		/// 闪光灯
		/// </summary>
		public bool? SupportFlash {
			get;
			set;
		}

		/// <summary>
		/// 设备本身权限
		/// </summary>
		public bool? HasRemoteAccess {
			get;
			set;
		}

		public string MqttKey
        {
			get;
			set;
		}
	}
}

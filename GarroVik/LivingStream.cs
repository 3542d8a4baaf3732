/*
 * Holds the state of one live room: identifiers and credentials, time and viewer counters, and a
 * lazily built viewer list. StartLive runs a one-second repeating timer on the main thread that
 * advances CurrentLiveTime and then calls the given callback; PauseLive and StopLive both
 * invalidate and drop that timer. LivingViewer records a viewer's token, nickname and a join time
 * fixed when it is created.
 */
using System;
using System.Collections.Generic;
using SeldeVia;
using Foundation;
using WebSocket4Net;
using Newtonsoft.Json;
using SuperSocket.ClientEngine;

namespace GarroVik
{
	/// <summary>
	/// 直播流
	/// </summary>
	public class LivingStream:NSObject
	{
		#region Propertiy
		public string TokenId { set; get; } = "";       // 连接之后api返回的token
		public string UserName { set; get; } = "";      // 用户名称

		public string RoomId { set; get; } = "";       // 流编号（房间号）
		public string Password { set; get; } = "";     // 房间密码
		public string SdpOffer { set; get; } = "";     // WebRtc 请求Sdp

		public string UserType { set; get; } = "";     // host/guest
		public int MaxLiveTime { set; get;}         // 最大允许直播时间（滴答时间）
		public int CurrentLiveTime { set; get;}     // 当期已经直播时间（滴答时间）
		public int MaxViewer { set; get;}           // 最大观众人数
		public int CurrentViewer { set; get;}       // 当前观众人数
		public int StartLiveTime { set; get;}       // 开始直播时间，常数
		public int SigSystemTime { set; get;}       // 信令服务器当前时间（滴答时间）					
		public int RemainTime { set; get;}          // 剩余时间 计算公式：直播开始时间 + 允许最大直播时间 - 当前滴答时间
		/// <summary>
		/// Created on the first read of Viewer, so the property never returns null and has no
		/// setter.
		/// </summary>
		List<LivingViewer> _Viewer = null;
		public List<LivingViewer> Viewer             // 观众列表
		{
			get
			{
				if (null == _Viewer)
				{
					_Viewer = new List<LivingViewer>();
				}
				return _Viewer;
			}
		}
		/// <summary>
		/// Produces for example roomId=1,password=p,tokenId=t, printing a null TokenId as empty.
		/// </summary>
		public string ToString()
		{
			return string.Format(
				"roomId={0},"
				+ "password={1},"
				+ "tokenId={2}"
			   , RoomId
			   , Password
			   , (TokenId ?? ""));
		}
		#endregion


		#region Timer
		private Foundation.NSTimer _tmrLive = null;//计时器
		public void StartLive(Action callback)
		{
			// The timer is created on the main thread because a scheduled NSTimer attaches to the
			// run loop of the thread that creates it.
			BeginInvokeOnMainThread(() =>
			{
				_tmrLive = Foundation.NSTimer.CreateRepeatingScheduledTimer(1.0, (obj) =>
				{
					if (null == obj)
					{
						return;
					}
					CurrentLiveTime++;

					callback?.Invoke();
				});
			});
		}
		public void PauseLive()
		{
			if (null != _tmrLive)
			{
				_tmrLive.Invalidate();
				_tmrLive = null;
			}
		}
		public void StopLive()
		{
			if (null != _tmrLive)
			{
				_tmrLive.Invalidate();
				_tmrLive = null;
			}
		}
		#endregion
	}

	/// <summary>
	/// 观众
	/// </summary>
	public class LivingViewer
	{
		public string TokenId { set; get; } = "";
		public string NickName { set; get; } = "";	//昵称

		DateTime _JoinTime;
		public DateTime JoinTime					// 加入时间
		{
			private set { _JoinTime = value; }
			get { return _JoinTime; }
		}

		public LivingViewer()
		{
			JoinTime = DateTime.Now;
		}
	}
}

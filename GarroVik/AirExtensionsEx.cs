/*
 * Turns a device's video rotation, or its camera orientation, into a quarter-turn index from 0 to
 * 3.
 */
using System;
using System.Linq;

using WebSocket4Net;
using Newtonsoft.Json.Linq;
using quameVik.Android;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace GarroVik
{
	public static class AirExtensionsEx
	{
		/// <summary>
		/// When streaming, a device type containing "mac" always yields 0. In the camera branch,
		/// cases 0 and 2 swap their results for a front camera. Any angle or orientation not listed
		/// also yields 0.
		/// </summary>
		public static int GetCameraOrientation(this AirDevice dev, int video_rotation){
			int rotation = 0;
			if (dev.AirMirror.UseStream) {
				if (!dev.DeviceType.ToString ().ToLower ().Contains ("mac")) {
					if (video_rotation == 90) {
						rotation = 3;
					} else if (video_rotation == 270) {
						rotation = 1;
					} else if (video_rotation == 180) {
						rotation = 2;
					}
				}
			} else {
				switch (dev.AirMirror.CameraOrientation) {
				case 0:
					{
						rotation = 3;
						if (!(dev.AirMirror.IsRearCamera || dev.AirMirror.IsSwitchCamera))
						{
							rotation = 1;
						}

						break;
					}
				case 1:
					{
						rotation = 0;
						break;
					}
				case 2:
					{
						rotation = 1;
						if (!(dev.AirMirror.IsRearCamera || dev.AirMirror.IsSwitchCamera))
						{
							rotation = 3;
						}

						break;
					}
				case 3:
					{
						rotation = 2;
						break;
					}
				}
			}

			return rotation;
		}
	}
}

/*
 * Provides fixed UI values as static properties: a 1-second notify window auto-close time, a
 * 38-point menu item height, and icons. Each icon read calls NSImage_Extension.LocalImage with a
 * file name.
 */
using Foundation;

namespace GarroVik
{
	public struct CommonSetting
	{
		public static double NotifyWindowCloseTime
		{
			get
			{
				// 윈도우의 오토클로즈 타임 입니다
				return 1.0f;
			}
		}

		public static AppKit.NSImage RefreshIcon
		{
			get{
				return NSImage_Extension.LocalImage("refresh.png");
			}
		}

		public static AppKit.NSImage RefreshDeviceIcon{
			get{
				return NSImage_Extension.LocalImage("reload2.png");
			}
		}

		public static AppKit.NSImage GoBackIcon{
			get{
				return NSImage_Extension.LocalImage("go_back.png");
			}
		}

		public static AppKit.NSImage CombinDownIcon{
			get{
				return NSImage_Extension.LocalImage("combine_down.png");
			}
		}

		public static float CustomizedMenuItemHeight{
			get{
				return 38;
			}
		}
	}
}

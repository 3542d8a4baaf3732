/*
 * Turns an inset string into left, top, right and bottom margins and, for a source image size and
 * a target draw size, builds matching pairs of source and destination rectangles for a nine-slice
 * or three-slice stretch. It also calls the system privacy framework for preflight and request
 * checks. That framework is opened by path through dlopen, and the module handle and the resolved
 * function pointers are kept in static fields that both calls share. The request call hands native
 * code a block whose target is a managed callback, and the nested block handler recovers that
 * callback and calls it with the granted flag. A small event-argument type carries a JSON object.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using Serilog;
namespace GarroVik
{
	public class SplitHelper
	{
		/// <summary>
		/// Source slices, in the same order as DrawRects. Both arrays stay null unless the
		/// size-taking constructor ran with a non-null split string.
		/// </summary>
		private readonly CGRect[] m_ImageRects;
		private readonly CGRect[] m_DrawRects;
		public float Left
		{
			get;
			set;
		}
		public float Top
		{
			get;
			set;
		}
		public float Right
		{
			get;
			set;
		}
		public float Bottom
		{
			get;
			set;
		}
		public CGRect[] ImageRects
		{
			get
			{
				return m_ImageRects;
			}
		}
		public CGRect[] DrawRects
		{
			get
			{
				return m_DrawRects;
			}
		}
		/// <summary>
		/// Expects at least four comma-separated numbers in left, top, right, bottom order. Fewer
		/// parts throw, and float.Parse follows the current culture. No rectangles are built here.
		/// </summary>
		public SplitHelper(string split)
		{
			Left = 0;
			Top = 0;
			Right = 0;
			Bottom = 0;
			if(split != null)
			{
				string[] parts = split.Split(new char[]
				{
					','
				});
				Left = float.Parse(parts[0]);
				Top = float.Parse(parts[1]);
				Right = float.Parse(parts[2]);
				Bottom = float.Parse(parts[3]);
			}
		}
		/// <summary>
		/// Accepts either plain "left,top,right,bottom" numbers, with any "P_" removed, or tagged
		/// parts such as "P_L_10". Margins are fixed pixel sizes taken out of each size's width and
		/// height.
		/// </summary>
		public SplitHelper(string split, CGSize imgSize, CGSize drawSize, bool isNice = true)
		{
			Left = 0;
			Top = 0;
			Right = 0;
			Bottom = 0;
			if(split != null)
			{
				// In the tagged form this result is discarded, and the string is split again
				// without removing anything.
				string[] parts = split.Replace("P_", "").Split(new char[]
				{
					','
				});
				// Tagged parts can come in any order. A missing tag leaves its margin at 0, and
				// parts without a known tag are ignored.
				if(split.Contains("P_L_"))
				{
					parts = split.Split(new char[] { ',' });
					for(int i = 0; i < parts.Length; i++)
					{
						string part = parts[i];
						if(part.Contains("P_L_"))
						{
							Left = float.Parse(part.Replace("P_L_", ""));
						}
						else if(part.Contains("P_R_"))
						{
							Right = float.Parse(part.Replace("P_R_", ""));
						}
						else if(part.Contains("P_B_"))
						{
							Bottom = float.Parse(part.Replace("P_B_", ""));
						}
						else if(part.Contains("P_T_"))
						{
							Top = float.Parse(part.Replace("P_T_", ""));
						}
					}
				}
				else
				{
					Left = float.Parse(parts[0]);
					Top = float.Parse(parts[1]);
					Right = float.Parse(parts[2]);
					Bottom = float.Parse(parts[3]);
				}
				// Index is row times three plus column, with rows built from y = 0 (bottom band)
				// upward. Corners keep their size in both arrays, and edges and center stretch to
				// what remains. Example: image 30x30, draw 100x60, all margins 10. Slice 4 is
				// (10,10,10,10) in the image and (10,10,80,40) in the draw area.
				if(isNice)
				{
					m_ImageRects = new CGRect[9];
					m_DrawRects = new CGRect[9];
					ImageRects[0] = new CGRect(0, 0, Left, Bottom);
					DrawRects[0] = new CGRect(0, 0, Left, Bottom);
					ImageRects[1] = new CGRect(Left, 0, imgSize.Width - Left - Right, Bottom);
					DrawRects[1] = new CGRect(Left, 0, drawSize.Width - Left - Right, Bottom);
					ImageRects[2] = new CGRect(imgSize.Width - Right, 0, Right, Bottom);
					DrawRects[2] = new CGRect(drawSize.Width - Right, 0, Right, Bottom);
					ImageRects[3] = new CGRect(0, Bottom, Left, imgSize.Height - Bottom - Top);
					DrawRects[3] = new CGRect(0, Bottom, Left, drawSize.Height - Bottom - Top);
					ImageRects[4] = new CGRect(Left, Bottom, imgSize.Width - Left - Right, imgSize.Height - Bottom - Top);
					DrawRects[4] = new CGRect(Left, Bottom, drawSize.Width - Left - Right, drawSize.Height - Bottom - Top);
					ImageRects[5] = new CGRect(imgSize.Width - Right, Bottom, Right, imgSize.Height - Bottom - Top);
					DrawRects[5] = new CGRect(drawSize.Width - Right, Bottom, Right, drawSize.Height - Bottom - Top);
					ImageRects[6] = new CGRect(0, imgSize.Height - Top, Left, Top);
					DrawRects[6] = new CGRect(0, drawSize.Height - Top, Left, Top);
					ImageRects[7] = new CGRect(Left, imgSize.Height - Top, imgSize.Width - Left - Right, Top);
					DrawRects[7] = new CGRect(Left, drawSize.Height - Top, drawSize.Width - Left - Right, Top);
					ImageRects[8] = new CGRect(imgSize.Width - Right, imgSize.Height - Top, Right, Top);
					DrawRects[8] = new CGRect(drawSize.Width - Right, drawSize.Height - Top, Right, Top);
					// Returning here keeps the nine-slice arrays from being replaced by the
					// three-slice ones below.
					return;
				}
				// Horizontal-only split at full height, so Top and Bottom are parsed but unused.
				// Example: Left 10, Right 10, image width 30, draw width 100. The middle slice is
				// 10 wide in the image and 80 wide when drawn.
				m_ImageRects = new CGRect[3];
				m_DrawRects = new CGRect[3];
				ImageRects[0] = new CGRect(0, 0, Left, imgSize.Height);
				DrawRects[0] = new CGRect(0, 0, Left, drawSize.Height);
				ImageRects[1] = new CGRect(Left, 0, imgSize.Width - Left - Right, imgSize.Height);
				DrawRects[1] = new CGRect(Left, 0, drawSize.Width - Left - Right, drawSize.Height);
				ImageRects[2] = new CGRect(imgSize.Width - Right, 0, Right, imgSize.Height);
				DrawRects[2] = new CGRect(drawSize.Width - Right, 0, Right, drawSize.Height);
			}
		}
		/// <summary>
		/// Sets margins only, so both rectangle arrays stay null.
		/// </summary>
		public SplitHelper(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}
	public static class TCC
	{
		/// <summary>
		/// Members take the values 0, 1 and 2 in declaration order.
		/// </summary>
		public enum TCCAccessPreflightResult
		{
			kTCCAccessPreflightGranted,
			kTCCAccessPreflightDenied,
			kTCCAccessPreflightUnknown
		}
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int AccessPreflightDelegate(IntPtr service, IntPtr options);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int AccessRequestDelegate(IntPtr service, IntPtr options, IntPtr callback);
		/// <summary>
		/// Loaded on first use by either method. The function pointers are resolved once and then
		/// reused.
		/// </summary>
		private static IntPtr TCCHModule;
		private static IntPtr AccessRequestPtr;
		private static IntPtr AccessPreflightPtr;
		public const string ScreenCaptureService = "kTCCServiceScreenCapture";
		public const string MicrophoneService = "kTCCServiceMicrophone";
		public const string CameraService = "kTCCServiceCamera";
		/// <summary>
		/// Converts a managed string into a CoreFoundation string pointer, which is passed as the
		/// service argument.
		/// </summary>
		[DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__CFStringMakeConstantString")]
		public static extern IntPtr CFStringMakeConstantString(string strName);
		public static IntPtr LoadLibrary(string lpFileName)
		{
			return ObjCRuntime.Dlfcn.dlopen(lpFileName, 0);
		}
		public static IntPtr GetFuncAddress(IntPtr hModule, string funcName)
		{
			return ObjCRuntime.Dlfcn.dlsym(hModule, funcName);
		}
		public static void CloseLibrary(IntPtr handle)
		{
			ObjCRuntime.Dlfcn.dlclose(handle);
		}
		/// <summary>
		/// Returns the preflight call's raw integer. It returns 0 without calling anything when the
		/// framework or its symbol cannot be resolved, or when no delegate is produced. Options are
		/// passed as a null pointer.
		/// </summary>
		public static int CheckAccess(string service)
		{
			int preflightResult = 0;
			if(TCC.TCCHModule == IntPtr.Zero)
			{
				TCC.TCCHModule = TCC.LoadLibrary("/System/Library/PrivateFrameworks/TCC.framework/TCC");
			}
			if(TCC.TCCHModule == IntPtr.Zero)
			{
				return preflightResult;
			}
			if(TCC.AccessPreflightPtr == IntPtr.Zero)
			{
				TCC.AccessPreflightPtr = TCC.GetFuncAddress(TCC.TCCHModule, "TCCAccessPreflight");
			}
			if(TCC.AccessPreflightPtr == IntPtr.Zero)
			{
				return preflightResult;
			}
			IntPtr cfService = TCC.CFStringMakeConstantString(service);
			TCC.AccessPreflightDelegate accessPreflight = (TCC.AccessPreflightDelegate)Marshal.GetDelegateForFunctionPointer(TCC.AccessPreflightPtr, typeof(TCC.AccessPreflightDelegate));
			if(accessPreflight == null)
			{
				return preflightResult;
			}
			preflightResult = accessPreflight(cfService, IntPtr.Zero);
			TCC.CloseLibrary(TCC.TCCHModule);
			Log.Debug("check access:{0},{1}", new object[]
			{
				preflightResult,
				service
			});
			return preflightResult;
		}
		/// <summary>
		/// Returns without ever calling the callback if the framework, its symbol or the delegate
		/// cannot be obtained. Otherwise the framework decides when the block runs.
		/// </summary>
		public static unsafe void AccessRequest(Action<bool> callback, string service)
		{
			if(TCC.TCCHModule == IntPtr.Zero)
			{
				TCC.TCCHModule = TCC.LoadLibrary("/System/Library/PrivateFrameworks/TCC.framework/TCC");
			}
			if(TCC.TCCHModule == IntPtr.Zero)
			{
				return;
			}
			if(TCC.AccessRequestPtr == IntPtr.Zero)
			{
				TCC.AccessRequestPtr = TCC.GetFuncAddress(TCC.TCCHModule, "TCCAccessRequest");
			}
			if(TCC.AccessRequestPtr == IntPtr.Zero)
			{
				return;
			}
			TCC.AccessRequestDelegate accessRequest = (TCC.AccessRequestDelegate)Marshal.GetDelegateForFunctionPointer(TCC.AccessRequestPtr, typeof(TCC.AccessRequestDelegate));
			if(accessRequest == null)
			{
				return;
			}
			// SetupBlock makes Handler the block's invoke function and stores the callback as its
			// Target, which AccessBlock.Callback reads back.
			BlockLiteral blockLiteral = default(BlockLiteral);
			BlockLiteral* blockPtr = &blockLiteral;
			blockLiteral.SetupBlock(TCC.AccessBlock.Handler, callback);
			IntPtr cfService = TCC.CFStringMakeConstantString(service);
			int requestResult = accessRequest(cfService, IntPtr.Zero, (IntPtr)(void*)blockPtr);
			Log.Debug("kTCCServiceScreenCapture:access request:{0},{1}", new object[]
			{
				requestResult,
				service
			});
			TCC.CloseLibrary(TCC.TCCHModule);
		}
		internal static class AccessBlock
		{
			/// <summary>
			/// Held in a static field so the delegate, and the native thunk made from it, stay
			/// alive while native code can call it.
			/// </summary>
			internal static readonly TCC.AccessBlock.AccessCallback Handler;
			static AccessBlock()
			{
				Handler = new TCC.AccessBlock.AccessCallback(Callback);
			}
			/// <summary>
			/// The attribute lets ahead-of-time compilation generate the native-to-managed entry
			/// for this method.
			/// </summary>
			[MonoPInvokeCallback(typeof(TCC.AccessBlock.AccessCallback))]
			private static unsafe void Callback(IntPtr block, bool granted)
			{
				// Treats the incoming block pointer as a BlockLiteral to reach the managed Target.
				// A target that is null or not an Action<bool> is ignored.
				Action<bool> action = ((BlockLiteral*)(void*)block)->Target as Action<bool>;
				if(action != null)
				{
					action(granted);
				}
			}
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void AccessCallback(IntPtr block, bool granted);
		}
	}
	public class WebHelperEventArgs : EventArgs
	{
		public SeldeVia.JsonObject JsonObject
		{
			get;
			set;
		}
	}
}

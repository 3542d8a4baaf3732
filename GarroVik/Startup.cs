/*
 * Adds the app bundle to, and removes it from, the macOS session login items through Launch
 * Services shared file list functions bound by P/Invoke, and toggles a helper login item through
 * ServiceManagement. The static constructor loads the ApplicationServices framework and reads two
 * list constants before any method passes them on. The two list methods create a login-items list,
 * act on it and release what they created with CFRelease. Exceptions in every public method are
 * caught and logged as warnings, never rethrown.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using CoreFoundation;
using Serilog;

namespace GarroVik
{
	public static class Startup
	{
		private const string DllName = "/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices";
		private static IntPtr kLSSharedFileListSessionLoginItems;
		private static IntPtr kLSSharedFileListItemLast;

		static Startup()
		{
			var handle = ObjCRuntime.Dlfcn.dlopen(DllName, 0);
			// GetIntPtr reads the pointer stored at the symbol, so the field holds the constant's
			// value itself, which is what the list functions expect, not the symbol's address.
			kLSSharedFileListSessionLoginItems = ObjCRuntime.Dlfcn.GetIntPtr(handle, "kLSSharedFileListSessionLoginItems");
			kLSSharedFileListItemLast = ObjCRuntime.Dlfcn.GetIntPtr(handle, "kLSSharedFileListItemLast");
		}

		[DllImport(DllName, EntryPoint = "LSSharedFileListCreate")]
		public static extern IntPtr LSSharedFileListCreate(IntPtr inAllocator, IntPtr inListType, IntPtr listOptions);

		[DllImport(DllName, EntryPoint = "CFRelease", CharSet = CharSet.Unicode)]
		public static extern void CFRelease(IntPtr cf);

		[DllImport(DllName, EntryPoint = "LSSharedFileListInsertItemURL")]
		public static extern IntPtr LSSharedFileListInsertItemURL(IntPtr inList,
				IntPtr insertAfterThisItem, IntPtr inDisplayName,
				IntPtr inIconRef, IntPtr inURL, IntPtr inPropertiesToSet,
				IntPtr inPropertiesToClear);

		[DllImport(DllName, EntryPoint = "LSSharedFileListItemRemove")]
		public static extern IntPtr LSSharedFileListItemRemove(IntPtr inList, IntPtr inItem);

		[DllImport(DllName, EntryPoint = "LSSharedFileListItemResolve")]
		public static extern IntPtr LSSharedFileListItemResolve(IntPtr inItem, IntPtr inFlags, IntPtr outUrl, IntPtr outRef);

		[DllImport(DllName, EntryPoint = "LSSharedFileListCopySnapshot")]
		public static extern IntPtr LSSharedFileListCopySnapshot(IntPtr inList, IntPtr seed);

		[DllImport("/System/Library/Frameworks/ServiceManagement.framework/ServiceManagement", EntryPoint = "SMLoginItemSetEnabled")]
		public static extern bool SMLoginItemSetEnabled(IntPtr aId, bool aEnabled);

		public static void EnableLogInItem()
		{
			try
			{
				var kLoginItemsRef = IntPtr.Zero;
				var outCopy = IntPtr.Zero;
				// A zero result means the list could not be created, and the whole insert is
				// skipped.
				kLoginItemsRef = LSSharedFileListCreate(IntPtr.Zero, kLSSharedFileListSessionLoginItems, IntPtr.Zero);
				if (kLoginItemsRef != IntPtr.Zero)
				{
					// Inserts after the last item, with no display name, icon or properties,
					// pointing at the main bundle's URL.
					var myItemRef = LSSharedFileListInsertItemURL(kLoginItemsRef, kLSSharedFileListItemLast, IntPtr.Zero, IntPtr.Zero,
						Foundation.NSBundle.MainBundle.BundleUrl.Handle, IntPtr.Zero, IntPtr.Zero);

					// The returned item reference is owned by the caller, so it is released; the
					// list reference follows.
					if (myItemRef != IntPtr.Zero)
						CFRelease(myItemRef);
					CFRelease(kLoginItemsRef);
				}
			}
			catch (Exception ee)
			{
				Log.Warning(ee, "EnableLogInItem");
			}
		}

		public static bool DisenableLoginItem()
		{
			var result = false;
			try
			{
				var kLoginItemsRef = IntPtr.Zero;
				var outCopy = IntPtr.Zero;
				kLoginItemsRef = LSSharedFileListCreate(IntPtr.Zero, kLSSharedFileListSessionLoginItems, IntPtr.Zero);
				if (kLoginItemsRef != IntPtr.Zero)
				{
					// The snapshot is a copied array of the list's items, so removing from the
					// live list below doesn't shift the loop's indexes.
					outCopy = LSSharedFileListCopySnapshot(kLoginItemsRef, IntPtr.Zero);
					if (outCopy != IntPtr.Zero)
					{
						var loginItemslist = Foundation.NSArray.ArrayFromHandle<Foundation.NSObject>(outCopy);
						for (uint i = 0; i < loginItemslist.Length; i++)
						{
							var currentItem = loginItemslist[i];
							// Matching is by substring of each item's description, so every item
							// containing App_Name is removed; the result is true if at least one
							// matched.
							if (currentItem.Description.Contains(SeldeVia.Common.App_Name))
							{
								LSSharedFileListItemRemove(kLoginItemsRef, currentItem.Handle);
								result = true;
							}
						}
						CFRelease(outCopy);
					}
					CFRelease(kLoginItemsRef);
				}
			}
			catch (Exception ee)
			{
				Log.Warning(ee, "DisenableLoginItem");
			}
			return result;
		}

		public static bool SMLoginItemSetEnabledHelper(bool aEnabled)
		{
			var res = false;
			try
			{
				// The identifier is wrapped as a CFString; true enables the helper login item,
				// false disables it, and the OS result is logged.
				res = SMLoginItemSetEnabled(new CoreFoundation.CFString(SeldeVia.Common.GarroVikHelperIdentifier).Handle, aEnabled);
				Log.Information("SMLoginItemSetEnabledHelper->{0} return {1}", aEnabled, res);
			}
			catch (Exception ee)
			{
				Log.Warning(ee, "SMLoginItemSetEnabledHelper");
			}
			// Stays false when the call throws.
			return res;
		}
	}
}

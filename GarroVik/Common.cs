/*
 * Shared UI support: a model and table delegate for listing trust devices, a static color palette,
 * and font helpers. The delegate reads TrustDeviceInfo items from the table's data source and
 * builds one row view per item, keyed by the item's ID. It fills the name, id and always columns
 * and relays clicks on the always checkbox through ButtonClick. ThemeColor turns 0 to 255 RGB
 * values into device colors through FromRgba, and ThemeFont wraps NSFont and NSFontManager lookups
 * by size, weight, family and traits.
 */
using System;
using AppKit;
using CoreGraphics;
using SeldeVia;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// Row model for the trust-device table. ID also serves as the reuse identifier for row views
	/// in CoreGetRowView, and Always sets the checkbox state.
	/// </summary>
	public class TrustDeviceInfo:Foundation.NSObject
	{
		public string Name{ get; set; }

		public string ID{ get; set; }

		public bool Always{ get; set; }
	}

	public class tbTableViewDelegateForTrustDevice : tbTableViewDelegate
	{
		/// <summary>
		/// Raised with the clicked NSButton as sender; the row index is not passed, so handlers
		/// must locate the row themselves.
		/// </summary>
		public event EventHandler ButtonClick;

		public tbTableViewDelegateForTrustDevice (NSTableView tableView) : base(tableView)
		{
		}

		public override NSTableRowView CoreGetRowView (NSTableView tableView, nint row)
		{
			NSView dataView = null;
			try 
			{
				if(tableView.DataSource == null)
				{
					return null;
				}
				var dataSource = tableView.DataSource as TBTableViewDataSourceForTrustDeviceInfo;
				// Rows past either the data source count or the table's own row count get no row
				// view.
				if(dataSource == null || row >= dataSource.Count || row >= tableView.RowCount)
				{
					return null;
				}
				var identifier = dataSource.Items[(int)row].ID;

				TBTableRowView rowView = null;
				// MakeView returns a recycled view registered under this identifier, or null, in
				// which case a fresh TBTableRowView is made. Setting Identifier below lets later
				// calls reuse the view. Because the item's ID is the identifier, each device gets
				// its own reuse slot.
				dataView = tableView.MakeView (identifier, tableView);
				if (dataView == null) 
				{
					rowView = new TBTableRowView(); 
					dataView = rowView; 
				} 
				else 
				{ 
					// If a recycled view is not a TBTableRowView, rowView stays null, styling is
					// skipped and the method returns null.
					rowView = dataView as TBTableRowView; 
				}

				if (rowView != null) 
				{ 
					// Styling is reapplied on every call because a recycled view keeps whatever
					// properties it had from its earlier use.
					rowView.Reset(); 
					rowView.DrawGroupBackground = false;
					rowView.IsCustomRow = true;
					rowView.CustomBackgroudColor = NSColor.White;
					(dataView as TBTableRowView).Identifier = identifier;
				}

			}
			catch(Exception e)
			{
				// After an exception is logged, whatever view was obtained before the failure is
				// still returned if it is a TBTableRowView.
				Log.Warning (e, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
			}
			if(dataView == null)
			{
				return null;
			}
			return dataView as TBTableRowView;
		}
		
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// The column identifier both picks the cell prototype through MakeView and selects
			// which subview to fill; a cell for any other identifier is returned unfilled.
			if (tableColumn.Identifier == null) 
			{
				return null;
			}
			NSTableCellView dataCell = null;
			try
			{
				var dataSource = tableView.DataSource as TBTableViewDataSourceForTrustDeviceInfo;
				if(dataSource == null || row >= dataSource.Count)
				{
					return null;
				}
				// The pool drains the temporary native objects created while this cell is built
				// when the block ends.
				using (new Foundation.NSAutoreleasePool()) 
				{
					var item = dataSource.Items[(int)row]; 
					dataCell = tableView.MakeView (tableColumn.Identifier, tableView) as NSTableCellView;
					if (dataCell != null) 
					{
						switch (tableColumn.Identifier)
						{
							case "name":
								var textDeviceName = (dataCell.GetSubViewForIdentifier("name")).ToObject<NSTextField>();
								if (textDeviceName != null) 
								{
									textDeviceName.StringValue = item.Name;
									textDeviceName.TextColor = ThemeColor.BlackTextColor;
								}
								break;
							case "id":
								var textIp = (dataCell.GetSubViewForIdentifier("id")).ToObject<NSTextField>();
								if (textIp != null) 
								{
									textIp.StringValue = item.ID;
									textIp.TextColor = ThemeColor.BlackTextColor;
								}
								break;
							case "always":
								var button = (dataCell.GetSubViewForIdentifier("always")).ToObject<NSButton>();
								if (button != null) 
								{
									button.State = item.Always ? NSCellStateValue.On : NSCellStateValue.Off;
									// Removing the handler before adding it keeps exactly one
									// handler on a recycled button. Otherwise each reuse would add
									// another, and one click would raise ButtonClick several
									// times.
									button.Activated -= chkalways_Activated;
									button.Activated += chkalways_Activated;
								}
								break;
						}
					}
				}
			}
			catch(Exception e)
			{
				// On failure, the cell made so far, possibly partly filled, is returned.
				Log.Warning (e, "tbTableViewDelegateForTrustDevice.GetViewForItem");
			}
			return dataCell;
		}

		void chkalways_Activated(object sender, EventArgs e)
		{
			ButtonClick?.Invoke (sender, e);
		}
	}

	
	/// <summary>
	/// Colors held in static fields are created once, when the type is first used, and are shared
	/// by every caller. Properties without a backing field build or fetch a color on each access.
	/// </summary>
	public struct ThemeColor
	{
		static NSColor _CustomizedMenuItemHoverColor = FromRgba(216, 216, 216, 1);
		public static NSColor CustomizedMenuItemHoverColor
		{
			get
			{
				return _CustomizedMenuItemHoverColor;
			}
		}

		static NSColor _DimGray = FromRgba(100, 100, 100, 1);
		public static NSColor DimGray
		{
			get
			{
				return _DimGray;
			}
		}

		public static NSColor TipBackgroundColor
		{
			get
			{
				// Evaluated on every access: when Common.IsLessMacOS10x14 returns true the result
				// is opaque black, otherwise black at 0.7 alpha.
				if(Common.IsLessMacOS10x14())
				{
					return NSColor.FromDeviceWhite(0, 1f);
				}
				else
				{
					return NSColor.FromDeviceWhite(0, 0.7f);
				}
			}
		}

		public static NSColor TBackgroundColor
		{
			get
			{
				return NSColor.FromDeviceWhite(0, 1f);
			}
		}

		public static NSColor LightYellowColor
		{
			get
			{
				return FromRgba(242, 232, 184, 1);
			}
		}

		public static NSColor YellowColor
		{
			get
			{
				return NSColor.Yellow;
			}
		}

		static NSColor _RedColor = FromRgba(245, 108, 107, 1);
		public static NSColor RedColor
		{
			get
			{
				return _RedColor;
			}
		}
		
		static NSColor _LightBlueColor = FromRgba(85, 160, 236, 1);

		public static NSColor LightBlueColor
		{
			get
			{
				return ThemeColor._LightBlueColor;
			}
		}

		static NSColor _ExitControlTipColor = FromRgba(78, 196, 133, 0.9f);
		public static NSColor ExitControlTipColor
		{
			get
			{
				return _ExitControlTipColor;
			}
		}

		static NSColor _GroupTextColor = FromRgba(138, 138, 138, 1);
		public static NSColor GroupTextColor
		{
			get
			{
				return _GroupTextColor;
			}
		}

		static NSColor _BackgroundColor = FromRgba(239, 239, 239, 1);
		public static NSColor BackgroundColor
		{
			get
			{
				return _BackgroundColor;
			}
		}

		/// <summary>
		/// Chosen once at type initialization from Common.IsLessMacOS10x16, so a later change in
		/// that result does not affect it.
		/// </summary>
		static NSColor _ControlColor = Common.IsLessMacOS10x16()?FromRgba(236, 236, 236, 1):FromRgba(246, 239, 240, 1);
		public static NSColor ControlColor
		{
			get
			{
				return _ControlColor;
			}
        }

		static NSColor _ScreenBackgroundColor = FromRgba(61, 61, 61, 1);
		public static NSColor ScreenBackgroundColor
		{
			get
			{
				return _ScreenBackgroundColor;
			}
		}

		static NSColor _PanelBackgroundColor = NSColor.FromDeviceWhite(1, 0.9f);
		public static NSColor PanelBackgroundColor
		{
			get
			{
				return _PanelBackgroundColor;
			}
		}

		public static NSColor GrayColor
		{
			get
			{
				return NSColor.ControlShadow;
			}
		}

		public static NSColor WhiteColor
		{
			get
			{
				return NSColor.White;
			}
		}
		
		static NSColor _GreenColor = FromRgba(66, 198, 98, 1);

		public static NSColor GreenColor
		{
			get
			{
				return ThemeColor._GreenColor;
			}
		}

		static NSColor _LinkUrlColor = FromRgba(64, 158, 255, 1);
		public static NSColor LinkUrlColor
		{
			get
			{
				return _LinkUrlColor;
			}
		}

		static NSColor _smokeBlackColor = FromRgba(102, 102, 102, 1);
		public static NSColor SmokeBlackColor
		{
			get
			{
				return _smokeBlackColor;
			}
		}
		
		public static NSColor NSViewBackgroudColor {
			get { 
				return NSColor.Control;
			}
		}

		public static NSColor TableViewBackgroundColor {
			get {
				return NSColor.Control;
			} 
		}
	
		public static NSColor TableRowBackgroundColor {
			get {
				return NSColor.Control;
			} 
		}

		static NSColor _TableRowSelectedBackgroundColor = FromRgba (241, 241, 241, 1);
		public static NSColor TableRowSelectedBackgroundColor {
			get {
				return _TableRowSelectedBackgroundColor; 
			} 
		}

		static NSColor _TableRowTopLineColor = FromRgba(229, 229, 229, 1);
		public static NSColor TableRowTopLineColor
		{
			get
			{
				return _TableRowTopLineColor;
			}
		}

		/// <summary>
		/// Given directly in 0 to 1 components; 0.85 is about 217 on the 0 to 255 scale used by
		/// FromRgba.
		/// </summary>
		static NSColor _TableRowBottomLineColor = NSColor.FromDeviceRgba(0.85f, 0.85f, 0.85f, 1);
		public static NSColor TableRowBottomLineColor
		{
			get
			{
				return _TableRowBottomLineColor;
			}
		}

		static NSColor _BlackTextColor = FromRgba(51, 51, 51, 1);
		public static NSColor BlackTextColor
		{
			get
			{
				return _BlackTextColor;
			}
		}

		static NSColor _CastGuidTitleColor = FromRgba(23, 204, 144, 1);
		public static NSColor CastGuidTitleColor
		{
			get
			{
				return _CastGuidTitleColor;
			}
		}

		static NSColor _UserPopverBackgroundColor = FromRgba(245, 245, 245, 1);
		public static NSColor UserPopverBackgroundColor
		{
			get
			{
				return _UserPopverBackgroundColor;
			}
		}

		static NSColor _MainWindowWarnPopverBackgroundColor = FromRgba(248, 243, 213, 1);
		public static NSColor MainWindowWarnPopverBackgroundColor
		{
			get
			{
				return _MainWindowWarnPopverBackgroundColor;
			}
		}

		static NSColor _UpdateSoftProgressColor = FromRgba(211, 211, 211, 0.7f);
		public static NSColor UpdateSoftProgressColor
		{
			get
			{
				return _UpdateSoftProgressColor;
			}
		}

		static NSColor _LineColor = NSColor.FromDeviceRgba(0.85f, 0.85f, 0.85f, 1);
		public static NSColor LineColor
		{
			get
			{
				return _LineColor;
			}
		}

		static NSColor _BlueColor = FromRgba(36, 131, 226, 1);
		public static NSColor BlueColor
		{
			get
			{
				return _BlueColor;
			}
		}

		static NSColor _BlackColor = FromRgba(60, 60, 60, 1);
		public static NSColor BlackColor
		{
			get
			{
				return _BlackColor;
			}
		}

		static NSColor _LightBlackColor = FromRgba(90, 94, 101, 1);
		public static NSColor LightBlackColor
		{
			get
			{
				return _LightBlackColor;
			}
		}

		static NSColor _SilverColor = FromRgba(153, 153, 153, 1);
		public static NSColor SilverColor
		{
			get
			{
				return _SilverColor;
			}
		}

		static NSColor _GrayTextColor = FromRgba(164, 168, 178, 1);
		public static NSColor GrayTextColor
		{
			get
			{
				return _GrayTextColor;
			}
		}

		static NSColor _ShareDesktopGray = FromRgba(241, 241, 242, 1);
		public static NSColor ShareDesktopGray
		{
			get 
			{ 
				return _ShareDesktopGray; 
			} 
		}

		static NSColor _TabItemTextColor = FromRgba(115, 115, 115, 1);
		public static NSColor TabItemTextColor
		{
			get
			{
				return _TabItemTextColor;
			}
		}
		
		public static NSColor LightGray
		{
			get { return NSColor.LightGray; }
		}
		
		public static NSColor DarkGray
		{
			get { return NSColor.DarkGray; }
		}
		
        

		/// <summary>
		/// Divides each 0 to 255 component by 255 for the device RGB space, so (216, 216, 216, 1)
		/// becomes about 0.847 per channel; alpha is already 0 to 1. If creation throws, the
		/// failure is logged and null is returned, so any static field initialized from a failed
		/// call stays null.
		/// </summary>
		public static NSColor FromRgba(int red, int green, int blue, float alpha = 1f)
		{
			NSColor color = null;
			try {
				color = NSColor.FromDeviceRgba(red / 255.0f, green / 255.0f, blue / 255.0f, alpha);
			}
			catch(Exception e)
			{
				Log.Warning (e, "ImageHelper.NSColorFromRgb r: {0}, g: {1}, b: {2}, a:{3}", red, green, blue, alpha);
			}
			return color;
		}
	}

	public struct ThemeFont
	{
		static string _systemFamilyName = "";
		public static string SystemFamilyName
		{
			get
			{
				// The empty string marks the value as not yet read; the first access caches the
				// family name of the 13-point system font.
				if(_systemFamilyName.IsEmpty())
				{
					_systemFamilyName = NSFont.SystemFontOfSize(13).FamilyName;
				}
				return _systemFamilyName;
			}
		}

		public static NSFont SystemFontOfSize(nfloat fontSize)
		{
			return NSFont.SystemFontOfSize(fontSize);
		}

		public static NSFont MonospacedDigitSystemFontOfSize(nfloat fontSize)
		{
			return NSFont.MonospacedDigitSystemFontOfSize(fontSize, NSFontWeight.Regular);
		}

		public static NSFont SystemFontOfSize(nfloat fontSize, nfloat weight)
		{
			return NSFont.SystemFontOfSize(fontSize, weight);
		}

		public static NSFont SystemFontOfSizeThin(nfloat fontSize)
		{
			return NSFont.SystemFontOfSize(fontSize, NSFontWeight.Thin);
		}

        public static NSFont ItalicSystemFontOfSize(string familyName, nfloat fontSize)
		{
			NSFont font;
			// Falls back to a new NSFontManager if SharedFontManager is null. FontWithFamily
			// returns null when no installed face matches the family, traits and weight, so
			// callers must handle a null font. The italic and bold variants pass weight 0, while
			// the plain variant passes 5.
			using (var manager = NSFontManager.SharedFontManager ?? new NSFontManager())
			{
				font = manager.FontWithFamily(familyName, NSFontTraitMask.Italic, 0, fontSize);
			}
			return font;
		}

		public static NSFont ItalicBoldSystemFontOfSize(string familyName, nfloat fontSize)
		{
			NSFont font;
			using (var manager = NSFontManager.SharedFontManager ?? new NSFontManager())
			{
				font = manager.FontWithFamily(familyName, NSFontTraitMask.Bold | NSFontTraitMask.Italic, 0, fontSize);
			}
			return font;
		}

		public static NSFont BoldSystemFontOfSize(string familyName, nfloat fontSize)
		{
			NSFont font;
			using (var manager = NSFontManager.SharedFontManager ?? new NSFontManager())
			{
				font = manager.FontWithFamily(familyName, NSFontTraitMask.Bold, 0, fontSize);
			}
			return font;
		}

		/// <summary>
		/// This asks for a plain face of the family, with no traits and the normal weight.
		/// </summary>
		public static NSFont SystemFontOfSize(string familyName, nfloat fontSize)
		{
			NSFont font;
			using (var manager = NSFontManager.SharedFontManager ?? new NSFontManager())
			{
				font = manager.FontWithFamily(familyName, (NSFontTraitMask)0, 5, fontSize);
			}
			return font;
		}

		public static NSFont BoldSystemFontOfSize(nfloat fontSize)
		{
			return NSFont.BoldSystemFontOfSize(fontSize);
		}
		
		public static NSFont SystemFontSmall
		{
			get
			{
				return NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
			}
		}

		public static NSFont SystemFontRegular
		{
			get
			{
				return NSFont.SystemFontOfSize(NSFont.SystemFontSize);
			}
		}

		public static NSFont SystemFontRegularThin
		{
			get
			{
				return NSFont.SystemFontOfSize(NSFont.SystemFontSize, NSFontWeight.Thin);
			}
		}

		public static NSFont SystemFontMini
		{
			get
			{
				// A fixed 9-point size, independent of the system small size used by
				// SystemFontSmall.
				return NSFont.SystemFontOfSize(9);
			}
		}
	}
}

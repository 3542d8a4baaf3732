/*
 * Text view that raises CustomLinkAction with the string stored under a clicked character's "link"
 * attribute, and blocks text selection.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
	[Register("TBLinkTextView")]
	public class TBLinkTextView : NSTextView
	{
		public event EventHandler<string> CustomLinkAction;

		public TBLinkTextView()
		{

		}

		public TBLinkTextView(IntPtr handle) : base(handle)
		{

		}

		public override void MouseDown(NSEvent theEvent)
		{
			if (CustomLinkAction != null)
			{
				var textStorageRange = new NSRange(0, Value.Length);
				CGPoint contentOffset = this.ConvertPointFromView(theEvent.LocationInWindow, null);
				// A click past the last character gives Value.Length, stepped back to the last
				// character; with empty text this gives -1, which fails the range check below.
				var index = (int)CharacterIndex(contentOffset);
				if (index == Value.Length)
					index--;
				
				if (index >= textStorageRange.Location && index < textStorageRange.Location + textStorageRange.Length)
				{		
					NSRange range = new NSRange();

					NSDictionary dict = TextStorage.GetAttributes(index, out range);

					if (dict != null && range.Location != NSRange.NotFound)
					{
						var url = (NSString)dict.ObjectForKey((NSString)"link");
						if (url != null) {
							CustomLinkAction.Invoke(this, url.ToString());
						}
					}

				}
			}

			// Base handling runs whether or not a link was hit.
			base.MouseDown(theEvent);
		}

		public override NSRange SelectionRange(NSRange proposedCharRange, NSSelectionGranularity granularity)
		{
			// Returning an empty range for every proposal keeps the user from selecting text.
			return new NSRange(0, 0);
		}

		private void ReleaseDesignerOutlets()
		{
		}
	}
}

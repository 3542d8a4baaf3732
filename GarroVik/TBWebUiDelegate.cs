/*
 * Builds a context-menu item for one WebKit menu tag, carrying the tag, target and represented
 * object. The copy, dictionary lookup, Spotlight and web search tags get a title and an
 * Objective-C action selector. The two clipboard tags instead get a .NET Activated handler that
 * writes the clicked element to the general pasteboard. Any other tag yields null.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using WebKit;

namespace GarroVik
{
    public class TBWebUIDelegate : WebUIDelegate
    {
        private NSMenuItem menuItemWithTag(WebMenuItemTag tag,NSObject target, NSObject representedObject)
        {
            var menuItem = new NSMenuItem();
            menuItem.Tag = (int)tag;
            menuItem.Target = target;
            menuItem.RepresentedObject = representedObject;
            switch (tag)
            {
                // Action selectors are sent to Target, or along the responder chain when Target is
                // null.
                case WebMenuItemTag.Copy:
                    menuItem.Title = "Copy";
                    menuItem.Action = new Selector("copy:");
                    break;
                case WebMenuItemTag.LookUpInDictionary:
                    menuItem.Title = "Look Up in Dictionary";
                    menuItem.Action = new Selector("_lookUpInDictionaryFromMenu:");
                    break;
                case WebMenuItemTag.SearchInSpotlight:
                    menuItem.Title = "Search in Spotlight";
                    menuItem.Action = new Selector("_searchWithSpotlightFromMenu:");
                    break;
                case WebMenuItemTag.SearchWeb:
                    menuItem.Title = "Search in Google";
                    menuItem.Action = new Selector("_searchWithGoogleFromMenu:");
                    break;
                case WebMenuItemTag.CopyLinkToClipboard:
                    menuItem.Title = "Copy";
                    // The handler expects RepresentedObject to be the element dictionary with a
                    // WebElementFrame entry. It declares the URL type on the pasteboard, then asks
                    // that frame's WebView to write the element in that type.
                    menuItem.Activated += (sender, e) =>
                    {
                        var element = (sender as NSMenuItem).RepresentedObject as NSDictionary;
                        var pasteBoard = NSPasteboard.GeneralPasteboard;
                        pasteBoard.DeclareTypes(new string[] { NSPasteboard.NSUrlType.ToString() }, this);
                        var webFrame = element.ObjectForKey(new NSString("WebElementFrame")) as WebKit.WebFrame;
                        webFrame.WebView.WriteElement(element, new NSObject[] { NSPasteboard.NSUrlType }, pasteBoard);

                    };
                    break;
                case WebMenuItemTag.CopyImageToClipboard:
                    menuItem.Title = "Copy";
                    menuItem.Activated += (sender, e) =>
                    {
                        var element = (sender as NSMenuItem).RepresentedObject as NSDictionary;

                        var pasteBoard = NSPasteboard.GeneralPasteboard;
                        // Same sequence as the link case, but with the TIFF type so the image
                        // itself is copied.
                        pasteBoard.DeclareTypes(new string[] { NSPasteboard.NSTiffType.ToString() }, this);

                        var webFrame = element.ObjectForKey(new NSString("WebElementFrame")) as WebKit.WebFrame;
                        webFrame.WebView.WriteElement(element, new NSObject[] { NSPasteboard.NSTiffType }, pasteBoard);


                    };
                    break;
                default:
                    return null;
            }
            return menuItem;
        }

    }
}

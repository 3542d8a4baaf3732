/*
 * Reads and writes the general pasteboard as text, TIFF image data or a list of file names. The
 * two writers re-enter themselves on the main thread asynchronously. GetDataFromClipboard blocks
 * on the main thread instead, so it can hand its filled list back to the caller. The text and
 * image getters take only the first item GetDataFromClipboard returns for one type. The file-name
 * and all-types readers query a pasteboard directly on the calling thread.
 */
using AppKit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace quameVik.CoreModule
{
    public class MyComputer
    {
        public static void SetTextToClipboard(string strValue)
        {

            //--- 只有执行在主线程上才行
            if (!Foundation.NSThread.IsMain)
            {


                // Off the main thread the call is queued and returns at once, so the pasteboard
                // may not hold the text yet when the caller continues.
                Foundation.NSBundle.MainBundle.BeginInvokeOnMainThread(() =>
                {
                    SetTextToClipboard(strValue);
                });

            }
            else
            {
                NSPasteboard pasteBoard = NSPasteboard.GeneralPasteboard;
                // DeclareTypes clears the previous contents and declares plain text as the only
                // type before the string is written.
                pasteBoard.DeclareTypes(new string[] { NSPasteboard.NSStringType }, null);
                pasteBoard.SetStringForType(strValue, NSPasteboard.NSStringType);
            }
        }

        public static void SetImageToClipboard(NSImage img)
        {
            if (!Foundation.NSThread.IsMain)
            {
                Foundation.NSBundle.MainBundle.BeginInvokeOnMainThread(() =>
                {
                    SetImageToClipboard(img);
                });

            }
            else
            {
                NSPasteboard pasteBoard = NSPasteboard.GeneralPasteboard;
                pasteBoard.DeclareTypes(new string[] { NSPasteboard.NSTiffType }, null);
                pasteBoard.SetDataForType(img.AsTiff(), NSPasteboard.NSTiffType);

            }
        }

        public static string GetTextFromClipboard()
        {
            string strValue = string.Empty;
            // Only the first matching entry is used; with no text on the pasteboard the result
            // stays an empty string.
            List<object> list = GetDataFromClipboard(NSPasteboard.NSStringType);
            if (list.Count > 0)
            {
                strValue = list[0].ToString();
            }

            return strValue;
        }

        public static NSImage GetImageFromClipboard()
        {
            NSImage img = null;
            List<object> list = GetDataFromClipboard(NSPasteboard.NSTiffType);
            if (list.Count > 0)
            {
                // For the TIFF type, GetDataFromClipboard stores NSData, so the entry is cast and
                // decoded into a new image; with no TIFF entry the result is null.
                img = new NSImage((Foundation.NSData)list[0]);
            }

            return img;
        }

        public static List<string> GetFileNamesFromClipboard()
        {
            List<string> fileNames = new List<string>();

            string NSFilenamesType = NSPasteboard.NSFilenamesType;

            NSPasteboard pasteBoard = NSPasteboard.GeneralPasteboard;
            foreach (string item in pasteBoard.Types)
            {
                if (item == NSFilenamesType)
                {
                    // The file-names type is read as a string holding an XML property list, which
                    // SeldeVia.CoreFoundation turns back into managed objects.
                    string strValue = pasteBoard.GetStringForType(item);

                    object objValue = SeldeVia.CoreFoundation.ManagedPropertyListFromXMLData(System.Text.Encoding.UTF8.GetBytes(strValue));


                    // A result that is not a list ends the search with an empty list; because of
                    // the breaks, only the first matching type is ever examined.
                    if (objValue == null || objValue is IList == false)
                    {
                        break;
                    }

                    foreach (object fileName in (IList)objValue)
                    {
                        fileNames.Add(fileName.ToString());
                    }
                    break;
                }
            }

            return fileNames;
        }

        public static List<object> GetDataFromClipboard(string NSPasteboardType = null)
        {
            List<object> list = new List<object>();

            if (!Foundation.NSThread.IsMain)
            {
                // InvokeOnMainThread waits for the block, so the list built on the main thread
                // replaces the local one before it is returned.
                Foundation.NSBundle.MainBundle.InvokeOnMainThread(() =>
                {
                    list = GetDataFromClipboard(NSPasteboardType);
                });

            }
            else
            {


                NSPasteboard pasteBoard = NSPasteboard.GeneralPasteboard;

                foreach (string item in pasteBoard.Types)
                {
                    // A null or empty type argument accepts every type, but only plain text (as
                    // string) and TIFF (as NSData) are collected; all other types are skipped.
                    if (string.IsNullOrEmpty(NSPasteboardType) || item == NSPasteboardType)
                    {

                        Foundation.NSString type = new Foundation.NSString(item);
                        if (type == NSPasteboard.NSStringType)
                        {
                            list.Add(pasteBoard.GetStringForType(item));
                        }
                        else if (type == NSPasteboard.NSTiffType)
                        {
                            list.Add(pasteBoard.GetDataForType(type));
                        }
                    }

                }
            }

            return list;
        }

        public static List<object> GetAllDataFromClipboard(NSPasteboard pd)
        {
            List<object> list = new List<object>();

            //--- 取更类型的数据
            foreach (string item in pd.Types)
            {
                // Every type on the given pasteboard is read as a string; types that give null or
                // an empty string are left out, and each kept value is also written to the
                // console.
                string data = pd.GetStringForType(item);
                if (!string.IsNullOrEmpty(data))
                {
                    Console.WriteLine(data);
                    list.Add(data);
                }
            }

            return list;
        }
    }
}

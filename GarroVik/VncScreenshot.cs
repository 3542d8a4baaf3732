/*
 * Holds the metadata for one screen image and parses it from a text header. Convert reads
 * bracketed, comma-separated key=value fields into a rectangle, a byte length, an end flag, a
 * rotation, a flag value and a screen-off marker. It fills the caller's instance, or a new one,
 * through ref and reports success as a bool.
 */
using System;
using Foundation;
using SeldeVia;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
    public class VncScreenshot
    {
        public VncScreenshot()
        {
        }
        private CGRect mRectangle = CGRect.Empty;
        private bool mIsEnd = false;
        private int mLen = 0;
        private bool mLockScreen = false;
        private int mImeBoard = 0;


        public bool SocketError{get;set;}

        public NSData ImageData{get; set;}

        public CGRect Rectangle{
            get{ return this.mRectangle;}
            set{ this.mRectangle = value;}
        }

        public bool IsEnd{
            get{ return this.mIsEnd;}
            set{ this.mIsEnd = value;}
        }
        public int Len {
            get{ return this.mLen;}
            set{ this.mLen = value;}
        }
        public bool LockScreen {
            get{ return this.mLockScreen;}
            set{ this.mLockScreen = value;}
        }

        public ScreenRotationEnum Rotation {
            get;
            set;
        }

        public int ImeBoard {
            get{ return this.mImeBoard;}
            set{ this.mImeBoard = value;}
        }

        /// <summary>
        /// Debug text of the parsed fields; ImeBoard is not included.
        /// </summary>
        public override string ToString ()
        {
            return string.Format ("[rect={0},len={1},end={2},rotate={3},lockscreen={4}]",
                this.Rectangle.ToString (),
                this.Len.ToString (),
                this.IsEnd.ToString (),
                this.Rotation,
                this.LockScreen.ToString());
        }
        

        /// <summary>
        /// Returns false when any of x, y, w, h or len is missing or any value fails to parse.
        /// Properties are assigned only after every field has parsed, so a failure leaves a
        /// passed-in instance unchanged. A null ref argument is replaced by a new instance even
        /// when parsing then fails.
        /// </summary>
        public static bool Convert (string strReceive, ref VncScreenshot vncScreenshot)
        {
            bool result = false;
            try {
                if (vncScreenshot == null) {
                    vncScreenshot = new VncScreenshot ();
                }
                if (!strReceive.Contains("x=") || !strReceive.Contains("y=") || !strReceive.Contains("w=") || !strReceive.Contains("h=") || !strReceive.Contains("len="))
                {
                    result = false;
                    return result;
                }
                // Each value runs from just after key= to the next comma or closing bracket; e.g.
                // "[x=0,y=0,w=720,h=1280,len=5000,end=1,rotate=0,flag=0]" gives x 0, w 720 and len
                // 5000.
                int pos = strReceive.IndexOf ("x=") + 2;
                int nextPos = strReceive.IndexOfAny (new char[] {
                    ',',
                    ']'
                }, pos);

                int x = int.Parse (strReceive.Substring (pos, nextPos - pos));

                pos = strReceive.IndexOf ("y=") + 2;
                nextPos = strReceive.IndexOfAny (new char[] {
                    ',',
                    ']'
                }, pos);
                int y = int.Parse (strReceive.Substring (pos, nextPos - pos));
                pos = strReceive.IndexOf ("w=") + 2;
                nextPos = strReceive.IndexOfAny (new char[] {
                    ',',
                    ']'
                }, pos);
                int w = int.Parse (strReceive.Substring (pos, nextPos - pos));
                pos = strReceive.IndexOf ("h=") + 2;
                nextPos = strReceive.IndexOfAny (new char[] {
                    ',',
                    ']'
                }, pos);
                int h = int.Parse (strReceive.Substring (pos, nextPos - pos));
                pos = strReceive.IndexOf ("len=") + 4;
                nextPos = strReceive.IndexOfAny (new char[] {
                    ',',
                    ']'
                }, pos);
                int len = int.Parse (strReceive.Substring (pos, nextPos - pos));
                // end, rotate and flag are not in the presence check above; they are located the
                // same way, and a value that fails to parse lands in the catch.
                pos = strReceive.IndexOf ("end=") + 4;
                nextPos = strReceive.IndexOfAny (new char[] { ',', ']' }, pos);
                // Only the exact text 1 counts as end.
                bool end = strReceive.Substring (pos, nextPos - pos) == "1";
                pos = strReceive.IndexOf ("rotate=") + 7;
                nextPos = strReceive.IndexOfAny (new char[] {
                    ',',
                    ']'
                }, pos);
                string rotation = strReceive.Substring (pos, nextPos - pos);

                pos = strReceive.IndexOf ("flag=") + 5;
                nextPos = strReceive.IndexOfAny (new char[] {
                    ',',
                    ']'
                }, pos);
                int imeBoard = int.Parse (strReceive.Substring (pos, nextPos - pos));
       
                bool lockScreen = false;
                // screenoff=1 anywhere in the string marks the screen as locked; without it the
                // screen counts as unlocked.
                if (strReceive.Contains ("screenoff=1")) {
                    lockScreen = true;
                }
                vncScreenshot.Rectangle = new CGRect (x, y, w, h);
                vncScreenshot.Len = len;
                vncScreenshot.IsEnd = end;
                vncScreenshot.LockScreen = lockScreen;
                // The rotate text is converted to an integer and cast straight to the enum.
                vncScreenshot.Rotation = (ScreenRotationEnum)rotation.ToInt32();
                vncScreenshot.ImeBoard = imeBoard;
                result = true;
            } catch(Exception e) {
                Log.Warning(e, "VncScreenshot.Convert");
                result = false;
            }
            return result;
        }
    }
}

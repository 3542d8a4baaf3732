/*
 * Static helpers for macOS camera capture. The static constructor loads the media frameworks by
 * path and caches the AVFoundation media-type strings. CheckAuth handles camera permission, and
 * InitSetting sets a CoreMediaIO system-object property once. ConvertYpCbCrToARBG turns a
 * three-plane 4:2:0 pixel buffer into 8-bit four-channel pixels through vImage, and
 * ImageFromSampleBuffer gets an NSImage from a sample buffer through the native helper. State is
 * shared through static fields: the library handles, the mHasInit and _isAccessGranted flags, and
 * a conversion descriptor and channel map that are built on the first conversion and reused
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using AppKit;
using AVFoundation;
using CoreGraphics;
using CoreMedia;
using CoreVideo;
using ObjCRuntime;

using Accelerate;
using SeldeVia;

namespace GarroVik
{
    public class tbCaptureSetting
    {
        /// <summary>
        /// Mirrors the native CoreMediaIO property address: three 32-bit fields in selector, scope,
        /// element order, passed by pointer to CMIOObjectSetPropertyData.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct CMIOObjectPropertyAddress
        {
            public uint mSelector;
            public uint mScope;
            public uint mElement;
        }

        /// <summary>
        /// Native vImage return codes. The P/Invoke results are read as this enum, so each value
        /// must equal its native code, and only kvImageNoError means success.
        /// </summary>
        private enum vImage_Error
        {
            kvImageNoError = 0,
            kvImageRoiLargerThanInputBuffer = -21766,
            kvImageInvalidKernelSize = -21767,
            kvImageInvalidEdgeStyle = -21768,
            kvImageInvalidOffset_X = -21769,
            kvImageInvalidOffset_Y = -21770,
            kvImageMemoryAllocationError = -21771,
            kvImageNullPointerArgument = -21772,
            kvImageInvalidParameter = -21773,
            kvImageBufferSizeMismatch = -21774,
            kvImageUnknownFlagsBit = -21775,
            kvImageInternalError = -21776,
            kvImageInvalidRowBytes = -21777,
            kvImageInvalidImageFormat = -21778,
            kvImageColorSyncIsAbsent = -21779,
            kvImageOutOfPlaceOperationRequired = -21780,
            kvImageInvalidImageObject = -21781,
            kvImageInvalidCVImageFormat = -21782,
            kvImageUnsupportedConversion = -21783,
            kvImageCoreVideoIsAbsent = -21784
        };

        /// <summary>
        /// These values are passed to vImage unchanged, so they must keep their native numbers,
        /// including the gap between 9 and 13.
        /// </summary>
        private enum vImageYpCbCrType
        {
            kvImage422CbYpCrYp8 = 0,
            kvImage422YpCbYpCr8 = 1,
            kvImage422CbYpCrYp8_AA8 = 2,
            kvImage420Yp8_Cb8_Cr8 = 3, //-- 420YpCbCr8Planar
            kvImage420Yp8_CbCr8 = 4, // -- 420YpCbCr8BiPlanar
            kvImage444AYpCbCr8 = 5,
            kvImage444CrYpCb8 = 6,
            kvImage444CbYpCrA8 = 7,
            kvImage444CrYpCb10 = 8,
            kvImage422CrYpCbYpCbYpCbYpCrYpCrYp10 = 9,
            kvImage422CbYpCrYp16 = 13,
            kvImage444AYpCbCr16 = 14
        }

        private enum vImageARGBType
        {
            kvImageARGB8888 = 0, //-- This is the standard ARGB8888 type
            kvImageARGB16U = 1, //-- This is a 16U (0xFFFF maps to 1.0) ARGB type
            kvImageARGB16Q12 = 2 //-- This is a fixed point ARGB type with 12 bits to the right of the radix point (0x1000 maps to 1.0).
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct vImage_YpCbCrToARGBMatrix
        {
            public float Yp;
            public float Cr_R;
            public float Cr_G;
            public float Cb_G;
            public float Cb_B;
        }

        /// <summary>
        /// Eight 32-bit fields in native order; ConvertYpCbCrToARBG fills them for video-range
        /// input.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct vImage_YpCbCrPixelRange
        {
            public Int32 Yp_bias;
            public Int32 CbCr_bias;
            public Int32 YpRangeMax;
            public Int32 CbCrRangeMax;
            public Int32 YpMax;
            public Int32 YpMin;
            public Int32 CbCrMax;
            public Int32 CbCrMin;
        }

        /// <summary>
        /// 128 bytes of native conversion state; Marshal.SizeOf on this struct sizes the block that
        /// GenerateConversion fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct vImage_YpCbCrToARGB
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] opaque;	//-- This struct is opaque to clients
        }

        /// <summary>
        /// Native buffer descriptor; Width, Height and BytesPerRow are pointer-sized, but the
        /// values assigned below are cast through int, so values above int.MaxValue would overflow.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct vImage_Buffer
        {
            /// <summary>
            /// Field order Data, Height, Width, BytesPerRow follows the native struct, with Height
            /// before Width.
            /// </summary>
            public IntPtr Data;
            public nint Height;
            public nint Width;
            public nint BytesPerRow;
        }

        /// <summary>
        /// Absolute framework paths, used both as DllImport targets and for the LoadLibrary calls
        /// in the static constructor.
        /// </summary>
        private const string PathAVFoundation = "/System/Library/Frameworks/AVFoundation.framework/AVFoundation";
        private const string PathCoreMedia = "/System/Library/Frameworks/CoreMedia.framework/CoreMedia";
        private const string PathCoreMediaIO = "/System/Library/Frameworks/CoreMediaIO.framework/CoreMediaIO";
        private const string PathCoreVideo = "/System/Library/Frameworks/CoreVideo.framework/CoreVideo";
        private const string PathvImage = "/System/Library/Frameworks/Accelerate.framework/Frameworks/vImage.framework/vImage";

        public static IntPtr hAVFoundation;
        public static IntPtr hCoreMedia;
        public static IntPtr hCoreMediaIO;
        public static IntPtr hCoreVideo;
        /// <summary>
        /// Handles from LoadLibrary; hvImage is used to look up the exported ITU-R 709 matrix
        /// symbol.
        /// </summary>
        public static IntPtr hvImage;

        /// <summary>
        /// These stay empty until the static constructor copies the AVFoundation constants into
        /// them.
        /// </summary>
        public static string AVMediaTypeVideo = string.Empty;
        public static string AVMediaTypeAudio = string.Empty;

        /// <summary>
        /// Writes a property on a CoreMediaIO object with no qualifier, and with the data passed as
        /// a single uint by reference; a return of zero means success.
        /// </summary>
        [DllImport(PathCoreMediaIO, EntryPoint = "CMIOObjectSetPropertyData")]
        private static extern int CMIOObjectSetPropertyData(uint kCMIOObjectSystemObject, IntPtr hCMIOObjectPropertyAddress, uint qualifierDataSize, IntPtr qualifierData, int dataSize, ref uint data);

        /// <summary>
        /// Fills the opaque conversion block from a coefficient matrix, a pixel range and the input
        /// and output formats.
        /// </summary>
        [DllImport(PathvImage, EntryPoint = "vImageConvert_YpCbCrToARGB_GenerateConversion")]
        private static extern vImage_Error vImageConvert_YpCbCrToARGB_GenerateConversion(IntPtr hvImage_YpCbCrToARGBMatrix, IntPtr hvImage_YpCbCrPixelRange, IntPtr outInfo_vImage_YpCbCrToARGB, vImageYpCbCrType inYpCbCrType, vImageARGBType outARGBType, vImageFlags flags);

        [DllImport(PathvImage, EntryPoint = "vImageConvert_420Yp8_CbCr8ToARGB8888")]
        private static extern vImage_Error vImageConvert_420Yp8_CbCr8ToARGB8888(IntPtr srcYp_vImage_Buffer, IntPtr srcCbCr_vImage_Buffer, IntPtr dest_vImage_Buffer, IntPtr info_vImage_YpCbCrToARGB, IntPtr h_permuteMap4, byte alpha, vImageFlags flags);

        /// <summary>
        /// Converts separate Y, Cb and Cr planes in 4:2:0 layout to four 8-bit channels, reordered
        /// by the permute map, with a fixed alpha.
        /// </summary>
        [DllImport(PathvImage, EntryPoint = "vImageConvert_420Yp8_Cb8_Cr8ToARGB8888")]
        private static extern vImage_Error vImageConvert_420Yp8_Cb8_Cr8ToARGB8888(IntPtr srcYp_vImage_Buffer, IntPtr srcCb_vImage_Buffer, IntPtr srcCr_vImage_Buffer, IntPtr dest_vImage_Buffer, IntPtr info_vImage_YpCbCrToARGB, IntPtr h_permuteMap4, byte alpha, vImageFlags flags);

        [DllImport(PathvImage, EntryPoint = "vImageBuffer_Init")]
        private static extern vImage_Error vImageBuffer_Init(IntPtr h_vImage_Buffer, uint height, uint width, uint pixelBits, vImageFlags flags);

        /// <summary>
        /// Runs once, before any static member is first used, so every P/Invoke call and media-type
        /// field sees the frameworks already loaded.
        /// </summary>
        static tbCaptureSetting()
        {
            hAVFoundation = API.LoadLibrary(PathAVFoundation);
            hCoreMedia = API.LoadLibrary(PathCoreMedia);
            hCoreMediaIO = API.LoadLibrary(PathCoreMediaIO);
            hCoreVideo = API.LoadLibrary(PathCoreVideo);
            hvImage = API.LoadLibrary(PathvImage);

            AVMediaTypeVideo = (string)AVMediaType.Video;
            AVMediaTypeAudio = (string)AVMediaType.Audio;
        }

        /// <summary>
        /// Set only after CMIOObjectSetPropertyData returns 0. A failed or throwing call leaves it
        /// false, so the next InitSetting tries again.
        /// </summary>
        private static bool mHasInit = false;

        /// <summary>
        /// Set before the status query and cleared only in the access-request callback, so after a
        /// Denied or Authorized result, later calls skip the check.
        /// </summary>
        private static bool _isAccessGranted = false;

        /// <summary>
        /// Before 10.14, or while the flag is set, this returns true without querying. Denied
        /// resets the app's camera permission and terminates the app. NotDetermined and Restricted
        /// ask for access asynchronously. Authorized returns true.
        /// </summary>
        public static bool CheckAuth()
        {
            bool blnResult = false;
            if (SeldeVia.Common.OSVersion >= new Version("10.14") && !_isAccessGranted)
            {
                _isAccessGranted = true;
                var status = AVCaptureDevice.GetAuthorizationStatus(AVAuthorizationMediaType.Video);
                switch (status)
                {
                    case AVAuthorizationStatus.Denied:
                        ShellTccutilResetCamera(SeldeVia.Common.GetAppSKU());
                        NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
                        break;
                    case AVAuthorizationStatus.NotDetermined:
                    case AVAuthorizationStatus.Restricted:
                        // The answer arrives in the callback, which clears _isAccessGranted so
                        // that a later call queries the status again; a refusal is only logged.
                        AVCaptureDevice.RequestAccessForMediaType(AVMediaType.Video, (accessGranted) =>
                        {
                            _isAccessGranted = false;
                            if (accessGranted)
                            {
                                blnResult = true;
                            }
                            else
                            {
                                SeldeVia.Common.Log("AVCaptureDevice.RequestAccessForMediaType failed. ");
                            }
                        });
                        break;
                    case AVAuthorizationStatus.Authorized:
                        blnResult = true;
                        break;
                }
            }
            else
                blnResult = true;

            return blnResult;
        }

        /// <summary>
        /// Runs /usr/bin/tccutil with the arguments reset, Camera and the given SKU, and returns
        /// true only when DoTask reports success.
        /// </summary>
        public static bool ShellTccutilResetCamera(string sku)
        {
            bool blnResult = false;
            var argsStr = new List<string>();
            argsStr.Add("reset");
            argsStr.Add("Camera");
            argsStr.Add(sku);
            var msg = string.Empty;
            if (SeldeVia.Common.DoTask("/usr/bin/tccutil", string.Empty, argsStr, ref msg))
                blnResult = true;

            return blnResult;
        }

        public static void Reset()
        {

        }

        public static void Stop()
        {
        }

        /// <summary>
        /// Returns true at once when a previous call succeeded. Otherwise it builds the property
        /// address, writes the value 1 to system object 1 and logs the outcome. Exceptions are
        /// logged and yield false.
        /// </summary>
        public static bool InitSetting()
        {
            bool bRtn = mHasInit;
            try
            {
                if (!mHasInit)
                {
                    // Selector and scope come from four-character strings converted by
                    // API.GetValue, and the element is 0.
                    CMIOObjectPropertyAddress prop = new CMIOObjectPropertyAddress()
                    {
                        mSelector = (uint)API.GetValue("yes "),
                        mScope = (uint)API.GetValue("glob"),
                        mElement = 0
                    };
                    uint systemObject = 1;
                    IntPtr hProp = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CMIOObjectPropertyAddress)));
                    Marshal.StructureToPtr(prop, hProp, true);
                    uint allow = 1;
                    // The data size is that of a uint, 4 bytes, matching the ref uint argument.
                    if (tbCaptureSetting.CMIOObjectSetPropertyData(systemObject, hProp, 0, IntPtr.Zero, Marshal.SizeOf(allow.GetType()), ref allow) == 0)
                    {
                        mHasInit = true;
                        bRtn = true;
                    }
                    SeldeVia.Common.Log(string.Format("CMIOObjectSetPropertyData {0}.", bRtn.ToString()));
                }
            }
            catch (Exception ex)
            {
                SeldeVia.Common.LogException(ex.ToString(), "tbCaptureSetting.Init");
            }

            return bRtn;
        }

        /// <summary>
        /// Built once by the first successful ConvertYpCbCrToARBG and reused for every later frame;
        /// infoGenerated records that both exist.
        /// </summary>
        private static IntPtr info_vImage_YpCbCrToARGB = IntPtr.Zero;
        private static IntPtr permuteMapBGRA = IntPtr.Zero;
        private static bool infoGenerated = false;

        /// <summary>
        /// Converts plane 0 (Y), plane 1 (Cb) and plane 2 (Cr) of pixelBuffer into hDataARGB, which
        /// must hold Width*4*Height bytes; 1920x1080, for example, needs 8,294,400. Plane base
        /// addresses are only valid while the pixel buffer's base address is locked, and this
        /// method does not lock it. Returns false when generation or conversion fails, or on an
        /// exception.
        /// </summary>
        private static bool ConvertYpCbCrToARBG(CVPixelBuffer pixelBuffer, IntPtr hDataARGB)
        {
            bool bRtn = false;
            IntPtr h_src_vImage_BufferYp = IntPtr.Zero;
            IntPtr h_src_vImage_BufferCbCr = IntPtr.Zero;
            IntPtr h_src_vImage_BufferCr = IntPtr.Zero;
            IntPtr h_dest_vImage_BufferARGB = IntPtr.Zero;
            try
            {
                vImage_Buffer src_vImage_BufferYp;
                vImage_Buffer src_vImage_BufferCbCr;
                vImage_Buffer src_vImage_BufferCr;
                vImage_Buffer dest_vImage_BufferARGB;

                if (!infoGenerated)
                {
                    // Video-range levels: Y is biased by 16 with 235 as its top, Cb and Cr are
                    // centred on 128 with 240 as their top, and results clamp to 0..255.
                    IntPtr vImage_YpCbCrPixelRange_ptr = API.CreateStructPtr(new vImage_YpCbCrPixelRange()
                    {
                        Yp_bias = 16,
                        CbCr_bias = 128,
                        YpRangeMax = 235,
                        CbCrRangeMax = 240,
                        YpMax = 255,
                        YpMin = 0,
                        CbCrMax = 255,
                        CbCrMin = 0
                    });

                    // Reads the ITU-R 709 coefficient matrix exported by vImage, found through the
                    // loaded hvImage handle.
                    IntPtr hvImage_YpCbCrToARGBMatrix = API.GetField(hvImage, "kvImage_YpCbCrToARGBMatrix_ITU_R_709_2");

                    info_vImage_YpCbCrToARGB = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(vImage_YpCbCrToARGB)));
                    vImage_Error err = vImageConvert_YpCbCrToARGB_GenerateConversion(hvImage_YpCbCrToARGBMatrix, vImage_YpCbCrPixelRange_ptr, info_vImage_YpCbCrToARGB, vImageYpCbCrType.kvImage420Yp8_Cb8_Cr8,
                        vImageARGBType.kvImageARGB8888, vImageFlags.PrintDiagnosticsToConsole);
                    // On failure the block is freed and infoGenerated stays false, so the next
                    // call generates the conversion again.
                    if (err != vImage_Error.kvImageNoError)
                    {
                        if (info_vImage_YpCbCrToARGB != IntPtr.Zero)
                            Marshal.FreeCoTaskMem(info_vImage_YpCbCrToARGB);
                        Console.WriteLine("convertYCbCrToBGRA: vImageConvert_YpCbCrToARGB_GenerateConversion failed.");
                        return false;
                    }
                    API.CreateStruct<vImage_YpCbCrToARGB>(info_vImage_YpCbCrToARGB);

                    // vImage writes output channel i from ARGB channel map[i]. The map {3,2,1,0}
                    // takes B, G, R, A, so pixels land in BGRA order.
                    permuteMapBGRA = Marshal.AllocCoTaskMem(4);
                    Marshal.WriteByte(permuteMapBGRA, 0, 3);
                    Marshal.WriteByte(permuteMapBGRA, 1, 2);
                    Marshal.WriteByte(permuteMapBGRA, 2, 1);
                    Marshal.WriteByte(permuteMapBGRA, 3, 0);

                    infoGenerated = true;
                }

                //get width, height and baseaddess from buffer
                src_vImage_BufferYp = new vImage_Buffer()
                {
                    Data = pixelBuffer.GetBaseAddress(0),
                    Width = (int)pixelBuffer.GetBytesPerRowOfPlane(0),
                    Height = (int)pixelBuffer.GetHeightOfPlane(0),
                    BytesPerRow = (int)pixelBuffer.GetBytesPerRowOfPlane(0)
                };

                // As for the Y plane, Width and BytesPerRow both take the plane's bytes per row,
                // and Height is the plane's row count.
                src_vImage_BufferCbCr = new vImage_Buffer()
                {
                    Data = pixelBuffer.GetBaseAddress(1),
                    Width = (int)pixelBuffer.GetBytesPerRowOfPlane(1),
                    Height = (int)pixelBuffer.GetHeightOfPlane(1),
                    BytesPerRow = (int)pixelBuffer.GetBytesPerRowOfPlane(1)
                };

                src_vImage_BufferCr = new vImage_Buffer()
                {
                    Data = pixelBuffer.GetBaseAddress(2),
                    Width = (int)pixelBuffer.GetBytesPerRowOfPlane(2),
                    Height = (int)pixelBuffer.GetHeightOfPlane(2),
                    BytesPerRow = (int)pixelBuffer.GetBytesPerRowOfPlane(2)
                };

                // The destination is tightly packed at four bytes per pixel, so a 1920-pixel width
                // gives 7,680 bytes per row.
                dest_vImage_BufferARGB = new vImage_Buffer()
                {
                    Data = hDataARGB,
                    Width = (int)pixelBuffer.Width,
                    Height = (int)pixelBuffer.Height,
                    BytesPerRow = (int)pixelBuffer.Width * 4
                };

                // Each descriptor is copied to unmanaged memory because the native call takes
                // pointers; the finally block frees them.
                h_src_vImage_BufferYp = API.CreateStructPtr(src_vImage_BufferYp);
                h_src_vImage_BufferCbCr = API.CreateStructPtr(src_vImage_BufferCbCr);
                h_src_vImage_BufferCr = API.CreateStructPtr(src_vImage_BufferCr);
                h_dest_vImage_BufferARGB = API.CreateStructPtr(dest_vImage_BufferARGB);
                var ptrRetData = SeldeVia.Common.IntPtrReadAsHex(h_dest_vImage_BufferARGB, Marshal.SizeOf(typeof(vImage_Buffer)));
                API.CreateStruct<vImage_Buffer>(h_dest_vImage_BufferARGB);
                
                // Use Cb, Cr image buffer to convert.
                if (vImage_Error.kvImageNoError == vImageConvert_420Yp8_Cb8_Cr8ToARGB8888(
                    h_src_vImage_BufferYp, h_src_vImage_BufferCbCr, h_src_vImage_BufferCr, h_dest_vImage_BufferARGB, info_vImage_YpCbCrToARGB,
                    permuteMapBGRA, 255, vImageFlags.NoFlags))
                {
                    // Reached only on kvImageNoError; the alpha of 255 in the call makes every
                    // output pixel opaque.
                    bRtn = true;
                }
                else
                {
                    Console.WriteLine("convertYCbCrToBGRA: vImageConvert_420Yp8_CbCr8ToARGB8888 failed.");
                }
            }
            catch(Exception e)
            {
                SeldeVia.Common.LogException(e.ToString(), "tbCaptureSetting.convertYCbCrToBGRA");
            }
            finally
            {
                // Runs on success, failure and exceptions alike, and frees each pointer only if it
                // was allocated.
                if (h_src_vImage_BufferYp != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(h_src_vImage_BufferYp);
                if (h_src_vImage_BufferCbCr != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(h_src_vImage_BufferCbCr);
                if (h_src_vImage_BufferCr != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(h_src_vImage_BufferCr);
                if (h_dest_vImage_BufferARGB != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(h_dest_vImage_BufferARGB);
            }

            return bRtn;
        }

        /// <summary>
        /// Serializes ImageFromSampleBuffer across threads so that only one native conversion runs
        /// at a time.
        /// </summary>
        private static object mLockerBuffer = new object();

        /// <summary>
        /// Returns null when the native helper returns a zero pointer or throws; the exception is
        /// logged as a warning.
        /// </summary>
        public static NSImage ImageFromSampleBuffer(CMSampleBuffer sampleBuffer)
        {
            NSImage image = null;
            lock (mLockerBuffer)
            {
                try
                {
                    IntPtr pImage = libAVAirPlayDllHelper.ImageFromSampleBuffer(sampleBuffer.Handle);
                    if(pImage != IntPtr.Zero)
                    {
                        image = Runtime.GetNSObject<NSImage>(pImage);
                    }
                }
                catch(Exception e)
                {
                    Log.Warning(e, "tbCaptureSetting.ImageFromSampleBuffer");
                }
            }

            return image;
        }
    }
}

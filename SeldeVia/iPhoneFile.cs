using System;
using System.IO;
using System.Text;

namespace SeldeVia
{
    /// <summary>
    /// A file on the device, read or written through an AFC connection.
    /// </summary>
    public class iPhoneFile : Stream
    {
        private const ulong ModeRead = 1;

        private const ulong ModeWrite = 3;

        private readonly nint afcHandle;

        private readonly ulong mode;

        private ulong fileRef;

        private iPhoneFile(nint afcHandle, ulong fileRef, ulong mode)
        {
            this.afcHandle = afcHandle;
            this.fileRef = fileRef;
            this.mode = mode;
        }

        /// <summary>
        /// Null when the device refuses to open the file.
        /// </summary>
        public static iPhoneFile OpenRead(iPhoneDevice device, nint afcHandle, string path)
        {
            return Open(afcHandle, path, ModeRead);
        }

        /// <summary>
        /// Creates the file or truncates an existing one; null when the device refuses.
        /// </summary>
        public static iPhoneFile OpenWrite(iPhoneDevice device, nint afcHandle, string path)
        {
            return Open(afcHandle, path, ModeWrite);
        }

        private static iPhoneFile Open(nint afcHandle, string path, ulong mode)
        {
            ulong fileRef = 0;
            nint pathPtr = CoreFoundation.StringToHeap(path, Encoding.UTF8);
            if (MobileDevice.AFCFileRefOpen(afcHandle, pathPtr, mode, ref fileRef) != 0 || fileRef == 0)
            {
                return null;
            }
            return new iPhoneFile(afcHandle, fileRef, mode);
        }

        public override bool CanRead
        {
            get
            {
                return mode == ModeRead;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return mode == ModeWrite;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return true;
            }
        }

        public override long Length
        {
            get
            {
                long current = Position;
                long length = Seek(0, SeekOrigin.End);
                Seek(current, SeekOrigin.Begin);
                return length;
            }
        }

        public override long Position
        {
            get
            {
                ulong position = 0;
                MobileDevice.AFCFileRefTell(afcHandle, fileRef, ref position);
                return (long)position;
            }
            set
            {
                Seek(value, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// The number of bytes read, 0 at the end of the file, -1 when the device reports an
        /// error.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            byte[] chunk = offset == 0 ? buffer : new byte[count];
            nuint length = (nuint)count;
            if (MobileDevice.AFCFileRefRead(afcHandle, fileRef, chunk, ref length) != 0)
            {
                return -1;
            }
            if (offset != 0)
            {
                Buffer.BlockCopy(chunk, 0, buffer, offset, (int)length);
            }
            return (int)length;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] chunk = buffer;
            if (buffer != null && offset != 0)
            {
                chunk = new byte[count];
                Buffer.BlockCopy(buffer, offset, chunk, 0, count);
            }
            if (MobileDevice.AFCFileRefWrite(afcHandle, fileRef, chunk, (nuint)count) != 0)
            {
                throw new IOException("AFCFileRefWrite failed");
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (MobileDevice.AFCFileRefSeek(afcHandle, fileRef, offset, (ulong)origin) != 0)
            {
                throw new IOException("AFCFileRefSeek failed");
            }
            return Position;
        }

        public override void SetLength(long value)
        {
            MobileDevice.AFCFileRefSetFileSize(afcHandle, fileRef, (ulong)value);
        }

        public override void Flush()
        {
        }

        public void Unlock()
        {
            MobileDevice.AFCFileRefUnlock(afcHandle, fileRef);
        }

        protected override void Dispose(bool disposing)
        {
            if (fileRef != 0)
            {
                MobileDevice.AFCFileRefClose(afcHandle, fileRef);
                fileRef = 0;
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Static helpers: DES encryption and decryption over Base64 or hex text, a timed wait,
 * file-encoding detection, file-name cleanup, thread-state checks, size formatting, and forwarding
 * of exceptions to Common. The DES text wrappers turn the key and IV strings into bytes, call the
 * byte-array overloads and convert the result; a failure comes back as null, except in
 * DecryptDESHex, which returns its input. Encoding detection has two stages: the FileStream
 * overload of CheckFileEncoding tests the first two bytes, and only when that finds nothing does
 * it pass the same stream to CheckIsUTF8, which rewinds and scans it. CheckThreadIsAlive and
 * AbortThread both depend on CheckThreadIsStop.
 */
using quameVik.CoreFoundation;
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace SeldeVia
{
    public static class Utility
    {
        /// <summary>
        /// Each read builds a new ten-entry array, so changes made to a returned array do not
        /// affect later reads.
        /// </summary>
        public static string[] KeyArray => new string[]
        {
            "P6K3mrOC",
            "c2qswokq",
            "Hya8LWh1G9",
            "9dx55Eljhr",
            "66AjmuTGyP",
            "2dbjU1OKAN",
            "U6lMKJHQ09",
            "gNwvEIGmDy",
            "qZHDpnaj3x",
            "ObRgF6U6FS"
        };

        /// <summary>
        /// Each read creates a fresh Random, and Next(10) yields 0 to 9, one of the indexes of
        /// KeyArray.
        /// </summary>
        public static int KeyToken =>
            new Random().Next(10);

        public static string EncryptDES(string strEncrypt, string strKey, string strIV)
        {
            try
            {
                // The key is padded with spaces or cut to exactly 8 characters, so "abc" becomes
                // "abc     ", and those characters must also encode to 8 bytes in UTF-8. The IV is
                // used as given, so it must encode to 8 bytes. If the byte overload fails it
                // returns null, Convert.ToBase64String then throws on null, and the catch turns
                // that into a null result.
                var rgbKey = Encoding.UTF8.GetBytes(strKey.PadRight(8).Substring(0, 8));
                var rbgiV = Encoding.UTF8.GetBytes(strIV);
                var data = Encoding.UTF8.GetBytes(strEncrypt);
                var buf = EncryptDES(data, rgbKey, rbgiV);

                return Convert.ToBase64String(buf);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="arrEncrpt"></param>
        /// <param name="rgbKey"></param>
        /// <param name="rgbIV"></param>
        /// <returns></returns>
        public static byte[] EncryptDES(byte[] arrEncrpt, byte[] rgbKey, byte[] rgbIV)
        {
            byte[] arrRet = null;
            try
            {
                // DESCryptoServiceProvider defaults to CBC mode with PKCS7 padding, so the output
                // length is the input rounded up to the next multiple of 8 bytes, plus a full
                // extra block when the input is already a multiple of 8.
                var desProvider = new System.Security.Cryptography.DESCryptoServiceProvider();
                var memStream = new MemoryStream();
                var csEncrypt = new System.Security.Cryptography.CryptoStream(
                    memStream, desProvider.CreateEncryptor(rgbKey, rgbIV),
                    System.Security.Cryptography.CryptoStreamMode.Write);

                csEncrypt.Write(arrEncrpt, 0, arrEncrpt.Length);
                // FlushFinalBlock writes the padded last block, so memStream must not be read
                // before it runs. MemoryStream.ToArray still works after the CryptoStream has
                // closed it.
                csEncrypt.FlushFinalBlock();
                csEncrypt.Close();
                csEncrypt.Dispose();
                arrRet = memStream.ToArray();
                memStream.Close();
                memStream.Dispose();
            }
            catch { }
            // Any exception leaves arrRet null, which callers treat as failure.
            return arrRet;
        }

        public static string DecryptDES(string strDecrypt, string strKey, string strIV)
        {
            try
            {
                var rgbKey = Encoding.UTF8.GetBytes(strKey.PadRight(8).Substring(0, 8));
                var rbgiV = Encoding.UTF8.GetBytes(strIV);
                // Text that is not valid Base64 throws here and the method returns null. A null
                // from the byte overload also ends in null, because Encoding.UTF8.GetString throws
                // on it.
                var data = Convert.FromBase64String(strDecrypt);
                var buf = DecryptDES(data, rgbKey, rbgiV);

                return Encoding.UTF8.GetString(buf);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="arrDecrypt"></param>
        /// <param name="rgbKey"></param>
        /// <param name="rgbIV"></param>
        /// <returns></returns>
        public static byte[] DecryptDES(byte[] arrDecrypt, byte[] rgbKey, byte[] rgbIV)
        {
            byte[] arrRet = null;
            try
            {
                var desProvider = new System.Security.Cryptography.DESCryptoServiceProvider();

                MemoryStream memStream = new MemoryStream();

                var csEncrypt = new System.Security.Cryptography.CryptoStream(
                        memStream, desProvider.CreateDecryptor(rgbKey, rgbIV),
                        System.Security.Cryptography.CryptoStreamMode.Write);
                // Padding is checked and removed when FlushFinalBlock runs, so a key or data
                // mismatch that breaks the padding throws there and is returned as null.
                csEncrypt.Write(arrDecrypt, 0, arrDecrypt.Length);
                csEncrypt.FlushFinalBlock();
                csEncrypt.Close();
                csEncrypt.Dispose();
                arrRet = memStream.ToArray();
                memStream.Close();
                memStream.Dispose();
            }
            catch
            {
                return null;
            }
            return arrRet;
        }

        public static string DecryptDESHex(string decryptString, string pKey, string iKey)
        {
            // result starts as the input, so every failure returns the hex text unchanged after
            // the exception is printed. This includes a null or empty string, whose FromHexString
            // result is null.
            string result = decryptString;
            try
            {
                var rgbKey = Encoding.UTF8.GetBytes(pKey.PadRight(8).Substring(0, 8));
                var rbgiV = Encoding.UTF8.GetBytes(iKey);
                var buffer = FromHexString(decryptString);

                var desProvider = new System.Security.Cryptography.DESCryptoServiceProvider();
                using (MemoryStream memStream = new MemoryStream())
                {
                    var csEncrypt = new System.Security.Cryptography.CryptoStream(memStream, desProvider.CreateDecryptor(rgbKey, rbgiV), System.Security.Cryptography.CryptoStreamMode.Write);
                    csEncrypt.Write(buffer, 0, buffer.Length);
                    csEncrypt.FlushFinalBlock();
                    csEncrypt.Close();
                    csEncrypt.Dispose();

                    result = Encoding.UTF8.GetString(memStream.ToArray());
                    memStream.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return result;
        }

        public static byte[] FromHexString(string strData)
        {
            byte[] bytes = null;

            if (string.IsNullOrEmpty(strData) == false)
            {
                // Two hex digits make one byte and an odd trailing digit is dropped: "ABC" gives n
                // = 1 and the single byte 0xAB. A pair that is not hex makes Convert.ToByte throw
                // to the caller.
                var n = Convert.ToInt32(Math.Floor((double)strData.Length / 2));
                bytes = new byte[n];

                for (var i = 0; i <= n - 1; i++)
                {
                    bytes[i] = Convert.ToByte(strData.Substring(i * 2, 2), 16);
                }
            }

            return bytes;
        }

        /// <summary>
        /// 等待若不计，以为无操作时仍消耗系统资源
        /// </summary>
        /// <param name="timer"></param>
        public static void WaitSeconds(double timer, string fromModule)
        {
            try
            {
                // Time is measured in seconds from the system tick counter. Each pass blocks about
                // 50 ms because the condition is never true, and the loop ends once more than
                // timer seconds have passed, so timer 1.0 returns after a little over one second
                // and timer 0 still waits one pass.
                double startClock = Environment.TickCount64 / 1000.0;

                do
                {
                    SpinWait.SpinUntil(() => false, 50);
                } while (!((Environment.TickCount64 / 1000.0) - startClock > timer));
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Console.WriteLine("Common等待解析出错 :" + ex.ToString());
            }
            finally
            {
            }
        }

        public static Encoding CheckFileEncoding(string fName)
        {
            // Encoding.Default is returned for an empty file, for a file that cannot be opened,
            // and when no test matches.
            var encoding = Encoding.Default;

            try
            {
                var fs = new FileStream(fName, FileMode.Open, FileAccess.Read);
                try
                {
                    if (fs.Length > 0)
                    {
                        var enc = CheckFileEncoding(fs);
                        if (enc != null)
                            encoding = enc;
                    }
                }
                finally { fs.Close(); }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return encoding;
        }
        public static Encoding CheckFileEncoding(FileStream fs)
        {
            var encoding = Encoding.Default;

            try
            {
                byte[] buffer = new byte[2];
                fs.Seek(0, SeekOrigin.Begin);
                fs.Read(buffer, 0, 2);
                // The first two bytes are joined as decimal text and matched against three fixed
                // strings, each mapped to one encoding. A one-byte file leaves the second buffer
                // byte as 0.
                var cc = buffer[0].ToString() + buffer[1].ToString();
                switch (cc)
                {
                    case "22027798":
                        encoding = Encoding.UTF8;
                        break;
                    case "25412657":
                        encoding = Encoding.BigEndianUnicode;
                        break;
                    case "25344956":
                        encoding = Encoding.Unicode;
                        break;
                }
                // The whole stream is scanned only when no prefix matched. The scan also returns
                // true for pure ASCII, so such files come back as UTF8.
                if (encoding == Encoding.Default && CheckIsUTF8(fs))
                {
                    encoding = Encoding.UTF8;
                }
            }
            catch (Exception)
            {
            }
            return encoding;
        }

        public static bool CheckIsUTF8(FileStream fs)
        {
            bool IsUTF8 = true;    //编码是否为UTF8   
            bool isUTF8_3B = false;//是否含有3位的UTF8编码字符   
            // nBytes is the length of the sequence begun by the current lead byte. carryBytes
            // counts continuation bytes of a sequence cut off at the end of a block; they are
            // checked at the start of the next block.
            int nBytes = 0;           //UTF8可用1-6个字节编码,实用中多用大于3个字节的编码   
            int blockCount = 0;
            byte[] buffer = new byte[10000];
            int carryBytes = 0;  //缓存字节数   
            fs.Seek(0, SeekOrigin.Begin);
            // Reads at most five 10000-byte blocks. The scan stops as soon as a multi-byte
            // sequence is seen (isUTF8_3B is set for any length above 1) or a byte fails the
            // checks. An empty stream reads 0 bytes on each pass and returns true.
            while (blockCount < 5 && !isUTF8_3B && IsUTF8)//检测10000字节 ,如果有3字节utf8编码 则认为已经编码处理  
            {
                int i = 0;
                var bytesRead = fs.Read(buffer, 0, 10000);
                while (i < carryBytes)
                {
                    if (buffer[i] >= 0x80 && buffer[i] <= 0xBF && i < bytesRead)
                    {
                        i++;
                    }
                    else
                    {
                        IsUTF8 = false;
                        break;
                    }
                }
                while (i < bytesRead && IsUTF8)
                {
                    byte val = buffer[i];
                    // The lead byte's range sets the expected sequence length. Values up to 0x80
                    // count as single bytes. Values from 0x81 to 0xBF can only continue a
                    // sequence, so as a lead byte they set nBytes to 0 and end the scan as not
                    // UTF-8.
                    if (val >= 0xFC)
                        nBytes = 6;
                    else if ((val >= 0xF8) && (val <= 0xFB))
                        nBytes = 5;
                    else if ((val >= 0xF0) && (val <= 0xF7))
                        nBytes = 4;
                    else if ((val >= 0xE0) && (val <= 0xEF))
                        nBytes = 3;
                    else if ((val >= 0xC0) && (val <= 0xDF))
                        nBytes = 2;
                    else if (val <= 0x80)
                        nBytes = 1;
                    else
                    {
                        nBytes = 0;
                        IsUTF8 = false;
                    }
                    // For example, E4 B8 AD gives nBytes 3 and both following bytes lie in
                    // 0x80..0xBF, so isUTF8_3B is set and the outer loop ends with true.
                    if ((i + nBytes) <= bytesRead)
                    {
                        if (nBytes > 1)
                        {
                            isUTF8_3B = true;
                        }
                        for (int j = i + 1; j <= i + nBytes - 1; j++)
                        {
                            if (buffer[j] < 0x80 || buffer[j] > 0xBF)
                            {
                                IsUTF8 = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A sequence running past bytesRead is not checked here; its remaining
                        // bytes are carried into the next block.
                        carryBytes = (i + nBytes - bytesRead);
                    }
                    i += nBytes;
                }
                blockCount++;
            }
            return IsUTF8;
        }

        /// <summary>
        /// 替换Windows系统下的非法文件名字符
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static string ReplaceWinIllegalName(string strName)
        {
            return ReplaceWinIllegalName(strName, false);
        }

        /// <summary>
        /// 替换Windows系统下的非法文件名字符
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static string ReplaceWinIllegalName(string strName, bool blnReplaceDot)
        {
            // Null or empty input gives an empty string, never null.
            if (string.IsNullOrEmpty(strName))
            {
                return string.Empty;
            }

            // Each listed character, including several full-width punctuation marks, becomes "-".
            // For example, "a:b.txt" gives "a-b.txt", and with blnReplaceDot it gives "a-b-txt".
            strName = strName.Replace(@"\", "-")
                .Replace(@":", "-")
                .Replace(@"*", "-")
                .Replace(@"?", "-")
                .Replace(@"""", "-")
                .Replace(@"<", "-")
                .Replace(@">", "-")
                .Replace(@"|", "-")
                .Replace(@"/", "-")
                .Replace(@"&", "-")
                .Replace(@"＆", "-")
                .Replace(@"'", "-")
                .Replace(@"‘", "-")
                .Replace(@"，", "-")
                .Replace(@"、", "-")
                .Replace(@"”", "-")
                .Replace(@"“", "-");

            if (blnReplaceDot)
            {
                strName = strName.Replace(@".", "-");
            }
            return strName;
        }

        /// <summary>
        /// 检查线程是否存活
        /// </summary>
        /// <param name="thd"></param>
        /// <returns></returns>
        public static bool CheckThreadIsAlive(Thread thd)
        {
            // An unstarted thread has none of the stop flags and is not alive, so
            // CheckThreadIsStop returns false and the thread counts as alive here.
            return CheckThreadIsStop(thd) == false;
        }

        public static void AbortThread(Thread thd)
        {
            // Abort is tried only on threads not seen as stopped; any exception it throws is
            // printed rather than passed on.
            if (CheckThreadIsStop(thd) == false)
            {
                try
                {
                    thd.Abort();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        public static string FormatFileSize(long filesize)
        {
            string formatFilesize = "";

            // Uses decimal units of 1000, not 1024, with one decimal place in the current culture:
            // 1500 gives "1.5KB", 1000000 gives "1.0MB" and 999 gives "999B".
            if (filesize >= 1000000000) //>1GB
            {
                formatFilesize = ((filesize / 1000000000.0).ToString("F1")) + "GB";
            }
            else if (filesize >= 1000000) //>1MB
            {
                formatFilesize = ((filesize / 1000000.0).ToString("F1")) + "MB";
            }
            else if (filesize >= 1000) //>1KB
            {
                formatFilesize = ((filesize / 1000.0).ToString("F1")) + "KB";
            }
            else
            {
                formatFilesize = filesize + "B";
            }
            return formatFilesize;
        }

        /// <summary>
        /// 检查线程是否停止
        /// </summary>
        /// <param name="thd"></param>
        /// <returns></returns>
        public static bool CheckThreadIsStop(Thread thd)
        {
            // A null thread counts as stopped. Any stop or abort flag marks the thread as stopped,
            // but IsAlive is checked last and overrides them, so a live thread is never reported
            // as stopped.
            bool blnResult = false;
            if (thd == null)
            {
                blnResult = true;
            }
            else
            {
                if ((((ThreadState)thd.ThreadState) & ThreadState.Aborted) == ThreadState.Aborted)
                {
                    blnResult = true;
                }
                if ((((ThreadState)thd.ThreadState) & ThreadState.Stopped) == ThreadState.Stopped)
                {
                    blnResult = true;
                }
                if ((((ThreadState)thd.ThreadState) & ThreadState.AbortRequested) == ThreadState.AbortRequested)
                {
                    blnResult = true;
                }
                if ((((ThreadState)thd.ThreadState) & ThreadState.StopRequested) == ThreadState.StopRequested)
                {
                    blnResult = true;
                }
                if (thd.IsAlive)
                {
                    blnResult = false;
                }
            }
            return blnResult;
        }

        public static void LogException(string strPrint, string funcTitle)
        {
            // Forwards the arguments unchanged to Common.LogException; the Exception overload
            // below does the same.
            Common.LogException(strPrint, funcTitle);
        }

        public static void LogException(Exception ex, string funcTitle)
        {
            Common.LogException(ex, funcTitle);
        }
    }
}

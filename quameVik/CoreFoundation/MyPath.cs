/*
 * Path helpers that split a path string on its last '/' or, when the string has no '/', on its
 * last '\\'. They return the directory part, the file name, the name without its extension or the
 * extension, and Combine joins two parts with '/'. Each splitting method first trims trailing '/'
 * characters, so "a/b/" is handled as "a/b". Trailing '\\' characters are not trimmed. Nothing
 * here touches the file system.
 */
using System;
using System.IO;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 功能:  代替 System.IO.Path
    /// </summary>
    public class MyPath
    {
        /// <summary>
        /// Separator the methods trim from path ends and the one Combine places between the two
        /// parts.
        /// </summary>
        private static char m_DirectorySeparator = '/';
        private static string m_DirectorySeparatorStr = '/'.ToString();

        /// <summary>
        /// Searched only when the path holds no '/' at all, so in a mixed path such as "a\\b/c" the
        /// '/' is the split point.
        /// </summary>
        private static string m_AltDirectorySeparatorStr = '\\'.ToString();

        /// <summary>
        /// 从路径的文件名截取文件所属目录,结尾不带分割符
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetDirectoryName(string strPath)
        {
            strPath = strPath.TrimEnd(m_DirectorySeparator);

            // Example: "dir/sub/file.txt" gives pos 7 and returns "dir/sub". "file.txt" has no
            // separator and returns an empty string, and so does "/file", because pos is 0.
            int pos = strPath.LastIndexOf(m_DirectorySeparatorStr);
            if (pos < 0)
            {
                pos = strPath.LastIndexOf(m_AltDirectorySeparatorStr);
            }

            if (pos >= 0)
            {
                return strPath.Substring(0, pos);
            }

            return string.Empty;
        }

        /// <summary>
        /// 从路径的文件名截取文件名称及扩展名
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetFileName(string strPath)
        {
            strPath = strPath.TrimEnd(m_DirectorySeparator);

            int pos = strPath.LastIndexOf(m_DirectorySeparatorStr);
            if (pos < 0)
            {
                pos = strPath.LastIndexOf(m_AltDirectorySeparatorStr);
            }

            if (pos >= 0)
            {
                // Takes everything after the separator: "dir/a.txt" has pos 3 and length 9, so
                // Substring(4, 5) gives "a.txt".
                return strPath.Substring(pos + 1, (strPath.Length - pos - 1));
            }

            // A bare name with no separator is returned as the name itself.
            return strPath;
        }

        /// <summary>
        /// 从路径的文件名截取文件名称,不包含扩展名
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetFileNameWithoutExtension(string strPath)
        {
            string retVal = string.Empty;

            strPath = strPath.TrimEnd(m_DirectorySeparator.ToString().ToCharArray());

            int pos = strPath.LastIndexOf(m_DirectorySeparatorStr);
            if (pos < 0)
            {
                pos = strPath.LastIndexOf(m_AltDirectorySeparatorStr);
            }

            // When there is no separator pos stays -1, so pos + 1 starts at 0 and the whole string
            // is taken as the name.
            if (strPath.Length > 0)
            {
                retVal = strPath.Substring(pos + 1, (strPath.Length - pos - 1));
                int dotPos = retVal.LastIndexOf('.');
                // A dot at index 0, as in ".config", is not taken as the start of an extension, so
                // the name stays ".config". For "a.b.txt" only ".txt" is removed.
                if (dotPos > 0)
                {
                    retVal = retVal.Substring(0, dotPos);
                }
            }

            return retVal;
        }

        /// <summary>
        /// 返回文件的扩展名,如果扩展名存在的话,包含前面的'.'
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetExtension(string strPath)
        {
            string retVal = string.Empty;

            strPath = strPath.TrimEnd(m_DirectorySeparator.ToString().ToCharArray());

            int pos = strPath.LastIndexOf(m_DirectorySeparatorStr);
            if (pos < 0)
            {
                pos = strPath.LastIndexOf(m_AltDirectorySeparatorStr);
            }

            if (strPath.Length > 0)
            {
                string strFilename = strPath.Substring(pos + 1, (strPath.Length - pos - 1));
                int dotPos = strFilename.LastIndexOf('.');
                if (dotPos > 0)
                {
                    // The dot is kept: "dir/a.tar.gz" gives the name "a.tar.gz" with dotPos 5, so
                    // the result is ".gz". A name with no dot, or with only a leading dot, gives
                    // an empty string.
                    retVal = strFilename.Substring(dotPos, (strFilename.Length - dotPos));
                }
            }

            return retVal;
        }

        /// <summary>
        /// 根据给定的目录及子目录或文件路径合并成一个完整的路径,强制使用a/b格式,a、b之间采用'/'
        /// </summary>
        /// <param name="dirPath">目录</param>
        /// <param name="subPath">子目录</param>
        /// <returns></returns>
        public static string Combine(string dirPath, string subPath)
        {
            // Trailing '/' on dirPath and leading '/' on subPath are removed, so exactly one '/'
            // joins them: "a/" and "/b" give "a/b". Backslashes are left as they are.
            return String.Format("{0}{2}{1}", dirPath.TrimEnd(m_DirectorySeparator), subPath.TrimStart(m_DirectorySeparator), m_DirectorySeparatorStr);
        }
    }
}

/*
 * Static helpers for the app's file work: clearing cache, log and resource folders, formatting
 * byte counts for display, walking a folder tree to total its size and list relative paths,
 * hashing file content with MD5, and building unused or cleaned file names. Each Delete...Folder
 * method routes into DeleteFolderRootFile. That method either ages out top-level files or hands
 * the folder to ClearDirectory for full recursive removal. Folder paths come from SeldeVia.Folder
 * and the age limit from AirConfig.Shares, so both must be set before any Delete call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Foundation;

namespace GarroVik
{
	public struct FileHelper
	{
		public static void DeletePhotoThumbnailCacheFolder()
		{
			DeleteFolderRootFile(SeldeVia.Folder.PhotoThumbnailCacheFolder);
		}

		public static void DeletePhotoPrevViewCacheFolder()
		{
			DeleteFolderRootFile(SeldeVia.Folder.PhotoPrevViewCacheFolder);
		} 
		 
		public static void DeleteContactImageCacheFolder()
		{
			DeleteFolderRootFile(SeldeVia.Folder.ContactImageCacheFolder);
		}

		public static void DeleteUpdateCacheFolder()
		{
			DeleteFolderRootFile(SeldeVia.Folder.UpdateFolder);
		}

        public static void DeleteExtendResourceFolder()
        {
            // Passing true removes the whole folder tree instead of only the aged files.
            DeleteFolderRootFile(SeldeVia.Folder.ExtendResourceFolder, true);
        }

		/// <summary>
		///  清空人脸图片下载信息
		/// </summary>
		public static void DeletePersonImageCacheFolder()
		{
			DeleteFolderRootFile(SeldeVia.Folder.PersonImageCacheFolder);
		}

		/// <summary>
		///  清空log文件信息
		/// </summary>
		public static void DeleteLogFolder()
		{
			DeleteFolderRootFile(SeldeVia.Folder.LogsFolder, true);
		}

		/// <summary>
		/// Does nothing when the folder is absent. With removedir, it delegates to ClearDirectory,
		/// which also deletes the folder itself. Otherwise only files directly in the folder are
		/// checked, and subfolders are left untouched.
		/// </summary>
		private static void DeleteFolderRootFile(string path, bool removedir = false )
		{
			if (!Directory.Exists(path))
			{
				return;
			}

            if (removedir)
            {
                ClearDirectory(path);
                return;
            }

			var files = Directory.GetFiles(path);
			if (files.Length <= 0)
			{
				return;
			}

			var now = DateTime.Now;
			foreach (var file in files)
			{
				var fileinfo = new FileInfo(file);
				// TimeSpan.Days counts whole days and the test is strict. With SmallestCacheDays =
				// 3, a file created 3 days 20 hours ago gives Days = 3 and is kept, while one
				// created 4 days ago is deleted. Age is measured from creation time.
				if ((now - fileinfo.CreationTime).Days > AirConfig.Shares.SmallestCacheDays)
				{
					file.DeleteFile();
				}
			}
		}

		/// <summary>
		/// 格式化显示文件大小
		/// </summary>
		/// <param name="lngsize">文件字节大小</param>
		/// <returns>格式化显示文件大小 GB|MB|KB|BB</returns>
		public static string FormatFileSize (long lngsize)
		{
			string str = "";
			// Units step by 1000, not 1024, and keep two decimals: 1,500,000 becomes 1.50MB, while
			// 999 stays 999B. Negative sizes fall to the bytes branch.
			if (lngsize >= 1000000000) {  
				str = string.Format ("{0:F2}GB", lngsize / 1000000000.00);  
			} else if (lngsize >= 1000000) {  
				str = string.Format ("{0:F2}MB", lngsize / 1000000.00);  
			} else if (lngsize >= 1000) {  
				str = string.Format ("{0:F2}KB", lngsize / 1000.00);  
			} else {
				str = lngsize.ToString ("F0") + "B";
			} 

			return str;
		}

		/// <summary>
		/// 网速专用，格式化显示文件大小
		/// </summary>
		/// <param name="lngsize">文件字节大小</param>
		/// <returns>格式化显示文件大小 GB|MB|KB|BB</returns>
		public static string FormatFileSizeForSpeed (long lngsize)
		{
			string str = "";
			// Integer division truncates before formatting, so nothing is rounded: 1,999 gives 1KB
			// and 2,500,000 gives 2MB.
			if (lngsize >= 1000000000) {  
				str = (lngsize / 1000000000).ToString ("F0") + "GB";  
			} else if (lngsize >= 1000000) {  
				str = (lngsize / 1000000).ToString ("F0") + "MB";  
			} else if (lngsize >= 1000) {  
				str = (lngsize / 1000).ToString ("F0") + "KB";  
			} else {
				str = lngsize.ToString ("F0") + "B";
			} 

			return str;
		}

		/// <summary>
		/// 得到文件夹下文件大小和文件列表
		/// </summary>
		/// <returns>文件大小.</returns>
		/// <param name="lstPath">文件列表.</param>
		/// <param name="path">文件夹绝对路径.</param>
		/// <param name="parentPath">文件夹父级路径.</param>
		public static long GetChildrenPath (ref List<string> lstPath, string path, string parentPath)
		{
			long lngsize = 0;
			DirectoryInfo di = new DirectoryInfo (path);
			// Entries are recorded relative to the starting folder's parent. Starting at /a/b with
			// an empty parentPath records b. A file /a/b/c.txt records b/c.txt, and a subfolder
			// /a/b/d recurses with b as its parentPath and records b/d. Each folder's own entry is
			// added before its contents.
			string news = parentPath.IsEmpty () ? di.Name : Path.Combine (parentPath, di.Name);
			lstPath.Add (news);

			NSError err;
			NSFileManager fm = NSFileManager.DefaultManager;
			// The listing is one level deep, and depth comes from the recursion below. If listing
			// fails, the folder's entry stays in lstPath but contributes size 0.
			string[] thePaths = fm.GetDirectoryContent (path, out err);
			if (err == null) {
				foreach (string aPath in thePaths) {
					// Compute full path
					string fullPath = Path.Combine (path, aPath);
					if (fullPath.StartsWith ("/private/var/root/Library", StringComparison.OrdinalIgnoreCase) && String.Compare (aPath, "Saved Application State", StringComparison.OrdinalIgnoreCase) == 0) {
						continue;
					}

					// Get file attr
					bool isDirectory = false;
					if (!fm.FileExists (fullPath, ref isDirectory)) {
						continue;
					}

					// If directory, recurse
					if (isDirectory) {
						lngsize += GetChildrenPath (ref lstPath, fullPath, news);
					} else {
						lngsize += new FileInfo (fullPath).Length;
						lstPath.Add (Path.Combine (news, aPath));
					}
				}
			}

			return lngsize;
		}

		/// <summary>
		/// 根据文件名取MD5特征
		/// </summary>
		/// <returns>MD5特征字符串.</returns>
		/// <param name="strFileName"> 文件路径名.</param>
		public static string GetFileHash (string strFileName)
		{
			using (FileStream fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return SeldeVia.Common.ToHexString (new MD5CryptoServiceProvider().ComputeHash(fs));
			}
		}

		/// <summary>
		/// 根据文件名取指定大小的MD5特征
		/// </summary>
		/// <returns>MD5特征字符串.</returns>
		/// <param name="fileName">文件名.</param>
		/// <param name="maxLength">文件长度.</param>
		public static string GetFileHash(string fileName, long maxLength)
		{ 
			byte[] bytes = null; 

			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
				// Files shorter than maxLength are hashed whole from the stream. Otherwise only
				// the first maxLength bytes are read into a buffer and hashed, so maxLength 1024
				// on a 5000-byte file hashes bytes 0 to 1023. A file of exactly maxLength bytes
				// takes the buffer path.
				if (fs.Length < maxLength)
				{ 
					bytes = md5.ComputeHash(fs); 
				}
				else
				{
					byte[] content = new byte[maxLength];
					fs.Read(content, 0, content.Length);
					bytes = md5.ComputeHash(content);
				}
			}

			if (bytes != null)
			{
				return SeldeVia.Common.ToHexString(bytes);
			}

			return "";
		}

		/// <summary>
		/// 获取不重名的文件名
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public static String GetFileName(String file)
		{
			int repeatTime = 1;
			string newName = file;

			// Requiring dot > 0 keeps a name that starts with a dot, such as .config, whole
			// instead of treating it as an extension only.
			int dot = file.LastIndexOf('.');
			string end = string.Empty;
			string head = file;
			if (dot > 0)
			{
				end = file.Substring(dot);
				head = file.Substring(0, dot);
			}

			NSFileManager fm = NSFileManager.DefaultManager;
			// The number grows until a free name is found: if a.txt and a(1).txt exist, a(2).txt
			// is returned. A name that does not exist is returned unchanged.
			while (fm.FileExists(newName))
			{
				newName = head + string.Format("({0})", repeatTime) + end;
				repeatTime++;
			}
			return newName;
		}

		/// <summary>
		/// 去掉非法字符
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string RemoveInvalidChars(string value)
		{
			var invalidFileNameChars = new string(Path.GetInvalidFileNameChars()) +
			                            new string(Path.GetInvalidPathChars());
			// Invalid file-name and path characters are escaped into one character class, so every
			// occurrence of any of them is stripped. The literal res:/ removal then runs on the
			// already stripped text.
			String pattern = string.Format("[{0}]", System.Text.RegularExpressions.Regex.Escape(invalidFileNameChars));
			value = new System.Text.RegularExpressions.Regex(pattern).Replace(value, "").Replace("res:/", "");
			return value;
		}

		/// <summary>
		/// 如果是文件夹,则删除文件夹和文件夹下所有文件
		/// </summary>
		/// <param name="dirname"></param>
		public static void ClearDirectory(String dirname)
		{
			// Removes depth first: subfolders are emptied and deleted, then this folder's files,
			// then the empty folder itself, because Directory.Delete without the recursive flag
			// fails on a non-empty folder. Each call has its own catch, so a failure inside a
			// subfolder is printed there and the parent carries on, though the parent's final
			// delete then fails and is printed too.
			try
			{
				var directories = Directory.GetDirectories(dirname);
				if (directories.Length > 0)
				{
					for (int i = 0; i < directories.Length; i++)
					{
						ClearDirectory(directories[i]);
					}
				}
				var files = Directory.GetFiles(dirname);
				if (files.Length > 0)
				{
					for (int j = 0; j < files.Length; j++)
					{
						File.Delete(files[j]);
					}
				}
				Directory.Delete(dirname);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}
	}
}

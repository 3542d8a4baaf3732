/*
 * Static helpers for clearing cache folders, formatting byte counts, walking directory trees,
 * computing MD5 hashes of files and choosing free file names. Every cleanup method goes through
 * deleteForFolder. That method either wipes the folder through ClearDirectory or deletes only
 * top-level files older than AirConfig.Shares.SmallestCacheDays. GetChildrenPath recurses through
 * a tree, appending relative entries to a caller-owned list and summing file sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using SeldeVia;

using Foundation;

namespace GarroVik
{
	public struct FileHelper
	{
		public static void DeletePhotoThumbnailCacheFolder()
		{
			deleteForFolder(Folder.PhotoThumbnailCacheFolder);
		}

		public static void DeletePhotoPrevViewCacheFolder()
		{
			deleteForFolder(Folder.PhotoPrevViewCacheFolder);
		}

		public static void DeleteContactImageCacheFolder()
		{
			deleteForFolder(Folder.ContactImageCacheFolder);
		}

		public static void DeleteUpdateCacheFolder()
		{
			deleteForFolder(Folder.UpdateFolder);
		}

		public static void DeleteExtendResourceFolder()
		{
			deleteForFolder(Folder.ExtendResourceFolder, true);
		}


		public static void DeletePersonImageCacheFolder()
		{
			deleteForFolder(Folder.PersonImageCacheFolder);
		}

		public static void DeleteLogFolder()
		{
			deleteForFolder(Folder.LogsFolder, true);
		}

		/// <summary>
		/// When deletePath is true, the folder and everything in it are removed. Otherwise only
		/// files directly inside it are aged out, and subfolders stay. A folder that does not exist
		/// is ignored.
		/// </summary>
		static void deleteForFolder(string folderName, bool deletePath = false)
		{
			if (Directory.Exists(folderName))
			{
				if (deletePath)
				{
					ClearDirectory(folderName);
				}
				else
				{
					string[] strpath = Directory.GetFiles(folderName);

					if (strpath.Length > 0)
					{
						DateTime now = DateTime.Now;

						foreach (string path in strpath)
						{
							FileInfo fileInfo = new FileInfo(path);

							// Days truncates, so with a setting of 3, a file 3 days 20 hours old
							// is kept and one 4 days old is deleted.
							if ((now - fileInfo.CreationTime).Days > AirConfig.Shares.SmallestCacheDays)
							{
								path.DeleteFile();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses decimal units of 1000, not 1024. For example, 1500000 becomes "1.5 MB", but 999
		/// becomes "999B", with no space, unlike the larger units.
		/// </summary>
		public static string FormatFileSize(long lngsize)
		{
			string strSize = "";

			if (lngsize >= 1000000000)
			{
				strSize = string.Format("{0:F1} GB", lngsize/1000000000.0);
			}
			else
			{
				if (lngsize >= 1000000)
				{
					strSize = string.Format("{0:F1} MB", lngsize/1000000.0);
				}
				else
				{
					if (lngsize >= 1000)
					{
						strSize = string.Format("{0:F1} KB", lngsize/1000.0);
					}
					else
					{
						strSize = lngsize.ToString("D") + "B";
					}
				}
			}

			return strSize;
		}

		public static string FormatFileSizeForSpeed(long lngsize)
		{
			string strSize = "";

			if (lngsize >= 1000000000)
			{
				strSize = (lngsize/1000000000.0).ToString("F1") + "GB";
			}
			else
			{
				if (lngsize >= 1000000)
				{
					strSize = (lngsize/1000000.0).ToString("F1") + "MB";
				}
				else
				{
					if (lngsize >= 1000)
					{
						// Integer division here, so 1999 gives "1KB", while MB and GB keep one
						// decimal place.
						strSize = (lngsize/1000).ToString("D") + "KB";
					}
					else
					{
						strSize = lngsize.ToString("D") + "B";
					}
				}
			}

			return strSize;
		}

		/// <summary>
		/// Adds this directory's relative path before its children, so each directory precedes its
		/// contents in lstPath. Returns the total bytes of the files found. If the listing fails,
		/// the directory is still listed but adds 0.
		/// </summary>
		public static long GetChildrenPath(ref List<string> lstPath, string path, string parentPath)
		{
			long size = 0;
			DirectoryInfo dirIndo = new DirectoryInfo(path);

			string strRelative = parentPath.IsEmpty() ? dirIndo.Name : Path.Combine(parentPath, dirIndo.Name);
			lstPath.Add(strRelative);

			NSError error;
			var fm = NSFileManager.DefaultManager;
			string[] content = fm.GetDirectoryContent(path, out error);

			//error != null, may be not avalid path.
			if (error == null)
			{
				for (int i = 0; i < content.Length; i++)
				{
					string temp = content[i];
					string subat = Path.Combine(path, temp);
					//filter Volumes/Macintosh HD/Applications.
					if (!subat.StartsWith("/Volumes", StringComparison.OrdinalIgnoreCase) || string.Compare(temp, "Applications", StringComparison.OrdinalIgnoreCase) != 0)
					{
						bool direcory = false;
						if (fm.FileExists(subat, ref direcory))
						{
							if (direcory)
							{
								size += GetChildrenPath(ref lstPath, subat, strRelative);
							}
							else
							{
								FileInfo fi = new FileInfo(subat);
								size += fi.Length;
								lstPath.Add(Path.Combine(strRelative, temp));
							}
						}
					}
				}
			}

			return size;
		}

		public static String GetFileHash(String strFileName)
		{
			using (FileStream fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				var md5 = new MD5CryptoServiceProvider();

				return md5.ComputeHash(fs).ToHexString();
			}
		}

		/// <summary>
		/// Hashes the whole file when it is shorter than maxLength; otherwise only the first
		/// maxLength bytes are hashed.
		/// </summary>
		public static string GetFileHash(string fileName, long maxLength)
		{
			byte[] val = null;
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				var md5 = new MD5CryptoServiceProvider();

				if (fs.Length < maxLength)
				{
					val = md5.ComputeHash(fs);
				}
				else
				{
					byte[] bytes = new byte[maxLength];
					fs.Read(bytes, 0, bytes.Length);
					val = md5.ComputeHash(bytes);
				}
			}

			if (val != null)
			{
				return val.ToHexString();
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Returns the first path that does not exist, putting _N before the last dot. For example,
		/// if "a/r.pdf" exists it tries "a/r_1.pdf", then "a/r_2.pdf", and each try is built from
		/// the original name.
		/// </summary>
		public static string GetFileName(string file)
		{
			int number = 1;
			string path = file;

			int end = file.LastIndexOf('.');
			string prefix = string.Empty;
			//There is "." in the file path. But it is not for extension.

			string name = file;
			// A dot at index 0 (or none at all) means there is no extension, so the suffix goes at
			// the end.
			if (end > 0)
			{
				prefix = file.Substring(end);
				name = file.Substring(0, end);
			}

			NSFileManager fm = NSFileManager.DefaultManager;
			while (fm.FileExists(path))
			{
				path = name + string.Format("_{0}", number) + prefix;
				number++;
			}

			return path;
		}

		/// <summary>
		/// Removes invalid file name and path characters from a string.
		/// </summary>
		public static string RemoveInvalidChars(string value)
		{
			string invalidCharsRegex = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
			// The colon is removed separately, since the platform's invalid-character sets need
			// not contain it.
			value = new Regex(string.Format("[{0}]", Regex.Escape(invalidCharsRegex))).Replace(value, "").Replace(":", "");
			return value;
		}

        /// <summary>
        /// 删除文件夹及其包含的所有文件
        /// </summary>
        public static void    ClearDirectory( string dirname )
        {
		    // Empties depth-first: subdirectories, then files, then the directory itself, because
		    // Directory.Delete without the recursive flag fails on a non-empty directory. An
		    // exception stops the work at this level and is only written to the console. A child's
		    // failure is caught in its own call, so the parent carries on.
		    try
		    {
			    //删除目录下的所有子目录
			    var directories = Directory.GetDirectories( dirname ) ;
			    if( directories.Length > 0 ) 
			    {
				    for( int i = 0; i < directories.Length; i ++ )
					    ClearDirectory( directories[i] ) ;
			    }

			    //删除目录下的所有文件
			    var files = Directory.GetFiles( dirname );
			    if( files.Length > 0 ) 
			    {
				    for( int i = 0; i < files.Length; i ++ )
					    File.Delete( files[i] ) ;
			    }

			    //删除目录
			    Directory.Delete( dirname ) ;
		    } 
		    catch( Exception ex )
		    {
			    Console.WriteLine( ex.ToString() ) ;
		    }
        }
    }
}

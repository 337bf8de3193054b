/*
 * Static helpers wrap System.IO for creating and recursively removing directories, reading and
 * writing text in the default or UTF-8 encoding, reading and writing byte arrays, existence
 * checks, copying and line splitting. Each method opens and closes its own stream, so no state is
 * kept between calls. The line readers build on the text readers, and DelDir hands the removal to
 * the private recursive DeleteDirectory. Failure handling differs by method: some return false or
 * an empty string, AddWriteFile discards errors, and the plain and binary write helpers let
 * exceptions reach the caller.
 */
using System;
using System.IO;
using System.Text;

namespace Privinix
{
	class FileTool
	{
		/// <summary>
		/// 建立目錄
		/// </summary>
		/// <param name="InPathName">欲建立的目錄名稱</param>
		public static bool CreatDir(string InPathName)
		{
			DirectoryInfo TmpPath = new DirectoryInfo(InPathName);
			if(!TmpPath.Exists)
				TmpPath.Create(); 
			// DirectoryInfo caches Exists from its first query, so without Refresh the result
			// would still show the state from before Create. The method returns true both when the
			// directory already existed and when it was just created.
			TmpPath.Refresh();
			return TmpPath.Exists;
		}

		/// <summary>
		/// 刪除目錄 - 遞迴刪除子目錄
		/// </summary>
		/// <param name="InPathName">欲刪除的目錄名稱</param>
		public static bool DelDir(string InPathName)
		{
		
			DirectoryInfo TmpPath = new DirectoryInfo(InPathName);
			// A missing directory also returns false, so callers cannot tell "nothing to delete"
			// from a failed delete.
			if(TmpPath.Exists==true)
			{
				// Any exception from the recursive delete is turned into false. This includes one
				// raised after part of the tree is already gone.
				try 
				{
					FileTool.DeleteDirectory(InPathName);
					// Refresh is needed for the same caching reason as in CreatDir. The result
					// comes from this check, not from DeleteDirectory's return value.
					TmpPath.Refresh();
					return !TmpPath.Exists;
				}
				catch
				{
					return false;
				}
			}
			else
				return false;
			
		}

		/// <summary>
		/// 遞迴刪除子目錄 - 內部使用
		/// </summary>
		/// <param name="InDir">欲刪除的目錄名稱</param>
		private static bool DeleteDirectory(string InDir)
		{
			bool Error=false;
			// Both listings are taken before anything is deleted. Files go first, then each
			// subdirectory is emptied by recursion, so the final Directory.Delete sees an empty
			// folder. Example: A holding f.txt and B/g.txt deletes f.txt, recurses into B (deletes
			// g.txt, removes B), then removes A.
			string[] files = Directory.GetFiles(InDir);
			string[] dirs = Directory.GetDirectories(InDir);

			foreach(string file in files)
			{
				File.Delete(file); 
			}
			foreach(string dir in dirs)
			{
				DeleteDirectory(dir); 
			}
			// With recursive set to false this throws if anything is still inside. The exception
			// propagates up to DelDir's catch.
			Directory.Delete(InDir,false);
			return Error;
		}

		/// <summary>
		/// 檢查目錄是否存在
		/// </summary>
		/// <param name="InPathName">欲檢查的目錄名稱</param>
		public static bool CheckDirExits(string InPathName)
		{
			DirectoryInfo TmpPath = new DirectoryInfo(InPathName);
			if(TmpPath.Exists) 
				return true; 
			else
				return false;
		}

		/// <summary>
		/// 寫入檔案
		/// </summary>
		/// <param name="InPathName">檔案名稱</param>
		/// <param name="InData">寫入之資料</param>
		public static void WriteFile(string InPathName,string InData)
		{
			// FileMode.Create truncates an existing file or creates a new one. Encoding.Default
			// depends on the runtime and machine, so text written here should be read back with
			// ReadFile for non-ASCII text to round-trip.
			FileStream TmpFS = new FileStream(InPathName,FileMode.Create);
			StreamWriter TmpStreamWriter = new StreamWriter(TmpFS,Encoding.Default);
			TmpStreamWriter.Write(InData);
			TmpStreamWriter.Flush();
			TmpStreamWriter.Close();
		}
		
		/// <summary>
		/// 寫入UTF8檔案
		/// </summary>
		/// <param name="InPathName">檔案名稱</param>
		/// <param name="InData">寫入之資料</param>
		public static void WriteUTF8File(string InPathName,string InData)
		{
			FileStream TmpFS = new FileStream(InPathName,FileMode.Create);
			// Encoding.UTF8 makes the writer emit a byte-order mark at the start of the new file.
			StreamWriter TmpStreamWriter = new StreamWriter(TmpFS,Encoding.UTF8);
			TmpStreamWriter.Write(InData);
			TmpStreamWriter.Flush();
			TmpStreamWriter.Close();
		}

		/// <summary>
		/// 寫入到檔案後面
		/// </summary>
		public static void AddWriteFile(string InPathName,string InData)
		{
			try
			{
				// FileMode.Append creates the file when it is absent and positions at its end. Any
				// failure, such as a missing directory or a locked file, is discarded, so the
				// caller gets no sign that nothing was written.
				FileStream TmpFS = new FileStream(InPathName,FileMode.Append);
				StreamWriter TmpStreamWriter = new StreamWriter(TmpFS,Encoding.Default);
				TmpStreamWriter.Write(InData);
				TmpStreamWriter.Flush();
				TmpStreamWriter.Close();
			}
			catch
			{}
		}

		/// <summary>
		/// 讀取檔案 - 字串
		/// </summary>
		/// <param name="InPathName">檔案名稱</param>
		public static string ReadFile(string InPathName)
		{
			string OutString=null;
			FileStream TmpFS;
			try
			{
				// Only the open is guarded. A missing or locked file yields an empty string, the
				// same result as an empty file, while a read error after opening still throws.
				TmpFS = new FileStream(InPathName,FileMode.Open,FileAccess.Read);
			}
			catch(Exception)
			{
				return "";
			}
			// This StreamReader constructor detects a byte-order mark and lets it override the
			// given encoding. A UTF-8 file that starts with a BOM therefore still decodes
			// correctly here.
			StreamReader TmpStreamReader = new StreamReader(TmpFS,Encoding.Default);
			OutString = TmpStreamReader.ReadToEnd();
			TmpStreamReader.Close();
			return OutString;
		}

		/// <summary>
		/// 讀取UTF8檔案 - 字串
		/// </summary>
		/// <param name="InPathName">檔案名稱</param>
		public static string ReadUTF8File(string InPathName)
		{
			string OutString=null;
			FileStream TmpFS;
			try
			{
				TmpFS = new FileStream(InPathName,FileMode.Open,FileAccess.Read);
			}
			catch(Exception)
			{
				return "";
			}
			// The guard and the fallback are the same as in ReadFile; only the default encoding
			// differs.
			StreamReader TmpStreamReader = new StreamReader(TmpFS,Encoding.UTF8);
			OutString = TmpStreamReader.ReadToEnd();
			TmpStreamReader.Close();
			return OutString;
		}

		/// <summary>
		/// 刪除檔案
		/// </summary>
		/// <param name="InPathName">檔案名稱</param>
		public static bool DelFile(string InPathName)
		{
			// Returns false only when the file is absent. A failure inside Delete throws instead
			// of returning false.
			FileInfo TmpFile = new FileInfo(InPathName);
			if(TmpFile.Exists) 
			{
				TmpFile.Delete();
				return true;
			}
			else
				return false;
		}
		
		/// <summary>
		/// 寫入檔案
		/// </summary>
		/// <param name="InPathName">檔案名稱</param>
		/// <param name="InData">欲寫入之資料</param>
		public static void WriteBinFile(string InPathName,byte[] InData)
		{
			// Overwrites any existing file with exactly the bytes of InData.
			// BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix.
			FileStream TmpFS = new FileStream(InPathName,FileMode.Create);
			BinaryWriter TmpBinaryWriter = new BinaryWriter(TmpFS); 
			TmpBinaryWriter.Write(InData); 
			TmpBinaryWriter.Close(); 
		}
		/// <summary>
		/// 寫入到檔案後面
		/// </summary>
		public static void AddWriteBinFile(string InPathName,byte[] InData)
		{
			// Appends the raw bytes, creating the file if it is absent.
			FileStream TmpFS = new FileStream(InPathName,FileMode.Append);
			BinaryWriter TmpBinaryWriter = new BinaryWriter(TmpFS); 
			TmpBinaryWriter.Write(InData); 
			TmpBinaryWriter.Close(); 
		}

		/// <summary>
		/// 讀取檔案
		/// </summary>
		/// <param name="InPathName">檔案名稱</param>
		public static void ReadBinFile(string InPathName,ref byte[] TmpArr)
		{
			FileStream TmpFS;
			// The result comes back through the ref parameter. A missing file throws here rather
			// than leaving TmpArr empty.
			TmpFS = new FileStream(InPathName,FileMode.Open,FileAccess.Read);
			BinaryReader TmpBinaryReader = new BinaryReader(TmpFS); 
			// The stream length is cast to int and requested in one ReadBytes call, so the whole
			// file lands in a single array.
			TmpArr = TmpBinaryReader.ReadBytes((int)TmpFS.Length);
			TmpBinaryReader.Close();
		}

		/// <summary>
		/// 檢查檔案是否存在
		/// </summary>
		/// <param name="InPathName">檔案名稱</param>
		public static bool CheckFileExits(string InPathName)
		{
			FileInfo TmpFile = new FileInfo(InPathName);
			if(TmpFile.Exists) 
			{
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// 複製檔案
		/// </summary>
		public static bool CopyFile(string SrcFile,string DstFile)
		{
			try
			{
				// Passing true replaces an existing DstFile. Any exception is printed to the
				// console and reported as false.
				File.Copy(SrcFile,DstFile,true);
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				return false;
			}
		}

		/// <summary>
		/// 讀取每一行資料
		/// </summary>
		/// <param name="SrcFile">欲讀取之檔名</param>
		public static string[] ReadLine(string SrcFile)
		{
			string TmpStr = FileTool.ReadFile(SrcFile);
			// Removing every \r before splitting on \n handles both CRLF and LF endings. Example:
			// "a\r\nb\r\n" becomes "a\nb\n" and splits into "a", "b" and "". A trailing newline
			// gives a final empty entry, and a missing file gives one empty string.
			TmpStr = TmpStr.Replace("\r","");
			string[] retStr = TmpStr.Split('\n');
			return retStr;
		}
		/// <summary>
		/// 讀取每一行UTF8資料
		/// </summary>
		/// <param name="SrcFile">欲讀取之檔名</param>
		public static string[] ReadUTF8Line(string SrcFile)
		{
			// This splits the same way as ReadLine, applied to UTF-8 decoded text.
			string TmpStr = FileTool.ReadUTF8File(SrcFile);
			TmpStr = TmpStr.Replace("\r","");
			string[] retStr = TmpStr.Split('\n');
			return retStr;
		}	
	}
}

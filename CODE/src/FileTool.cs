/*
 * Static helpers for files and directories. Text helpers read and write with the system default
 * encoding, and the binary helpers move whole byte arrays. DelDir clears a tree bottom-up through
 * DeleteDirectory. DirCopy mirrors a tree recursively through CopyFile, which overwrites targets
 * and, when DebugOutFileEnable is set, appends errors to DebugOutFile via AddWriteFile. Some
 * methods catch errors and return false or "", while others let exceptions reach the caller.
 */
using System;
using System.IO;
using System.Text;
namespace CODE
{
    class FileTool
    {
        /// <summary>
        /// Returns true whenever the directory exists afterwards, including when it already
        /// existed; exceptions from Create are not caught.
        /// </summary>
        static public bool CreatDir(string InPathName)
        {
            DirectoryInfo dir = new DirectoryInfo(InPathName);
            if (!dir.Exists)
                dir.Create();
            // DirectoryInfo caches Exists from its first query, so without Refresh this would
            // still report false right after Create.
            dir.Refresh();//重新检查是否存在; 
            return (dir.Exists);
        }//----CreatDir();
        /// <summary>
        /// A missing directory returns false, the same as a failed delete.
        /// </summary>
        static public bool DelDir(string InPathName)
        {
            DirectoryInfo dir = new DirectoryInfo(InPathName);
            if (dir.Exists)
            {
                try
                {
                    // Any exception, such as a file in use, returns false and may leave the tree
                    // partly deleted.
                    DeleteDirectory(InPathName);//delete sub dir
                    return (!(CheckDirExits(InPathName)));
                }
                catch
                {
                    return (false);
                }
            }
            else
                return (false);
        }//---DelDir()
        static private bool DeleteDirectory(string InDir)
        {
            bool ret = false;
            //取得文件夹下的所有文件和文件夹，并设置为普通属性，然后删除
            string[] files =Directory.GetFiles(InDir);
            string[] dirs = Directory.GetDirectories(InDir);
            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }
            // Non-recursive delete works only because all files and subdirectories were removed
            // above.
            Directory.Delete(InDir, false);
            return (ret);
        }//--- DeleteDirectory()
        /// <summary>
        /// Returns true only when the move ran and the source no longer exists.
        /// </summary>
        public static bool ReName(string SrcFile, string DstFile)
        {
            try
            {
                // The existing destination is removed first so that File.Move does not throw
                // because the target already exists.
                if (File.Exists(DstFile)) File.Delete(DstFile);
                File.Move(SrcFile, DstFile);
                if (File.Exists(SrcFile))
                {
                    return (false);
                }
                else
                {
                    return (true);
                }
            }
            catch (Exception)
            {
                return (false);
            }
        }
        static public bool CheckDirExits(string InPathName)
        {
            DirectoryInfo dir = new DirectoryInfo(InPathName);
            if (dir.Exists)
                return (true);
            else
                return (false);
        }//---CheckDirExits();
        /// <summary>
        /// FileMode.Create truncates an existing file; exceptions propagate to the caller.
        /// </summary>
        static public void WriteFile(string InPathName, String InData)
        {
            //FilePath+FileName;
            using (FileStream foStream = new FileStream(InPathName, FileMode.Create))
            {//using;一定要加入引用System.Text
                using (StreamWriter foWriter = new StreamWriter(foStream, Encoding.Default))
                {
                    foWriter.Write(InData);
                    foWriter.Flush();
                    foWriter.Close();
                }//----using
            }//----using
        }//--WriteFile();
        /// <summary>
        /// Append mode creates a missing file; every exception is swallowed, so callers get no
        /// signal when the write fails.
        /// </summary>
        static public void AddWriteFile(string InPathName, String InData)
        {
            try
            {
                using (FileStream foStream = new FileStream(InPathName, FileMode.Append))
                {//using;一定要加入引用System.Text
                    using (StreamWriter foWriter = new StreamWriter(foStream, Encoding.Default))
                    {
                        foWriter.Write(InData);
                        foWriter.Flush();
                        foWriter.Close();
                    }//----using
                }//----using
            }
            catch
            {}
        }//--AddWriteFile();
        /// <summary>
        /// Any error, including a missing file, returns "", so an unreadable file looks the same as
        /// an empty one.
        /// </summary>
        static public string ReadFile(string InPathName)
        {
            string ret=null ;
            try
            {
                using (FileStream foStream = new FileStream(InPathName, FileMode.Open))
                {//using;
                    using (StreamReader foReader = new StreamReader(foStream, Encoding.Default))
                    {
                        ret = foReader.ReadToEnd();
                        foReader.Close();
                    }//----using
                }//----using
            }    
            catch
            {
                return("");
            }
            return (ret);
        }//--ReadFile();
        /// <summary>
        /// Returns false only when the file is absent; errors from Delete propagate.
        /// </summary>
        static public bool DelFile(string InPathName)
        {
            FileInfo file = new FileInfo(InPathName);
            if (file.Exists)
            {
                file.Delete();
                return (true);
            }
            else
                return (false);
        }
        /// <summary>
        /// Writes the raw bytes with no length prefix, replacing any existing content.
        /// </summary>
        static public void WriteBinFile(string InPathName, byte[] InData)
        {
            using (FileStream foStream = new FileStream(InPathName, FileMode.Create))
            {
                using (BinaryWriter foWriter = new BinaryWriter(foStream))
                {
                    foWriter.Write(InData);
                    foWriter.Close();
                }                    
            }
        }//--WriteBinFile()
        static public void AddWriteBinFile(string InPathName, byte[] InData)
        {
            using (FileStream foStream = new FileStream(InPathName, FileMode.Append))
            {
                using (BinaryWriter foWriter = new BinaryWriter(foStream))
                {
                    foWriter.Write(InData);
                    foWriter.Close();
                }
            }
        }//--AddWriteBinFile()
        /// <summary>
        /// TmpArr is replaced by a new array holding the whole file; the int cast limits this to
        /// files whose length fits in an int.
        /// </summary>
        static public void ReadBinFile(string InPathName,ref byte[] TmpArr)
        {
            using (FileStream foStream = new FileStream(InPathName, FileMode.Open))
            {
                using (BinaryReader foReader = new BinaryReader(foStream))
                {   
                    TmpArr = foReader.ReadBytes((int)foStream.Length);
                    foReader.Close();
                }//using(br
            }//==using(fs
        }//--ReadBinFile()
        static public bool CheckFileExits(string InPathName)
        {
            FileInfo file = new FileInfo(InPathName);
            if (file.Exists)
            {
                return (true);
            }
            else
                return (false);
        }//---CheckFileExits();
        /// <summary>
        /// Overwrites an existing DstFile; on failure it logs to the console, and to DebugOutFile
        /// when enabled, then returns false.
        /// </summary>
        static public bool CopyFile(string SrcFile, string DstFile) 
        {
            try
            {
                File.Copy(SrcFile, DstFile, true);//覆盖
                return (true);
            }
            catch (System.Exception e)
            {
                if (DebugOutFileEnable)
                {
                    AddWriteFile(DebugOutFile, "CopyFile " + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + " :" + e.ToString() + "\r\n");
                }
                System.Console.Write("CopyFile " + e.ToString());
                return (false);
            }
        }//--CopyFile()
        /// <summary>
        /// Both fields are static, so setting them once enables error logging for every CopyFile
        /// and DirCopy call.
        /// </summary>
        public static string DebugOutFile = "";
        public static bool DebugOutFileEnable = false;
        static public void DirCopy(string sourcePath, string targetPath)
        {
            try
            {
                if (Directory.Exists(sourcePath))
                {
                    // A trailing backslash is added so child paths can be joined by concatenation;
                    // an empty targetPath makes Substring throw, which the outer catch handles.
                    if (!targetPath.Substring(targetPath.Length - 1).Equals("\\")) targetPath = targetPath + "\\";
                    if (!Directory.Exists(targetPath))
                        Directory.CreateDirectory(targetPath);
                    string[] dirs = Directory.GetDirectories(sourcePath);//copy subdirs
                    foreach (string dir in dirs)
                    {
                        string childPath = dir + "\\";
                        // The last backslash-separated segment is the subdirectory name, e.g.
                        // "C:\src\sub" gives "sub" and a target of targetPath + "sub\".
                        string[] temp = dir.Split("\\".ToCharArray());
                        string childtargetPath = targetPath + temp[temp.Length - 1] + "\\";
                        // Subdirectories are copied before the files of this level; a source that
                        // does not exist copies nothing and raises no error.
                        DirCopy(childPath, childtargetPath);
                    }
                    string[] fileList = Directory.GetFiles(sourcePath);//copyfiles;
                    foreach (string file in fileList)
                    {
                        string pathfile = Path.GetFileName(file);
                        string pathtarget = Path.Combine(targetPath, pathfile);
                        System.Console.WriteLine("Copy " + pathtarget);
                        // The result of CopyFile is ignored, so one failed file does not stop the
                        // remaining copies.
                        CopyFile(file, pathtarget);
                    }
                }
            }
            catch (System.Exception e2)
            {
                // An exception here stops the copy at this level, leaving the remaining entries
                // uncopied.
                if (DebugOutFileEnable)
                {
                    AddWriteFile(DebugOutFile, "DirCopy " + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + " :" + e2.ToString() + "\r\n");
                }
                System.Console.Write("DirCopy " + e2.ToString());
            }
        }//---DirCopy()
    }//-----Class
}

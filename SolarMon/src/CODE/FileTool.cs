/*
 * Static helpers for directories, text files and byte files. Most of them report the outcome as a
 * bool or swallow errors, while WriteFile, WriteBinFile, AddWriteBinFile, ReadBinFile, DelFile and
 * CreatDir let exceptions reach the caller. Text reads and writes use Encoding.Default, so the
 * bytes on disk depend on the runtime's default encoding. DebugOutFileEnable and DebugOutFile are
 * shared static state: when enabled, CopyFile and DirCopy append timestamped error text to
 * DebugOutFile through AddWriteFile, which never throws.
 */
using System;
using System.Text;
using System.IO;

namespace CODE
{
    /// <summary>
    /// 共用檔案工具包物件
    /// </summary>
    class FileTool
    {
        /// <summary>
        /// Debug 輸出目錄與檔名
        /// </summary>
        public static string DebugOutFile = "";
        /// <summary>
        /// Only CopyFile and DirCopy read this flag. Set DebugOutFile to a writable path before
        /// enabling it, because a failed append is dropped without notice.
        /// </summary>
        public static bool DebugOutFileEnable = false;

        /// <summary>
        /// 創造目錄
        /// </summary>
        /// <param name="InPathName">創造目錄</param>
        /// <returns>true=目錄創造OK false=目錄創造失敗</returns>
        public static bool CreatDir(string InPathName)
        {
            // Create also makes any missing parent directories, and its errors are not caught.
            // Refresh re-reads the directory's state, so Exists reflects the create and not the
            // earlier check.
            DirectoryInfo dir = new DirectoryInfo(InPathName);
            if (!dir.Exists)
                dir.Create();

            dir.Refresh();
            return dir.Exists;
        }

        /// <summary>
        /// 刪除目錄
        /// </summary>
        /// <param name="InPathName">刪除目錄</param>
        /// <returns>true=目錄刪除OK false=目錄刪除失敗</returns>
        public static bool DelDir(string InPathName)
        {
            // Returns false both when there was no directory and when deletion throws part way; in
            // the second case some files may already be gone. Success is judged by the directory
            // no longer existing, not by the return value of DeleteDirectory.
            DirectoryInfo dir = new DirectoryInfo(InPathName);
            if (dir.Exists)
            {

                try
                {
                    DeleteDirectory(InPathName);
                    return !CheckDirExits(InPathName);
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
        /// 刪除目錄
        /// </summary>
        /// <param name="InDir"></param>
        /// <returns></returns>
        private static bool DeleteDirectory(string InDir)
        {
            bool ErrorFlag = false;
            string[] files = Directory.GetFiles(InDir);
            string[] dirs = Directory.GetDirectories(InDir);

            //delete all files in directory
            foreach (string file in files)
            {
                // Attributes such as read-only are cleared first, because File.Delete throws on a
                // read-only file.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);               
            }

            //when files is empty delete directory
            foreach (string dir in dirs)
            {
                // Subdirectories are emptied depth-first before their parent, because
                // Directory.Delete with recursive false throws on a directory that is not empty.
                DeleteDirectory(dir);
            }
            Directory.Delete(InDir, false);

            return ErrorFlag;
        }

        /// <summary>
        /// 改名
        /// </summary>
        /// <param name="SrcFile">原檔名</param>
        /// <param name="DstFile">新檔名</param>
        /// <returns></returns>
        public static bool ReName(string SrcFile, string DstFile)
        { 
            try
            {
                // File.Move throws if the destination exists, so an existing destination file is
                // deleted first, but only when there is a source to take its place.
                if (File.Exists(DstFile) == true && File.Exists(SrcFile) == true)//檢查如果目的地結果檔已存在
                {
                    File.Delete(DstFile);//清除已存在目的地結果檔
                }
                // Move throws when the source is missing or the destination still exists, and the
                // catch turns any exception into false.
                File.Move(SrcFile, DstFile);//結果檔更名給目的地檔名
                // If the source still exists after Move, the rename is treated as failed.
                if (File.Exists(SrcFile) == true)//檢查是否改名OK
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }                     
        }

        /// <summary>
        /// 檢查目錄是否存在
        /// </summary>
        /// <param name="InPathName">目錄</param>
        /// <returns>true=存在 false=不存在</returns>
        public static bool CheckDirExits(string InPathName)
        {
            // A path that names a file rather than a directory gives false.
            DirectoryInfo dir = new DirectoryInfo(InPathName);
            if (dir.Exists)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 寫檔
        /// </summary>
        /// <param name="InPathName">目錄加檔名</param>
        /// <param name="InData">寫入資料</param>
        public static void WriteFile(string InPathName, string InData)
        {
            // FileMode.Create truncates an existing file, so this replaces the whole content.
            // Exceptions are not caught here.
            using (FileStream MyFileStream = new FileStream(InPathName, FileMode.Create))
            {
                using (StreamWriter MyStreamWriter = new StreamWriter(MyFileStream, System.Text.Encoding.Default))
                {

                    MyStreamWriter.Write(InData);
                    MyStreamWriter.Flush();
                    MyStreamWriter.Close();
                }
            }

        }

        /// <summary>
        /// Append creates a missing file and writes at its end. Every exception is swallowed, so
        /// logging through this never makes a caller fail, and the text is lost when the path
        /// cannot be written.
        /// </summary>
        public static void AddWriteFile(string InPathName, string InData)
        {
            try
            {
                using (FileStream MyFileStream = new FileStream(InPathName, FileMode.Append))
                {
                    using (StreamWriter MyStreamWriter = new StreamWriter(MyFileStream, System.Text.Encoding.Default))
                    {

                        MyStreamWriter.Write(InData);
                        MyStreamWriter.Flush();
                        MyStreamWriter.Close();
                    }
                }
            }
            catch
            { };
            return;
        }

        /// <summary>
        /// 讀檔
        /// </summary>
        /// <param name="InPathName">目錄加檔名</param>
        /// <returns>String 檔案字串 空字串=讀檔失敗</returns>
        public static string ReadFile(string InPathName)
        {
            // Returns "" on any failure, so to the caller an empty file and a failed read look the
            // same.
            string TmpStr = null;
            try
            {
                using (FileStream MyFileStream = new FileStream(InPathName, FileMode.Open))
                {
                    using (StreamReader MyStreamReader = new StreamReader(MyFileStream, System.Text.Encoding.Default))
                    {

                        TmpStr = MyStreamReader.ReadToEnd();
                        MyStreamReader.Close();

                    }
                }
            }
            catch
            {
                return "";
            }
            return TmpStr;
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted. A missing file gives false, and
        /// a failing Delete throws to the caller.
        /// </summary>
        public static bool DelFile(string InPathName)
        {
            FileInfo MyFileName = new FileInfo(InPathName);

            if (MyFileName.Exists)
            {
                MyFileName.Delete();
                return true;
            }
            else
                return false;
        }



        /// <summary>
        /// 寫Bin檔
        /// </summary>
        /// <param name="InPathName">目錄加檔名</param>
        /// <param name="InData">寫入資料</param>
        public static void WriteBinFile(string InPathName, byte[] InData)
        {
            // BinaryWriter.Write(byte[]) writes the bytes with no length prefix, so the file holds
            // exactly InData and ReadBinFile can read it back whole.
            using (FileStream MyFileStream = new FileStream(InPathName, FileMode.Create))
            {
                using (BinaryWriter MyBinaryWriter = new BinaryWriter(MyFileStream))
                {
                    MyBinaryWriter.Write(InData);
                    MyBinaryWriter.Close();
                }
            }
        }

        /// <summary>
        /// Uses the same raw format as WriteBinFile but adds to the end of the file, creating it if
        /// missing.
        /// </summary>
        public static void AddWriteBinFile(string InPathName, byte[] InData)
        {
            using (FileStream MyFileStream = new FileStream(InPathName, FileMode.Append))
            {
                using (BinaryWriter MyBinaryWriter = new BinaryWriter(MyFileStream))
                {

                    MyBinaryWriter.Write(InData);
                    MyBinaryWriter.Close();
                }
            }
        }

        /// <summary>
        /// 讀Bin檔
        /// </summary>
        /// <param name="InPathName">目錄加檔名</param>
        /// <param name="TmpArr">回傳 byte Array</param>
        public static void ReadBinFile(string InPathName, ref byte[] TmpArr)
        {
            // TmpArr is replaced by a new array sized to the file rather than filled in place. A
            // missing file throws to the caller.
            using (FileStream MyFileStream = new FileStream(InPathName, FileMode.Open))
            {
                using (BinaryReader MyBinaryReader = new BinaryReader(MyFileStream))
                {
                    TmpArr = MyBinaryReader.ReadBytes((Int32)MyFileStream.Length);
                    MyBinaryReader.Close();
                }
            }


        }

        /// <summary>
        /// 檢查檔案是否存在
        /// </summary>
        /// <param name="InPathName">目錄加檔名</param>
        /// <returns>true=檔案存在 false=檔案不存在</returns>
        public static bool CheckFileExits(string InPathName)
        {
            // A path that names a directory gives false here.
            FileInfo fInfo = new FileInfo(InPathName);
            if (fInfo.Exists)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 拷貝檔案
        /// </summary>
        /// <param name="SrcFile">原檔案名</param>
        /// <param name="DstFile">目的地檔案名</param>
        /// <returns>true=檔案拷貝OK false=檔案拷貝失敗</returns>
        public static bool CopyFile(string SrcFile, string DstFile)
        {
            try
            {
                // The third argument lets the copy overwrite an existing destination.
                File.Copy(SrcFile, DstFile, true);
                return true;
            }
            catch (Exception e)
            {
                if (DebugOutFileEnable == true)
                {
                    AddWriteFile(DebugOutFile, "CopyFile " + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + " :" + e.ToString() + "\r\n");
                }
                Console.Write("CopyFile " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 拷貝目錄
        /// </summary>
        /// <param name="sourcePath">原目錄路徑</param>
        /// <param name="targetPath">目的地目錄路徑</param>
        public static void DirCopy(string sourcePath, string targetPath)
        {
            // Copies a tree: first the subdirectories, recursively, then the files at this level.
            // A missing source does nothing. A single file that fails to copy is reported by
            // CopyFile and skipped, while any other exception stops the rest of this level and is
            // logged here.
            try
            {
                if (Directory.Exists(sourcePath) == true)
                {
                    // Adds a trailing backslash, because the subdirectory targets below are built
                    // by plain concatenation. An empty targetPath makes Substring throw, and the
                    // catch below logs it.
                    if (targetPath.Substring(targetPath.Length - 1).Equals("\\") == false)
                        targetPath = targetPath + "\\";

                    if (Directory.Exists(targetPath) == false)
                    {
                        Directory.CreateDirectory(targetPath);
                    }

                    foreach (string MyDitName in Directory.GetDirectories(sourcePath))
                    {
                        string MySourth = MyDitName + "\\";
                        // Takes the last path segment as the subdirectory's name: source
                        // "C:\S\Sub" with target "D:\T\" gives "D:\T\Sub\".
                        string[] ChileDir = MyDitName.Split("\\".ToCharArray());
                        string MyTarget = targetPath + ChileDir[ChileDir.Length - 1] + "\\";
                        DirCopy(MySourth, MyTarget);

                    }

                    foreach (string MyFileName in Directory.GetFiles(sourcePath))
                    {
                        string MyFileName2 = Path.GetFileName(MyFileName);
                        string MyTgetFileName = Path.Combine(targetPath, MyFileName2);
                        Console.WriteLine("Copy " + MyTgetFileName);
                        CopyFile(MyFileName, MyTgetFileName);


                    }
                }
            }
            catch (Exception e)
            {
                if (DebugOutFileEnable == true)
                {
                    AddWriteFile(DebugOutFile, "DirCopy " + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + " :" + e.ToString() + "\r\n");
                }
                Console.Write("DirCopy " + e.ToString());
            }
        }
    }

}

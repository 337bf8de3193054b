/*
 * Static helpers for directories and files: create, recursive delete, rename, existence checks,
 * text and binary read, write and append, and copying of single files or whole directory trees.
 * DelDir removes a tree through DeleteDirectory and then confirms the result with CheckDirExits.
 * DirCopy recurses into itself for each subdirectory and hands every file to CopyFile. The static
 * fields DebugOutFile and DebugOutFileEnable are the only shared state; CopyFile and DirCopy read
 * them to append error lines through AddWriteFile. Failure handling differs by method: some return
 * false, AddWriteFile swallows errors, and the write, binary and DelFile methods let exceptions
 * reach the caller.
 */
using System;
using System.IO;
using System.Text;

namespace CODE
{
    class FileTool
    {

        /// <summary>
        /// Log path that CopyFile and DirCopy append to when DebugOutFileEnable is true. If it is
        /// left empty while enabled, the FileStream in AddWriteFile throws, the error is swallowed
        /// and nothing is logged.
        /// </summary>
        public static String DebugOutFile = "";
        public static bool DebugOutFileEnable=false;

        /// <summary>
        /// 創立目錄
        /// </summary>
        /// <param name="InPathName">檔名</param>
        /// <returns>返回 創立結果</returns>
        public static bool CreatDir(String InPathName)
        {
            DirectoryInfo Info = new DirectoryInfo(InPathName);


            // Create runs only for a missing directory. Its exceptions (bad path, access denied)
            // are not caught here.
            if (Info.Exists != true)
            {
                Info.Create();
            }

            //刷新一次
            Info.Refresh();


            // Exists is read after the Refresh so it reflects the result of Create and not the
            // state cached at the first check.
            return Info.Exists;
        }
        
        /// <summary>
        /// 刪除目錄
        /// </summary>
        /// <param name="InPathName">檔名</param>
        /// <returns>返回 刪除結果</returns>
        public static bool DelDir(String InPathName)
        {

            DirectoryInfo Info = new DirectoryInfo(InPathName);


            // A path that does not exist as a directory returns false, not true.
            if (Info.Exists == true)
            {


                try
                {

                    DeleteDirectory(InPathName);


                    // True only when the directory is really gone afterwards. Any exception in the
                    // recursive delete returns false, and part of the tree may already be deleted
                    // by then.
                    return !CheckDirExits(InPathName);

                }
                catch
                {
                    return false;
                }

            }
            else
            {
                return false;
            }

        }

        //遞回刪除全部檔案
        private static bool DeleteDirectory(String InDir)
        {
            // Never changed, so the method always returns false; DelDir ignores the return and
            // relies on exceptions and the later existence check.
            bool BoolL = false;

            // 先刪除資料夾底下所有檔名
            String[] FileStr = Directory.GetFiles(InDir);

            foreach (String IGMilename in FileStr)
            {
                // Clears read-only and other attributes, which would otherwise make File.Delete
                // fail.
                File.SetAttributes(IGMilename, FileAttributes.Normal);
                File.Delete(IGMilename);
            }

            // 取得所有子目錄
            String[] TmpDir = Directory.GetDirectories(InDir);

            // 透過遞迴函式逐一刪除檔名與子目錄  

            foreach (String IGMilename in TmpDir)
            {
                // Children are emptied first so that the non-recursive Directory.Delete below
                // finds an empty directory.
                DeleteDirectory(IGMilename);
            }

            //移除目錄
            Directory.Delete(InDir, false);

            return BoolL;

        }

        /// <summary>
        /// 更名檔名
        /// </summary>
        /// <param name="SrcFile">原來檔名</param>
        /// <param name="DstFile">新檔名</param>
        /// <returns>返回 更名結果</returns>
        public static bool ReName(String SrcFile, String DstFile)
        {

            try
            {


                // File.Move throws when the destination exists, so an existing destination is
                // deleted first. This happens before the source is checked; with a missing SrcFile
                // the destination is still deleted, Move throws, and false is returned.
                if (File.Exists(DstFile) == true)
                {

                    File.Delete(DstFile);
                }
            

              
                File.Move(SrcFile, DstFile);


                // Success is judged by the source name no longer existing after the move.
                if (File.Exists(SrcFile) == true)
                {
                    return false;
                }
                else
                {
                    return true;
                }




            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// 觀察目錄是否存在
        /// </summary>
        /// <param name="InPathName">目錄名</param>
        /// <returns>返回 True為存在，False為不存在</returns>
        public static bool CheckDirExits(String InPathName)
        {

            // DirectoryInfo.Exists is false for a path that names a file, so only directories
            // count.
            DirectoryInfo Info = new DirectoryInfo(InPathName);


            if (Info.Exists == true)
            {


                return true;

            }
            else
            {
                return false;
            }



        }

        /// <summary>
        /// 寫入字串型態到檔名中
        /// </summary>
        /// <param name="InPathName">檔名</param>
        /// <param name="InData">寫入的資料</param>
        /// <returns>返回 無</returns>
        public static void WriteFile(String InPathName, String InData)
        {


            // FileMode.Create truncates an existing file. Unlike AddWriteFile, errors here
            // propagate to the caller.
            using (FileStream fs = new FileStream(InPathName, FileMode.Create))
            {


                using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.Default))
                {

                    sw.Write(InData);
                    
                    sw.Flush();

                    sw.Close();


                }
            }

        }


        //向檔名添加字符
        public static void AddWriteFile(String InPathName, String InData)
        {
            try
            {

                // FileMode.Append creates the file if missing. The empty catch below keeps logging
                // from ever throwing into CopyFile or DirCopy.
                using (FileStream fs = new FileStream(InPathName, FileMode.Append))
                {


                    using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.Default))
                    {

                        sw.Write(InData);

                        sw.Flush();

                        sw.Close();

                    }

                }

            }
            catch
            {

            }
        }



        /// <summary>
        /// 讀取字串型態到檔名中
        /// </summary>
        /// <param name="InPathName">檔名</param>
        /// <returns>返回 字串結果</returns>
        public static String ReadFile(String InPathName)
        {

            // Returns "" both on any read failure and for an empty file, so callers cannot tell
            // the two apart.
            String TmpStr = null;

            try
            {

                using (FileStream fs = new FileStream(InPathName, FileMode.Open))
                {

                    using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.Default))
                    {

                        TmpStr = sr.ReadToEnd();

                        sr.Close();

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
        /// 刪除檔名
        /// </summary>
        /// <param name="InPathName">檔名</param>
        /// <returns>返回 執行結果 True為成功,False為不成功</returns>
        public static bool DelFile(String InPathName)
        {

            FileInfo Info = new FileInfo(InPathName);

            // A missing file gives false; an exception from Delete (locked, read-only, no access)
            // propagates.
            if (Info.Exists == true)
            {

                Info.Delete();

                return true;

            }
            else
            {
                return false;
            }

        }



        /// <summary>
        /// 把二進位資料寫入到檔名中
        /// </summary>
        /// <param name="InPathName">檔名</param>
        /// <param name="InData">陣列資料</param>
        /// <returns>返回 </returns>
        public static void WriteBinFile(String InPathName, Byte[] InData)
        {
            // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so the file
            // holds exactly InData.
            using (FileStream fs = new FileStream(InPathName, FileMode.Create))
            {


                using (BinaryWriter bw = new BinaryWriter(fs))
                {

                    bw.Write(InData);

                    bw.Close();


                }
            }

        }

        public static void AddWriteBinFile(String InPathName, Byte[] InData)
        {


            // Same raw write as WriteBinFile, but added after any existing content.
            using (FileStream fs = new FileStream(InPathName, FileMode.Append))
            {


                using (BinaryWriter bw = new BinaryWriter(fs))
                {

                    bw.Write(InData);
                   

                    bw.Close();


                }
            }


        }

        /// <summary>
        /// 讀取二進位資料只能於同類型不同大小的陣列資料
        /// </summary>
        /// <param name="InPathName">檔名</param>
        /// <param name="TmpArr">同類型但是不同大小的陣列</param>
        public static void ReadBinFile(String InPathName, ref Byte[] TmpArr)
        {
            // The ref array is replaced by a new one sized from the file; its incoming size and
            // contents are not used. The length is cast to int, so files over Int32.MaxValue bytes
            // cannot be read in one call.
            using (FileStream fs = new FileStream(InPathName, FileMode.Open))
            {


                using (BinaryReader bw = new BinaryReader(fs))
                {

                    TmpArr = bw.ReadBytes((int)fs.Length);

                    bw.Close();


                }
            }


        }


        /// <summary>
        /// 觀察檔名是否存在
        /// </summary>
        /// <param name="InPathName">檔名</param>
        /// <returns>返回 True為存在，False為不存在</returns>
        public static bool CheckFileExits(String InPathName)
        {

            // FileInfo.Exists is false for a directory path.
            FileInfo Info = new FileInfo(InPathName);


            if (Info.Exists == true)
            {


                return true;

            }
            else
            {
                return false;
            }



        }
        
       //複製一個檔在指定目錄
        public static bool CopyFile(String SrcFile,String DstFile)
        {
            try
            {
                // The true argument overwrites an existing destination file.
                File.Copy(SrcFile,DstFile, true);

                return true;
            }
            catch (Exception ex)
            {
                // The error is written to the debug file only when enabled, and always to the
                // console.
                if (DebugOutFileEnable == true)
                {
                    AddWriteFile(DebugOutFile, "CopyFile " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " :" + ex.ToString() + "\r\n");
                }

                Console.Write("CopyFile " + ex.ToString());
                return false;
            }

        }


        //複製目錄: false when a file or folder could not be copied
        public static bool DirCopy(string sourcePath, string targetPath)
        {
            // Cleared by any failed subdirectory, failed file copy or caught exception; a missing
            // sourcePath leaves it true.
            bool AllCopied = true;
            try
            {

                //檢查來源目錄是否存在
                if (Directory.Exists(sourcePath) == true)
                {
                    //目的資料夾的路徑最後面如果不是"\\"，要補上一個"\\"
                    if (!targetPath.Substring(targetPath.Length - 1).Equals("\\"))
                    {

                        // Reached only when targetPath lacks a trailing backslash. An empty
                        // targetPath already throws in Substring above, and the catch turns it
                        // into false.
                        targetPath = targetPath + "\\";
                    }

                    //如果目的資料夾不存在則新增
                    if (!Directory.Exists(targetPath))
                    {
                        Directory.CreateDirectory(targetPath);
                    }

                    //遞回
                    String[] TmpDir = Directory.GetDirectories(sourcePath);


                    foreach (String SubDir in TmpDir)
                    {
                        String SourePath = SubDir + "\\";
                        // Splits on both separators and keeps the last segment: "C:\src\logs"
                        // gives "logs", so the target becomes targetPath + "logs\".
                        String[] BackPath = SubDir.Split("\\/".ToCharArray());
                        String TargetPath = targetPath + BackPath[BackPath.Length - 1] + "\\";
                        // A failed subtree marks the result false, but the loop goes on with the
                        // remaining subdirectories.
                        if (!DirCopy(SourePath, TargetPath)) AllCopied = false;
                    }



                    //取得原始檔名目錄底下的所有檔名
                    String[] fils = Directory.GetFiles(sourcePath);


                    foreach (String file in fils)
                    {
                        String FileName = Path.GetFileName(file);
                        // targetPath already ends in a backslash, so Combine only appends the file
                        // name.
                        String DestFile = Path.Combine(targetPath, FileName); 
                        
                        Console.WriteLine("Copy "+DestFile);
                        //複製原始檔名目錄底下所有檔名到目的檔名。
                        if (!CopyFile(file, DestFile)) AllCopied = false;
                    }

                   
                }

            }
            catch(Exception ex)
            {
                // An exception stops the copy at that point; files already copied stay in place.
                if (DebugOutFileEnable == true)
                {
                    AddWriteFile(DebugOutFile, "DirCopy " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " :" + ex.ToString() + "\r\n");
                }

                Console.Write("DirCopy " + ex.ToString());
                AllCopied = false;
            }
            // True only if every file and subdirectory was copied without error.
            return AllCopied;



        }
    }
}

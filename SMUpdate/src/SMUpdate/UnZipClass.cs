/*
 * Extracts a zip archive into a folder with SharpZipLib and reports success as a bool. Entries are
 * read in order from one stream. Those whose resolved path falls outside the target folder are
 * skipped, directory entries only create folders, and file entries are copied in 2048-byte chunks,
 * replacing any existing file.
 */
using System;

namespace SMUpdate
{
    public class UnZipClass
    {
        //解壓縮: false when the archive could not be read or written out whole
        public bool UnZip(String ZipFile, String OutPath)
        {
            try
            {
                DoUnZip(ZipFile, OutPath);
              
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // Files extracted before the failure stay on disk.
                return false;
            }
            return true;

            
        }
        //執行解壓
        private void DoUnZip(string ZipFile, string OutPath)
        {
            using ICSharpCode.SharpZipLib.Zip.ZipInputStream zipStream = 
                new ICSharpCode.SharpZipLib.Zip.ZipInputStream(System.IO.File.OpenRead(ZipFile));
            
            // The trailing separator keeps a sibling such as C:\App2 from passing the prefix test
            // against C:\App.
            string baseDir = System.IO.Path.GetFullPath(OutPath + "\\");

            ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
            while ((theEntry = zipStream.GetNextEntry()) != null)
            {
                string entryPath = System.IO.Path.GetFullPath(OutPath + "\\" + theEntry.Name);
                if (!entryPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string directoryName = System.IO.Path.GetDirectoryName(entryPath);
                string fileName = System.IO.Path.GetFileName(theEntry.Name);

                System.IO.Directory.CreateDirectory(directoryName);

                // Directory entries end in a separator and yield no file name, so only their
                // folder is created.
                if (fileName != String.Empty)
                {
                    using System.IO.FileStream streamWriter = System.IO.File.Create(entryPath);
                    Console.WriteLine(OutPath + "\\" + theEntry.Name);
                    int size = 2048;
                    byte[] data = new byte[2048];
                    while (true)
                    {
                        // Read returns 0 at the end of the current entry, not of the whole
                        // archive, which ends this file.
                        size = zipStream.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            streamWriter.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        } 
    }
}

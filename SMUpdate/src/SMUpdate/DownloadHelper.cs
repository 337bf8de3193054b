/*
 * Downloads one URL to a local file on a background thread and exposes progress fields for other
 * code to read. init sets the URL and target, StartDownload resets the counters and launches
 * DownMain, and Stop ends the loop or aborts the thread. DownMain moves Status from Downloading to
 * Done or Fail, updating TotalSize, Percent, Speed and DownloadTime after every read from the
 * millisecond tick count of GetTickCount.
 */
using System;
using System.Linq;
using System.Net;

using System.IO;
using System.Threading;

using System.Runtime.InteropServices;

namespace SMUpdate
{
    class DownloadHelper
    {
        public string DownloadUrl = "http://203.0.113.10/1.3.5.zip";
        public string SaveFile = "C:\\privinix.zip";
        private bool Runing;
        
        public enum DownloadStatus
        {
            Init,
            Downloading,
            Done,
            Fail
        }


        /// <summary>
        /// Written by the download thread; readers poll it and see Downloading, then Done or Fail.
        /// </summary>
        public DownloadStatus Status;

        protected double TotalSize = 0;//更新後檔案長@
        /// <summary>
        /// Speed is in KB/s, recomputed about once a second from the bytes counted in Rate. Percent
        /// runs 0 to 100 and stays 0 when the server sends no length, and DownloadTime is
        /// milliseconds since StartDownload.
        /// </summary>
        public Single Speed;
        public Single Percent;
        public UInt32 DownloadTime;


        private uint OldTime = 0;
        private int Rate = 0;
        private uint StartTime = 0;
        Thread MyThread;
        /// <summary>
        /// Milliseconds since boot as an unsigned 32-bit count; differences between two readings
        /// stay correct across its wrap because uint subtraction wraps too.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetTickCount")]
        extern static UInt32 GetTickCount(); 

        public void init(String InUrl,String InSaveFile)
        {

            DownloadUrl = InUrl;
            SaveFile = InSaveFile;
            Status = DownloadStatus.Init;
        }

        public void StartDownload()
        {
            Percent = 0;
            Speed = 0;
            DownloadTime = 0;
            TotalSize = 0;

            StartTime=GetTickCount();
            // A previous download thread is ended before the new one starts writing the same
            // fields and file.
            if (MyThread != null)
            {
                Stop();
            }

            Runing = true;
            MyThread = new Thread(this.DownMain);
            MyThread.Start();
            
        }

        public void Stop()
        {
            Runing = false;
            if (MyThread != null)
            {
                MyThread.Join(1000);
                // Waits up to one second for DownMain to see Runing false and leave its loop; a
                // thread still blocked, for example in a network read, is aborted.
                if (MyThread.ThreadState != ThreadState.Stopped)
                {
                    MyThread.Abort();
                }
            }
        }

        public void DownMain()
        {

            double fileLength = 0;//下載原地時檔案長
           
            Status = DownloadStatus.Downloading;

            HttpWebResponse httpWebResponse;
            try
            {
                httpWebResponse = (HttpWebResponse)GetResponseNoCache(DownloadUrl);
            }
            catch (System.Exception ex)
            {
                Console.Write(ex.ToString());
                Status = DownloadStatus.Fail;
                return;
            }
            
           // ContentLength is -1 when the server sends no length, a case the final Done test
           // handles.
           fileLength = (int)httpWebResponse.ContentLength;
         System.IO.Stream httpWebStream = httpWebResponse.GetResponseStream();
         byte[] buffer = new byte[8192];//每次讀寫位元數
           // FileMode.Create truncates an existing file, so a failed run leaves a partial file in
           // its place.
           System.IO.FileStream fileStream =
        new System.IO.FileStream(SaveFile, System.IO.FileMode.Create, System.IO.FileAccess.Write);//創建下載檔案
           int readSize = 0;//一次讀寫資料量
            try
            {
            do
            {
           readSize = httpWebStream.Read(buffer, 0, buffer.Length);//實際讀取
                TotalSize += readSize;

                // For example, after one 8192-byte read of a 20000-byte file, 8192 / 20000 * 100 =
                // 40.96.
                if (fileLength > 0) Percent = (float)((TotalSize / fileLength) * 100);

                Rate += readSize;

                // OldTime starts at 0, so the first read already triggers an update; Speed is
                // whole KB, e.g. Rate 5000 gives 5000 / 1024 = 4.
                if (GetTickCount() - OldTime > 1000)
                {
                 

                    Speed = Rate / 1024;
                    Rate = 0;
                    OldTime = GetTickCount();
                   
                }

                DownloadTime = GetTickCount() - StartTime;

                if (readSize > 0)
                {
                    fileStream.Write(buffer, 0, readSize);//寫檔案
                }

            }
            while ((readSize > 0) && (Runing == true));//Runing為假的時候代表要結束
            }
            catch (System.Exception ex)
            {
                // A failed read or write ends the download as failed.
                Console.Write(ex.ToString());
                Status = DownloadStatus.Fail;
                return;
            }
            finally
            {
                fileStream.Close();
                httpWebResponse.Close();
            }

            // Set again after the loop so the final value includes closing the file and response.
            DownloadTime = GetTickCount() - StartTime;

        // Done only when every byte arrived; without a length, when the stream ended.
        if (TotalSize == fileLength || (fileLength < 0 && readSize == 0))
        {
            // A 20000-byte file read as 8192, 8192, 3616 and then 0 gives TotalSize 20000 and
            // Done; a loop ended by Stop leaves TotalSize short and gives Fail.
            Status = DownloadStatus.Done;
        }
        else
        {
            Status = DownloadStatus.Fail;
        }
        
        }


        //取得沒有Cache的檔
        public static System.Net.WebResponse GetResponseNoCache(String uri)
        {
            //設置預設策略
            System.Net.Cache.HttpRequestCachePolicy noCachePolicy =
                new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Default);
            // DefaultCachePolicy is static, so this sets the default for every later
            // HttpWebRequest in the process, not only this one.
            System.Net.HttpWebRequest.DefaultCachePolicy = noCachePolicy;

            System.Net.WebRequest myRequest = System.Net.WebRequest.Create(uri);


            //為次一請求設置新策略
            System.Net.Cache.HttpRequestCachePolicy noCachePolicy2 =
                new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Refresh);
            // Refresh sends this request to the server instead of answering it from the local
            // cache.
            myRequest.CachePolicy = noCachePolicy2;

            // GetResponse throws on network failure or an error status, which DownMain catches as
            // Fail; the response is returned open, and DownMain closes it in its finally block.
            System.Net.WebResponse myResponse = myRequest.GetResponse();

            //檢驗該回應是否從cache獲取
            Console.WriteLine("IsFromCache? {0}", myResponse.IsFromCache);

            //資料流
            return myResponse;
        }
    }
}

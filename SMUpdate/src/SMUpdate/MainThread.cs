/*
 * Runs the updater on a background thread, and the first command-line argument picks what it does.
 * It can install or uninstall the SMUpdate service, replace an older copy of itself (pid<number>),
 * or run the update loop, starting with a restart when the argument is reset. The update loop is a
 * state machine on Step. It polls a web address for a version string, and when that differs from
 * Version.imy it downloads and unpacks a zip, stops SolarUI, SolarUpload and the SolarMonService
 * service, copies the new files in and starts them again. The same loop restarts those programs
 * once a day after 1:30 and fetches CloudData.mdb when that file is absent. Arg should be set
 * before Start, because Main reads it on the new thread.
 */
using System;
using System.IO;

using System.Threading;


using System.Net;
using System.Net.Cache;
using System.Diagnostics;
using System.ServiceProcess;
using CODE;
using Privinix;
namespace SMUpdate
{
    /// <summary>
    /// Holds the worker thread and the Step state used by both loops; Step values form groups: 0
    /// for idle and checking, 20-27 for updating, 30-32 for restarting, 40-41 for the CloudData
    /// fetch.
    /// </summary>
    class MainThread
    {
        /// <summary>
        /// Worker thread created by Start; Stop joins it or aborts it.
        /// </summary>
        private Thread MyThread = null;

        
        /// <summary>
        /// Loop guard checked at the top of each pass of DoUpdate and DoUpdateMySelf; clearing it
        /// ends a loop only after the current case, including its sleeps, has finished.
        /// </summary>
        protected bool Runing = false;
        /// <summary>
        /// Current state of whichever loop is running; each case sets the next value, and a case
        /// that leaves it unchanged runs again on the next pass.
        /// </summary>
        int Step = 0;
        bool Debug = false;
        public System.Windows.Forms.Label LB;
        /// <summary>
        /// Two separate downloaders let the program update (steps 20-21) and the CloudData fetch
        /// (steps 40-41) keep their own status.
        /// </summary>
        DownloadHelper MyDownloadHelper = new DownloadHelper();
        DownloadHelper CloudDataDownloadHelper = new DownloadHelper();
        /// <summary>
        /// Base directory of the app, ending in a path separator, so the paths below are built by
        /// plain concatenation.
        /// </summary>
        String StartPath = AppDomain.CurrentDomain.BaseDirectory;
        String OutZipPathName = "";
        String CheckVersionUrl = "";
        String DownLoadFile = "";
        String UnZipPath = "";
        String NowVersion = "";
        public string[] Arg = new string[0];
        /// <summary>
        /// Counts step-0 passes between web checks: the check runs only when the count is 0, and
        /// the count wraps from 60 back to 0. With the one-minute sleep, that gives one version
        /// check every 60 passes, roughly an hour.
        /// </summary>
        int ReadWebDelayCount = 0;
        /// <summary>
        /// Starts as default(DateTime), which never equals today, so the first 1:30 window after
        /// launch always triggers a restart.
        /// </summary>
        DateTime RestartDay; // the day of the last 1:30 restart
        /// <summary>
        /// Builds the fixed paths from StartPath and reads the installed version; the version is
        /// read again before each web check, so this value matters only until the first one.
        /// </summary>
        public MainThread()
        {
        
            OutZipPathName = StartPath + "Privinix.upf";
            CheckVersionUrl = Properties.Settings.Default.UpdateUrl;

            NowVersion = FileTool.ReadFile(StartPath + "Version.imy");
            UnZipPath = StartPath + "Update" ;
            // Points FileTool's own debug output at the same Uplog file that DebugLog appends to.
            FileTool.DebugOutFileEnable = true;
            FileTool.DebugOutFile = StartPath + "Uplog";
        }
        /// <summary>
        /// Moves the state machine to another step at the loop's next pass; Main overwrites Step
        /// when it starts in the no-argument, pid and reset modes, so a value set before Start is
        /// replaced there.
        /// </summary>
        public void SetStep(int InStep)
        {
          Step =  InStep;
        }
        /// <summary>
        /// Stops any earlier thread first, then sets Runing before starting the new thread so that
        /// its loop does not exit at once.
        /// </summary>
        public void Start()
        {

            if (MyThread != null)
            {
                Stop();
            }
            Runing = true;

            MyThread = new Thread(Main);
            MyThread.Start();
        }
        /// <summary>
        /// Writes one message to the console, appends it with the date and time to Uplog, and shows
        /// it in LB when LB is set.
        /// </summary>
        void DebugLog(String Inlog)
        {
            System.Console.WriteLine(Inlog);
            FileTool.AddWriteFile(StartPath+"Uplog", DateTime.Now.ToShortDateString()+" "+DateTime.Now.ToLongTimeString()+" :" +Inlog+"\r\n");

            if (LB != null)
            {
                LB.Text = Inlog;
            }
        }
        bool CloseUIOK = false;
        /// <summary>
        /// Chooses the mode from the lower-cased Arg[0]; for example "PID1234" matches the pid
        /// branch and passes "1234" on, because Substring works on the original text. With no
        /// arguments, the normal loop starts at step 0.
        /// </summary>
        protected void Main()
        {
            if (Arg.Length == 0)
            {
                Step = 0;
                DebugLog("一般更新");
                DoUpdate();
                
            }
            else if (Arg[0].ToLower().Equals("install"))
            {
                DebugLog("安裝ervice");
                // Registers SMUpdate.exe from this folder as the SMUpdate service with no
                // arguments; both install and uninstall end the process after three seconds,
                // whatever the outcome.
                if (ServiceSetupAndControl.InstallService(StartPath + "SMUpdate.exe", "SMUpdate", new string[0]))
                {
                    DebugLog("安裝ervice 成功");
                }
                else
                    DebugLog("安裝ervice 失敗");
                DebugLog("三秒後關閉程式");
                Thread.Sleep(3000);
                Runing = false;     //所有迴圈通通停止 program就可以結束
                Environment.Exit(0);
                            
            }
            else if (Arg[0].ToLower().Equals("uninstall"))
            {
                DebugLog("卸載service");
                if (ServiceSetupAndControl.UnInstallService(StartPath + "SMUpdate.exe", "SMUpdate", new string[0]))
                {
                    DebugLog("卸載service 成功");
                }
                else
                    DebugLog("卸載service 失敗");
                DebugLog("三秒後關閉程式");
                Thread.Sleep(3000);
                Runing = false;     //所有迴圈通通停止 program就可以結束
                Environment.Exit(0);
               
           }
            else if(Arg[0].ToLower().StartsWith("pid", StringComparison.Ordinal))
            {
                Step = 0;
                DebugLog("自我更新");
                    DebugLog(Arg[0].Substring(3));

               DoUpdateMySelf(Arg[0].Substring(3));
            }
            else  if (Arg[0].ToLower().StartsWith("reset", StringComparison.Ordinal))
            {
                // Reset enters the shared loop at the restart step; when the restart ends, Step
                // returns to 0 and normal checking continues.
                Step = 30;
                DebugLog("從新啟動");
                DoUpdate();

            }
            else
            {
                // Any other argument is logged, and the process exits after two seconds.
                DebugLog("錯誤指令" +Arg[0]);
                Thread.Sleep(2000);
                   System.Environment.Exit(0);

            }
        }
       

        /// <summary>
        /// Runs in the copy started from the Update folder. Step 0 kills the process whose id
        /// followed pid, step 1 copies this SMUpdate.exe into the parent of StartPath, and step 2
        /// starts that copy and exits. A failed kill repeats step 0 every second; a failed copy
        /// goes back to step 0, which kills again before the copy is retried.
        /// </summary>
        void DoUpdateMySelf(String arg) {

            while (Runing)
            {

                switch (Step)
                {
                    case 0:

                            if(ControlProcess.KillProcess(Convert.ToInt32(arg)))
                            {
                                 DebugLog("停止程式成功");
                                Step = 1;
                            }
                            else
                            {
                                DebugLog("停止程式失敗");

                            }
                          Thread.Sleep(1000);
                        break;
                    case 1:
                       // Parent of the folder this copy runs from; GetDirectoryName drops the
                       // trailing separator first, so C:\App\Update\ gives C:\App\Update, whose
                       // parent is C:\App.
                       string TopPath = Directory.GetParent(Path.GetDirectoryName(StartPath)).FullName;

                                     if(FileTool.CopyFile(StartPath + "SMUpdate.exe", TopPath + "\\SMUpdate.exe"))
                                {
                                              DebugLog("覆蓋成功");
                                              Step=2;
                                }
                                else
                                {
                                            DebugLog("覆蓋失敗");
                                            Step = 0;

                                }
                                
                        Thread.Sleep(1000);
                        break;
                    case 2:
                               
                               Thread.Sleep(1000);
                                      string TopPath2 = Directory.GetParent(Path.GetDirectoryName(StartPath)).FullName;
                                // If the start fails, Step stays 2 and the start is tried again
                                // every second.
                                if (ControlProcess.StartProcess(Path.Combine(TopPath2, "SMUpdate.exe")) )
                                {
                                    DebugLog("啟動Update 成功，三秒後程式結束");
                                    Thread.Sleep(3000);
                                    Runing = false;     //所有迴圈通通停止 program就可以結束
                                    Environment.Exit(0);

                                }
                                else
                                {
                                    DebugLog("啟動Update  失敗");
                                }
                                
                        break;
                }


            }

        }
        /// <summary>
        /// Main update loop; every case sets Step to its next value and breaks, so at most one step
        /// runs per pass.
        /// </summary>
        void DoUpdate()
        {

            while (Runing)
            {

                switch (Step)
                {
                    case 0:


                        // A missing local CloudData.mdb takes priority: the version check is
                        // skipped, and the loop goes to the CloudData download at step 40.
                        if (!FileTool.CheckFileExits(StartPath + "DataBase\\CloudData.mdb"))
                        {
                            // CloudData.zip is saved under the name CloudData.mdb in StartPath,
                            // then copied into DataBase at step 41.
                            CloudDataDownloadHelper.init(CheckVersionUrl + "/CloudData.zip", StartPath + "CloudData.mdb");
                            Step = 40;
                            break;
                        }



                        if (ReadWebDelayCount == 0)
                        {
                            ReadWebDelayCount++;
                            NowVersion = FileTool.ReadFile(StartPath + "\\Version.imy");
                            string CheckVersion = "";
                            // Form1.TestMode switches the check to indextest.htm under the update
                            // address; otherwise the address itself is fetched.
                            if (Form1.TestMode)
                            {
                                 CheckVersion = CheckNetVersion(CheckVersionUrl + "/indextest.htm");
                            }
                            else
                            {

                                CheckVersion = CheckNetVersion(CheckVersionUrl );
                            }
                            // The response body is the remote version, and "-1" means the request
                            // failed. An update starts only when the body differs from Version.imy
                            // by exact string comparison, and the body also names the zip: a body
                            // of 1.2.3 downloads 1.2.3.zip under the update address to
                            // Privinix.upf.
                            if ((!CheckVersion.Equals("-1")) && (!CheckVersion.Equals(NowVersion)))
                            {
                                MyDownloadHelper.init(CheckVersionUrl + "/" + CheckVersion + ".zip", OutZipPathName);
                                Step = 20;
                                Thread.Sleep(3000);
                            }
                            else
                            {
                                DebugLog(NowVersion);
                            }
                        }
                        else
                        {
                            ReadWebDelayCount++;
                            if (ReadWebDelayCount >= 60) ReadWebDelayCount = 0;
                        }
                        // The 1:30 restart check runs only if this pass did not schedule a
                        // download.
                        if (Step == 0)
                        {
                            if (DateTime.Now.Hour == 1)
                            {
                                // From 1:30 on, once a day: a check that drifts past minute 30 still restarts.
                                if (System.DateTime.Now.Minute >= 30 && RestartDay != DateTime.Today)
                                {
                                    RestartDay = DateTime.Today;
                                    DebugLog("時間到開始重開");
                                    Step = 30;
                                }

                            }
                        }
                        // The one-minute idle sleep is skipped when the step has changed, so
                        // downloads and restarts begin at once.
                        if (Step == 0)
                        {
                            Thread.Sleep(1000 * 60);
                        }
                        break;
                    // Polls the update download once a second. A failure returns to step 0, where
                    // the next check is about an hour away because ReadWebDelayCount is already
                    // past 0.
                    case 20:
                        Thread.Sleep(1000);
                        if (MyDownloadHelper.Status == DownloadHelper.DownloadStatus.Init)
                        {
                            MyDownloadHelper.StartDownload();
                        }
                        else if (MyDownloadHelper.Status == DownloadHelper.DownloadStatus.Downloading)
                        {
                            DebugLog(MyDownloadHelper.Percent.ToString("0.0") + "% Speed: " + MyDownloadHelper.Speed.ToString("0.0") + "k");
                        }
                        else if (MyDownloadHelper.Status == DownloadHelper.DownloadStatus.Fail)
                        {
                            DebugLog("Download Fail");
                            DebugLog("回去檢查檔案");
                            Step = 0;

                        }
                        else if (MyDownloadHelper.Status == DownloadHelper.DownloadStatus.Done)
                        {
                            DebugLog((MyDownloadHelper.DownloadTime / 1000u).ToString() + "Download Done============================================");
                            Step = 21;
                        }
                        break;
                    case 21:
                        // Empties the Update folder by deleting and recreating it; if deletion
                        // fails, the old folder stays and the archive is unpacked over its
                        // contents.
                        if (FileTool.CheckDirExits(UnZipPath))
                        {
                            if (FileTool.DelDir(UnZipPath))
                            {
                                DebugLog("刪除資料夾成功");
                                FileTool.CreatDir(UnZipPath);
                            }else
                                DebugLog("刪除資料夾失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        }
                        else
                        {
                            FileTool.CreatDir(UnZipPath);
                        }
                        UnZipClass _UnZipClass = new UnZipClass();
                        // An unpack failure drops back to step 0 before anything has been stopped.
                        if (!_UnZipClass.UnZip(OutZipPathName, UnZipPath))
                        {
                            DebugLog("Zip Fail");
                            Step = 0;
                            break;
                        }
                        DebugLog("Zip Done==========================");
                        Thread.Sleep(1000);
                        Step = 22;
                        break;
                    case 22:

                        // Kills SolarUI up to five times, sleeping five seconds after each failed
                        // try, then stops SolarUpload and the SolarMonService service. Results are
                        // at most logged, and step 23 follows either way.
                        CloseUIOK = false;
                        DebugLog("關閉UI");
                        for (int i = 0; i < 5; i++)
                        {
                            CloseUIOK = ControlProcess.KillProcess("SolarUI");
                            if (CloseUIOK)
                            {
                                break;
                            }
                            Thread.Sleep(1000 * 5);
                        }
                        DebugLog("關閉SolarUpload");
                        ControlProcess.KillProcess5Time("SolarUpload");
                        if (CloseUIOK)
                        {
                            DebugLog("UI關閉成功");
                        }
                        else
                            DebugLog("UI關閉失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!11");


                        if (ServiceSetupAndControl.StopService("SolarMonService", 30))
                        {
                            DebugLog("伺服器關閉成功");

                        }
                        else
                        {
                            DebugLog("伺服器關閉失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        }
                        Thread.Sleep(1000);
                        Step = 23;
                        break;
                    case 23:
                        // Checks once a second, with no time limit, until no SolarMonService
                        // process is left, so files are not copied while it still runs.
                        if (ControlProcess.ProcessIsRunning("SolarMonService"))
                        {

                            DebugLog("Service還在執行 等待關閉");

                        }
                        else
                        {
                            DebugLog("Service已經關閉");
                            Step = 24;
                        }
                        Thread.Sleep(1000);
                        break;
                    case 24:
                        // Copies the SolarMon subfolder of the unpacked update over StartPath; a
                        // copy failure is logged, but the programs are still started again.
                        if (FileTool.DirCopy(UnZipPath + "\\SolarMon", StartPath))
                            DebugLog("Copy Done==========================");
                        else
                            DebugLog("Copy Fail!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        Step = 25;
                        break;
                    case 25:
                        // Starts the service and SolarUI again; their failures are only logged.
                        if (ServiceSetupAndControl.StartService("SolarMonService", 30))
                        {
                            DebugLog("啟動Service成功");
                            
                        }
                        else
                        {
                            DebugLog("啟動Service失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        }
                        if (ControlProcess.StartProcess(StartPath+"SolarUI.exe") )
                        {
                            DebugLog("啟動UI成功");

                        }
                        else
                        {
                            DebugLog("啟動UI失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        }
                        Step = 26;
                        break;
                    case 26:
                        // An SMUpdate.exe in the package means the updater itself must be
                        // replaced. That job is handed to the copy in the Update folder, started
                        // with pid plus this process id, which runs DoUpdateMySelf.
                        if (FileTool.CheckFileExits(UnZipPath + "\\SMUpdate.exe"))
                        {
                            DebugLog("偵測需要更新 執行更新軟體");
                            string Result = ControlProcess.StartProcess(Path.Combine(UnZipPath, "SMUpdate.exe"),"pid"+Process.GetCurrentProcess().Id.ToString());
                            // This StartProcess overload reports success as the string OK; any
                            // other text is logged, and Step stays 26, so the launch is tried
                            // again on the next pass.
                            if (Result.Equals("OK"))
                            {
                                DebugLog("啟動外部UPDATE成功");
                                Step = 27;
                            }
                            else
                            {
                                DebugLog("啟動外部UPDATE失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!"+Result);
                            }

                        }
                        else
                        {
                            Step = 0;
                            DebugLog("回到最初");
                        }

                        break;
                    // The started copy kills this process by its id; if that has not happened
                    // within two minutes, the loop goes back to step 0.
                    case 27:
                        DebugLog("等待兩分鐘被幹掉");
                        Thread.Sleep(1000 * 120);
                        Step = 0;
                        DebugLog("回到最初");
                        break;
                    // Restart path, reached daily after 1:30 or from the reset argument. It stops
                    // the UI, the service and SolarUpload, waits 30 seconds, waits for the service
                    // process to end in step 31, then starts all three again in step 32.
                    case 30:
                        //從新啟動
                        DebugLog("重新啟動軟體");
                        CloseUIOK = false;
                        for (int i = 0; i < 5; i++)
                        {
                            CloseUIOK = ControlProcess.KillProcess("SolarUI");
                            if (CloseUIOK)
                            {
                                break;
                            }
                            Thread.Sleep(1000 * 5);
                        }
                        if (CloseUIOK)
                        {
                            DebugLog("UI關閉成功");

                        }
                        else
                            DebugLog("UI關閉失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!11");

                        if (ServiceSetupAndControl.StopService("SolarMonService", 30))
                        {
                            DebugLog("伺服器關閉成功");

                        }
                        else
                        {
                            DebugLog("伺服器關閉失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        }

                        if (ControlProcess.KillProcess("SolarUpload"))
                        {
                            DebugLog("SolarUpload關閉成功");

                        }
                        else
                        {
                            DebugLog("SolarUpload關閉失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        }
                        

                        DebugLog("等待30秒");

                              Thread.Sleep(1000 * 30);



                         Step = 31;
                       

                        break;
                    case 31:
                        if (ControlProcess.ProcessIsRunning("SolarMonService"))
                        {

                            DebugLog("Service還在執行 等待關閉");

                        }
                        else
                        {
                            DebugLog("Service已經關閉");
                            Step = 32;
                        }
                        Thread.Sleep(1000);

                        break;
                    case 32:
                        if (ServiceSetupAndControl.StartService("SolarMonService", 30))
                        {
                            DebugLog("啟動Service成功");

                        }
                        else
                        {
                            DebugLog("啟動Service失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        }
                        if (ControlProcess.StartProcess(StartPath + "SolarUI.exe"))
                        {
                            DebugLog("啟動UI成功");

                        }
                        
                        else
                        {
                            DebugLog("啟動UI失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        }
                        // SolarUpload is started from the DataBase folder only when no process of
                        // that name is running.
                        if (ControlProcess.ProcessIsRunning("SolarUpload"))
                        {
                            DebugLog("偵測到SolarUpload還在執行，所以沒有再度啟動!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");

                        }
                        else if (ControlProcess.StartProcess(StartPath + "DataBase\\SolarUpload.exe"))
                        {
                            DebugLog("啟動SolarUpload成功");
                        }
                        else
                        {
                            DebugLog("啟動SolarUpload失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        }
                        DebugLog("從新啟動結束");
                        Step = 0;

                            break;
                    // Polls the CloudData download like step 20. After a failure it waits a
                    // minute, and step 0 finds the file still missing and sets up the download
                    // again.
                    case 40:
                        Thread.Sleep(1000);
                        if (CloudDataDownloadHelper.Status == DownloadHelper.DownloadStatus.Init)
                        {
                            CloudDataDownloadHelper.StartDownload();
                        }
                        else if (CloudDataDownloadHelper.Status == DownloadHelper.DownloadStatus.Downloading)
                        {
                            DebugLog(CloudDataDownloadHelper.Percent.ToString("0.0") + "% Speed: " + CloudDataDownloadHelper.Speed.ToString("0.0") + "k");
                        }
                        else if (CloudDataDownloadHelper.Status == DownloadHelper.DownloadStatus.Fail)
                        {
                            DebugLog("下載CloudData失敗 回去檢查檔案");
                            Thread.Sleep(60000);
                            Step = 0;

                        }
                        else if (CloudDataDownloadHelper.Status == DownloadHelper.DownloadStatus.Done)
                        {
                            DebugLog((CloudDataDownloadHelper.DownloadTime / 1000u).ToString() + "Download Done============================================");
                            Step = 41;
                        }
                        break;
                    case 41:

                        // Moves the downloaded file into DataBase by copying and then deleting it;
                        // both results are only logged, and once the copy exists step 0 no longer
                        // fetches it.
                        if (FileTool.CopyFile(StartPath + "CloudData.mdb", StartPath + "DataBase\\CloudData.mdb"))
                            DebugLog("CloudData.mdb 複製成功");
                        else
                            DebugLog("CloudData.mdb 複製失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        if (FileTool.DelFile(StartPath + "CloudData.mdb"))
                            DebugLog("刪除下載的CloudData.mdb成功");
                        else
                            DebugLog("刪除下載的CloudData.mdb失敗!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        DebugLog("結束 回到最初");

                        Step = 0;
                        break;

                }





            }



        }
        /// <summary>
        /// Stops both downloads and clears Runing, then gives the thread one second to leave its
        /// loop. A case can sleep for up to two minutes, so a thread still running after that
        /// second is aborted.
        /// </summary>
        public void Stop()
        {
            MyDownloadHelper.Stop();
            CloudDataDownloadHelper.Stop();
            Runing = false;
            MyThread.Join(1000);
            if (MyThread.ThreadState != System.Threading.ThreadState.Stopped)
            {
                MyThread.Abort();
            }
        }
        /// <summary>
        /// Returns the whole response body as text, or "-1" if the request or the read throws for
        /// any reason.
        /// </summary>
        String CheckNetVersion(String InCheckVersionUrl)
        {
            String Result = "";
            try
            {
                HttpWebResponse httpWebResponse = (HttpWebResponse) GetResponseNoCache(InCheckVersionUrl);
                using (Stream stream = httpWebResponse.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {

                        Result = streamReader.ReadToEnd();
                    }
                }




                return Result;

            }
            catch (Exception)
            {
                return "-1";

            }
        }

        /// <summary>
        /// Requests the address with NoCacheNoStore, so each version check reaches the server
        /// rather than a cached copy.
        /// </summary>
        public static WebResponse GetResponseNoCache(String uri)
        {
            WebRequest myReq = WebRequest.Create(uri);
            HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
            myReq.CachePolicy = noCachePolicy;
            WebResponse myItem = myReq.GetResponse();
            return myItem;
        }
    }
}

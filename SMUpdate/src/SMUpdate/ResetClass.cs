/*
 * A watchdog thread that keeps SolarMonService and SolarUI running and restarts both once each
 * night. Main loops on Step: 0 checks every minute, 1 stops the UI and the service, 2 waits for
 * the service process to go away, and 3 starts the service and the UI before returning to 0. Every
 * action is written through DebugLog.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace SMUpdate
{
    class ResetClass
    {
        private Thread MyThread;
        protected bool Runing = false;
        int Step = 0;
        /// <summary>
        /// Starts as DateTime.MinValue, so the first evening after launch qualifies for a restart.
        /// </summary>
        DateTime ResetDay; // the day of the last nightly restart
        String StartPath=AppDomain.CurrentDomain.BaseDirectory;

        public void Start()
        {
            if (MyThread != null)
            {
                Stop();
            }

            Runing = true;
            MyThread = new Thread(this.Main);
            MyThread.Start();
        }

        private void DebugLog(String Inlog)
        {
            Console.WriteLine(Inlog);
            // StartPath comes from BaseDirectory, which ends in a separator, so the log file UpRst
            // sits in the program folder.
            String OutPath = StartPath + "UpRst";
            CODE.FileTool.AddWriteFile(OutPath, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " :" + Inlog+"\r\n");
        }


        protected void Main()
        {
            while (Runing)
            {
                switch (Step)
                {
                    //正常狀態檢查是否有被關閉
                    case 0:
                        // Both names are looked up as processes; either one missing triggers a
                        // restart.
                        if ((Privinix.ControlProcess.ProcessIsRunning("SolarMonService")==false)||(Privinix.ControlProcess.ProcessIsRunning("SolarUI")==false))
                        {
                            DebugLog("爭測到被關閉重開");
                            Step = 1;
                        }

                        DateTime Now = DateTime.Now;

                        // For example, a check at 23:29:50 does nothing and the one at 23:30:50
                        // restarts and records today's date; later checks that night find ResetDay
                        // equal to today and skip.
                        if (Now.Hour == 23)
                        {
                            // From 23:30 on, once a day: a check that drifts past minute 30 still restarts.
                            if (DateTime.Now.Minute >= 30 && ResetDay != Now.Date)
                            {
                                ResetDay = Now.Date;
                                DebugLog("時間到開始重開");
                                Step = 1;
                            }
                        }

                    // The minute sleep runs even when Step was just set to 1, so a restart begins
                    // up to a minute after it is triggered.
                    Thread.Sleep(60000);
              
                        break;
                    //結束程式
                    case 1:
                        if (Privinix.ControlProcess.KillProcess("SolarUI") == true)
                        {
                            DebugLog("UI關閉成功");
                        }
                        else
                        {
                            DebugLog("UI關閉失敗");
                        }

                        // The service is stopped whether or not the UI closed; each outcome is
                        // only logged.
                        if (Privinix.ServiceSetupAndControl.StopService("SolarMonService", 30) == true)
                        {
                            DebugLog("伺服器關閉成功");
                        }
                        else
                        {
                            DebugLog("伺服器關閉失敗");
                        }

                        Step = 2;
                        break;
                    case 2:
                        // Polls once a second, with no limit, until no SolarMonService process is
                        // found, so the restart waits for the process itself to exit, not only the
                        // service status.
                        if(Privinix.ControlProcess.ProcessIsRunning("SolarMonService")==true)
                        {
                             DebugLog("Service還在執行 等待關閉");
                        }
                        else
                        {
                             DebugLog("Service已經關閉");
                             Step=3;
                        }

                        Thread.Sleep(1000);

                        break;

                    case 3:
                        if (Privinix.ServiceSetupAndControl.StartService("SolarMonService", 30) == true)
                        {
                            DebugLog("啟動Service成功");
                        }
                        else
                        {
                            DebugLog("啟動Service失敗");
                        }

                        // SolarUI.exe is started from this program's own folder.
                        if (Privinix.ControlProcess.StartProcess(StartPath+ "SolarUI.exe") == true)
                        {
                            DebugLog("啟動UI成功");
                        }
                        else
                        {
                            DebugLog("啟動UI失敗");
                        }

                        Step = 0;
                        break;


                }
            }

        }


        public void Stop()
        {
            Runing = false;
            // Main may be inside its 60-second sleep, so the one-second Join often times out and
            // the thread is aborted; Stop assumes Start has run, since MyThread is used directly.
            MyThread.Join(1000);

            if (MyThread.ThreadState != System.Threading.ThreadState.Stopped)
            {
                MyThread.Abort();
            }
        }

      
    }
}

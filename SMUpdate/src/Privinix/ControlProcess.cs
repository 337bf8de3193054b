/*
 * Static helpers that find, stop and start Windows processes. Name lookups go through FindProcess,
 * which walks Process.GetProcesses and returns the first process whose ProcessNames.Of value
 * equals the given name. The name-based ProcessIsRunning and kill methods build on it, so they act
 * only on that first match. Stopping first asks the process to close its main window, waits five
 * seconds, and kills it only if it is still alive. The kill and start methods catch exceptions and
 * report failure as a return value: false, or the exception text from the string-returning
 * StartProcess overloads.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace Privinix
{
    class ControlProcess
    {

       /// <summary>
       /// 處理程序是否存在
       /// </summary>
       /// <param name="Name"></param>
        static public bool ProcessIsRunning(String Name)
        {
            // A name counts as running exactly when FindProcess returns a match.
            System.Diagnostics.Process MyProcess = FindProcess(Name);

            if (MyProcess == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 處理程序是否存在
        /// </summary>
        /// <param name="Name"></param>
        static public bool ProcessIsRunning(int PID)
        {
            Process MyProcess;
            // GetProcessById throws when no process has that id, so the exception is read as not
            // running; an id already taken by a newer process still counts as running.
            try
            {
                MyProcess = Process.GetProcessById(PID);
            }
            catch (Exception)
            {
                MyProcess = null;
            }

            if (MyProcess == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        

        /// <summary>
        /// 找執行中相同的程序
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        static public System.Diagnostics.Process FindProcess(String Name)
        {

            Process MyProcess = null;

            // The snapshot is taken once, so a process that starts or exits during the loop is
            // judged by this list.
            Process[] AllProcess = Process.GetProcesses();

         
            for (int i = 0; i < AllProcess.Length; i++)
            {
                // The loop stops at the first match, so with several processes of one name only
                // the earliest in the snapshot is returned; null means none matched.
                if (ProcessNames.Of(AllProcess[i]).Equals(Name))
                {
                    MyProcess = AllProcess[i];
                    
                    break;
                }
            }
        
            return MyProcess;
        }

        /// <summary>
        /// 強制關閉所有相同的程序
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        static public bool KillProcess(String Name)
        {
            try
            {
                System.Diagnostics.Process MyProcess = FindProcess(Name);
                
                

                if (MyProcess != null)
                {
                    // CloseMainWindow only sends a close request; the five-second sleep gives the
                    // process time to exit on its own before any kill.
                    MyProcess.CloseMainWindow();
                    Thread.Sleep(5000);
                    //如果沒有消滅 使用此方式
                    if (ProcessIsRunning(Name) == true && MyProcess.HasExited == false)
                    {
                        MyProcess.Kill();
                    }

                    GC.Collect();
                }

                // True also when no process of that name was found; an exception from closing,
                // HasExited or Kill is printed and turns into false.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }


        }


        /// <summary>
        /// 強制關閉所有相同的程序
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        static public bool KillProcess5Time(String Name)
        {
            bool Killed = false;
            // Retries only on false, which KillProcess returns only after an exception. There are
            // at most five attempts, each followed by a 5-second pause on failure, so with a
            // process present this can take about 50 seconds before giving up.
            for (int i = 0; i < 5; i++)
            {
                Killed=KillProcess(Name);
                if (Killed == true)
                {
                    break;
                }
                Thread.Sleep(5000);
            }

            return Killed;
        }

        /// <summary>
        /// 強制關閉所有相同的程序
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        static public bool KillProcess(int Pid)
        {
            try
            {
                // The liveness check comes first so that an unknown id returns true without
                // calling GetProcessById, which would throw.
                if (ProcessIsRunning(Pid) == true)
                {
                    System.Diagnostics.Process MyProcess = Process.GetProcessById(Pid);



                    if (MyProcess != null)
                    {
                        MyProcess.CloseMainWindow();
                        Thread.Sleep(5000);
                        //如果沒有消滅 使用此方式
                        if (ProcessIsRunning(Pid) == true)
                        {
                            // Kill runs when the id still resolves after the wait.
                            MyProcess.Kill();
                        }

                        GC.Collect();
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }


        }



        /// <summary>
        /// Kills the first process FindProcess returns straight away, with no close request and no
        /// wait; returns true when none matched and false after any exception.
        /// </summary>
        static public bool KillProcessNoWindow(String Name)
        {
            try
            {                System.Diagnostics.Process MyProcess = FindProcess(Name);

                if (MyProcess != null)
                {
                    //如果沒有消滅 使用此方式
                    if (ProcessIsRunning(Name) == true)
                    {
                        MyProcess.Kill();
                    }

                    GC.Collect();
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
        }


        //執行一個程序
        static public bool StartProcess(String PathName)
        {
            try
            {
                System.Diagnostics.Process MyProcess = new System.Diagnostics.Process();

                MyProcess.StartInfo.FileName = PathName;
                // The working directory is the executable's own folder, so relative paths the
                // child opens resolve beside it.
                MyProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(PathName);
                MyProcess.Start();

                // True only means Start did not throw; the child is neither waited for nor checked
                // afterwards.
                return true;
            }
            catch
            {
                return false;
            }

        }


        //執行一個程序
        static public String StartProcess(String PathName, String Arg)
        {
            try
            {
                System.Diagnostics.Process MyProcess = new System.Diagnostics.Process();

                MyProcess.StartInfo.FileName = PathName;
                MyProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(PathName);
                MyProcess.StartInfo.Arguments = Arg;
                MyProcess.Start();


                // Success is the literal text "OK", and failure is the exception's full text, so
                // callers test for equality with "OK".
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

        }


        /// <summary>
        /// Runs the program without a window and returns what it wrote to standard output, or the
        /// exception text if anything fails.
        /// </summary>
        static public string StartProcess(String PathName, String Arg, bool NoWindow)
        {
            try
            {
                using System.Diagnostics.Process MyProcess = new System.Diagnostics.Process();

                MyProcess.StartInfo.FileName = PathName;
                MyProcess.StartInfo.Arguments = Arg;

                MyProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(PathName);

                // Redirecting the standard streams requires UseShellExecute to be false; with it
                // true, Start would throw.
                MyProcess.StartInfo.UseShellExecute = false;

                MyProcess.StartInfo.RedirectStandardError = true;
                MyProcess.StartInfo.RedirectStandardInput = true;
                MyProcess.StartInfo.RedirectStandardOutput = true;
                MyProcess.StartInfo.CreateNoWindow = true;
                MyProcess.StartInfo.ErrorDialog = false;
                MyProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;


                //取得STD輸出
                MyProcess.Start();
                // Input is closed and errors are drained apart, so the child never waits on
                // either while its output is read.
                MyProcess.StandardInput.Close();
                MyProcess.BeginErrorReadLine();
                // ReadToEnd returns only when the child closes standard output, usually at exit,
                // so a child that keeps running holds this call.
                String MyResult = MyProcess.StandardOutput.ReadToEnd();

                return MyResult;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

        }
    }
}

/*
 * Installs, removes, starts and stops Windows services. Install and uninstall first check
 * IsServiceExisted, returning false when the service is already present or already absent. They
 * then drive an AssemblyInstaller on the service executable, and any failure is rethrown as a new
 * Exception whose message joins a prefix and the inner message. Start and stop send one command
 * through a ServiceController, then poll its status once a second for up to WaitTime seconds.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading;

namespace Privinix
{
    class ServiceSetupAndControl
    {
        /// <summary>
        /// 安裝服務
        /// </summary>
        /// <param name="filePath">服務執行檔位置</param>
        /// <param name="serviceName">服務名稱</param>
        public static bool InstallService(String filepath, string serviceName, String[] options)
        {
            try
            {
                if (!IsServiceExisted(serviceName))
                {
                    // savedState is filled by Install and must be the same dictionary handed to
                    // Commit or Rollback, which read what Install recorded.
                    IDictionary savedState = new Hashtable();
                    //創建AssemblyInstaller實例
                    using AssemblyInstaller AssInstaller = new AssemblyInstaller(); //離開時釋放資源
                    AssInstaller.UseNewContext = true; //使用新的內容 
                    AssInstaller.Path = filepath; //指定安裝的服務執行檔全路徑 
                    AssInstaller.CommandLine = options; //安裝參數
                    try
                    {
                        AssInstaller.Install(savedState); //安裝操作 
                        AssInstaller.Commit(savedState); //開始安裝 
                    }
                    catch
                    {
                        // Rollback undoes the partial install, then the exception is rethrown to
                        // the outer handler, which wraps it.
                        AssInstaller.Rollback(savedState); //失敗時還原
                        throw;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only the message text is carried over, e.g. "Install Service Error\nAccess is
                // denied."; the original exception is not attached as InnerException.
                throw new Exception("Install Service Error" + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// 移除服務
        /// </summary>
        /// <param name="filepath">服務執行檔位置</param>
        /// <param name="serviceName">服務名稱</param>
        public static bool UnInstallService(String filepath, string serviceName, String[] options)
        {
            try
            {
                if (IsServiceExisted(serviceName))
                {
                    //創建AssemblyInstaller實例
                    AssemblyInstaller AssInstaller = new AssemblyInstaller();
                    AssInstaller.UseNewContext = true; //使用新的內容 
                    AssInstaller.Path = filepath; //指定安裝的服務執行檔全路徑 
                    AssInstaller.CommandLine = options; //安裝參數
                    AssInstaller.Uninstall(null); //開始移除
                    AssInstaller.Dispose(); //釋放資源
 
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("UnInstall Service Error" + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// 判斷服務是否已安裝
        /// </summary>
        /// <param name="serviceName">服務名稱</param>
        public static bool IsServiceExisted(string serviceName)
        {
            // Matches on ServiceName, the service's key name rather than its display name, using
            // case-sensitive ==.
            ServiceController[] services = ServiceController.GetServices();

            foreach (ServiceController s in services)
            {
                if (s.ServiceName == serviceName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>   
        /// 啟動服務（暫停中的服務可以接著執行，此方法會等侍操作完成）   
        /// </summary>   
        /// <param name="serviceName"></param>   
        /// <param name="WaitTime">要等侍的秒數</param>
        public static bool StartService(String serviceName, int WaitTime)
        {
            if (IsServiceExisted(serviceName))
            {
                using ServiceController sc = new ServiceController(serviceName);
                // Only a service that is neither Running nor StartPending gets a command; one
                // already running or starting makes the method return false without waiting.
                if ((sc.Status.Equals(ServiceControllerStatus.Running) == false) && (sc.Status.Equals(ServiceControllerStatus.StartPending) == false))
                {
                    // A paused service is continued; Start would throw on it.
                    if (sc.Status.Equals(ServiceControllerStatus.Paused))
                        sc.Continue();
                    else
                        sc.Start();                    
                    // Each pass refreshes the cached status, sleeps a second, then tests it, so
                    // the value tested is a second old. WaitTime 30 waits up to about 30 seconds;
                    // 0 or less returns false at once even though the command was sent.
                    for (int i = 0; i < WaitTime; i++)
                    {
                        sc.Refresh();
                        Thread.Sleep(1000);
                        if (sc.Status.Equals(ServiceControllerStatus.Running) == true)
                        {
                            return true;
                        }
                    }                  
                }
            }

            // False covers a missing service, one already running or starting, and a timeout.
            return false;
        }

        /// <summary>   
        /// 停止服務（此方法會等侍操作完成）   
        /// </summary>   
        /// <param name="serviceName"></param>   
        /// <param name="WaitTime">要等侍的秒數</param>
        public static bool StopService(String serviceName, int WaitTime)
        {
            if (IsServiceExisted(serviceName))
            {
                using ServiceController sc = new ServiceController(serviceName);

                // An already stopped service counts as success with no command sent.
                if (sc.Status.Equals(ServiceControllerStatus.Stopped) == false)
                {
                    // Stop is sent once and the loop below only waits; an exception from Stop
                    // reaches the caller, since nothing here catches it.
                    sc.Stop();
                    for (int i = 0; i < WaitTime; i++)
                    {
                        sc.Refresh();
                        Thread.Sleep(1000);
                        if (sc.Status.Equals(ServiceControllerStatus.Stopped) == true)
                        {
                            return true;
                        }
                    }                    
                }
                else
                {
                    return true;
                }
            }

            // False for a missing service or one not Stopped within WaitTime seconds.
            return false;
        }
    }
}

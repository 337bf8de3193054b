/*
 * Hooks into the .NET installer pipeline: after install it writes the SolarUI executable path as
 * the machine-wide SolarMon Run value, and before uninstall it tears the client down. Uninstall
 * kills the UI, waits, uninstalls the service through installUtil in a hidden cmd, deletes the
 * DataBase folder, removes the firewall entries, and deletes the Run value last. That Run value is
 * shared state: both uninstall steps read the install folder back from it, and each falls back to
 * a fixed default path when it can't.
 */
using System;
using System.Configuration.Install;
using System.ComponentModel;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using NetFwTypeLib;
using System.IO;


namespace InstallClass
{
    /// <summary>
    /// 安装类
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {
        /// <summary>
        /// 清理任何正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region 组件设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InstallerClass构造函数
        /// </summary>

        public Installer1()
        {
            InitializeComponent();
            //绑定到指定的事件
            BeforeUninstall += new InstallEventHandler(Installer1_BeforeUninstall);
            // AfterInstall writes the SolarMon Run value that the uninstall steps later parse to
            // find the install folder.
            AfterInstall += new InstallEventHandler(Installer1_AfterInstall);
        }

        /// <summary>
        /// 卸载之前触发该事件
        /// 关闭程序，卸载服务
        /// </summary>
        private void Installer1_BeforeUninstall(object sender, InstallEventArgs e)
        {
            // The loop just runs case 1 and then case 2, so the UI is killed and given time to
            // exit before the service, files, firewall entries and Run value are removed.
            for (int i = 1; i < 3; i++)
            {
                switch (i)
                {
                    case 1:
                        CloseUI();
                        // Kill does not wait for the process to exit; without this pause, files
                        // still held by the dying UI processes could make the DataBase delete fail
                        // and fall into the retry loop.
                        Thread.Sleep(3000);
                        break;

                    case 2:

                        UninstService();
                        string rootDir;
                        //获取安装目录
                        try
                        {
                            // The value holds the UI's full path, so cutting at the last backslash
                            // yields the folder, e.g. D:\Apps\SolarMon\SolarUI.exe gives
                            // D:\Apps\SolarMon.
                            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("Software\\microsoft\\windows\\currentversion\\Run");
                            string filePath = (string)registryKey.GetValue("SolarMon");
                            registryKey.Close();
                            int index = filePath.LastIndexOf("\\");
                            rootDir = filePath.Substring(0, index);
                        }
                        catch
                        {
                            // Reached when the key or value is missing (null dereference) or the
                            // path has no backslash (Substring with -1).
                            rootDir = @"C:\Program Files\SolarMon";
                        }
                        // Retries every second, for up to a minute, until the delete succeeds or the
                        // folder is gone, so locked files hold up uninstall until they are released.
                        int tries = 0;
                        while (true)
                        {
                            string dataPath = rootDir + @"\DataBase";
                            if (Directory.Exists(dataPath))
                            {
                                try
                                {
                                    Directory.Delete(dataPath, true);
                                }
                                catch
                                {
                                    // After 60 failed attempts the loop gives up and uninstall
                                    // continues with the folder left in place.
                                    if (++tries >= 60)
                                        break;
                                    Thread.Sleep(1000);
                                    continue;
                                }
                                break;
                            }
                            break;
                        }
                        // Removes the service executable from the firewall's authorized
                        // applications list through the HNetCfg.FwMgr COM object.
                        INetFwMgr mgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
                        mgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Remove(rootDir + @"\SolarMonService.exe");
                        Process p = new Process();
                        p.StartInfo.FileName = "cmd.exe";
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.RedirectStandardInput = true;
                        p.StartInfo.RedirectStandardOutput = true;
                        p.StartInfo.RedirectStandardError = true;
                        p.StartInfo.CreateNoWindow = true;
                        p.Start();
                        // Also deletes the advfirewall rule by its name, which is separate from
                        // the authorized applications list.
                        p.StandardInput.WriteLine("netsh advfirewall firewall delete rule name = SolarMonService");
                        p.StandardInput.WriteLine("exit");
                        p.WaitForExit();
                        p.Close();
                        // Runs last because both this method and UninstService read the install
                        // folder from this Run value; deleting it earlier would send them to the
                        // default path.
                        RemoveReg();
                        break;
                }
            }


        }
        /// <summary>
        /// 关闭客户端UI程序
        /// </summary>
        private void CloseUI()
        {
            try
            {
                // Every process named SolarUI is closed, one per logged-on user.
                Process[] processes = ProcessNames.ByName("SolarUI");
                foreach (Process process in processes)
                {
                    // CloseMainWindow only asks the window to close; Kill then ends the process
                    // regardless.
                    process.CloseMainWindow();
                    process.Kill();
                    GC.Collect();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 从注册表中移除客户端UI程序
        /// </summary>
        private void RemoveReg()
        {
            RegistryKey runKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            runKey.DeleteValue("SolarMon", false);
            runKey.Close();
        }

        /// <summary>
        /// 卸载服务
        /// </summary>
        private void UninstService()
        {
            Process myCmd = new Process();
            myCmd.StartInfo.FileName = "cmd.exe";
            myCmd.StartInfo.UseShellExecute = false;
            myCmd.StartInfo.RedirectStandardInput = true;
            myCmd.StartInfo.RedirectStandardOutput = true;
            myCmd.StartInfo.RedirectStandardError = true;
            myCmd.StartInfo.CreateNoWindow = true;
            //获取安装目录
            string path;
            try
            {
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("Software\\microsoft\\windows\\currentversion\\Run");
                string filePath = (string)registryKey.GetValue("SolarMon");
                registryKey.Close();
                int index = filePath.LastIndexOf("\\");
                path = filePath.Substring(0, index);
            }
            catch
            {
                path = @"C:\Program Files\SolarMon";

            }
            // Builds a drive switch such as D: from D:\Apps\SolarMon, because cmd's cd does not
            // change drives on its own.
            string disk = path.Substring(0, 1) + ":";
            myCmd.Start();
            if (disk != "c" || disk != "C")
            {
                myCmd.StandardInput.WriteLine(disk);
            }
            myCmd.StandardInput.WriteLine("cd \"" + path + "\"");
            // cmd resolves installUtil from the current folder or PATH; -u runs the service
            // assembly's uninstall.
            myCmd.StandardInput.WriteLine(@"installUtil SolarMonService.exe -u");
            myCmd.StandardInput.WriteLine("exit");
            // Reads output until cmd exits after the exit command, which drains the pipe and waits
            // for the uninstall to finish.
            myCmd.StandardOutput.ReadToEnd();
            myCmd.Close();


        }
        
        /// <summary>
        /// 安装后触发
        /// 把客户端UI程序开机启动写入注册表
        /// </summary>
        private void Installer1_AfterInstall(object sender, InstallEventArgs e)
        {
            // Under the installer, assemblypath is the installed assembly's full path; otherwise
            // this assembly's own location is used.
            string targetPath = Context != null ? Context.Parameters["assemblypath"] : GetType().Assembly.Location;
            string path = Path.GetDirectoryName(targetPath);
            RegistryKey runKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run",true);
            // Stores the UI's full path, e.g. D:\Apps\SolarMon\SolarUI.exe, which BeforeUninstall
            // later trims back to the folder.
            runKey.SetValue("SolarMon", path + @"\SolarUI.exe");
            runKey.Close();

        }
    }
}

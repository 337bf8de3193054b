// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController, which Mono
// does not implement), compiled into SMUpdate. The services are the ServiceBase programs of the
// program's folder; each runs under mono-service with the lock file <folder>/<name>.lock, which
// holds its process id while it runs.
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace System.ServiceProcess
{
    public class ServiceController : IDisposable
    {
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public string ServiceName;

        public ServiceController(string Name)
        {
            ServiceName = Name;
        }

        public static ServiceController[] GetServices()
        {
            return Array.ConvertAll(Array.FindAll(Directory.GetFiles(Folder, "*.exe"), IsService),
                Exe => new ServiceController(Path.GetFileNameWithoutExtension(Exe)));
        }

        static bool IsService(string Exe)
        {
            try
            {
                return Array.Exists(Assembly.LoadFrom(Exe).GetTypes(), t => t.IsSubclassOf(typeof(ServiceBase)));
            }
            catch
            {
                return false;
            }
        }

        string LockFile
        {
            get { return Path.Combine(Folder, ServiceName + ".lock"); }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                try
                {
                    Process.GetProcessById(int.Parse(File.ReadAllText(LockFile).Trim()));
                    return ServiceControllerStatus.Running;
                }
                catch
                {
                    return ServiceControllerStatus.Stopped;
                }
            }
        }

        public void Start()
        {
            Process.Start(new ProcessStartInfo("mono-service", "-l:" + LockFile + " -d:" + Folder + " " + ServiceName + ".exe") { UseShellExecute = false, WorkingDirectory = Folder });
        }

        public void Stop()
        {
            Process.Start("kill", "-TERM " + File.ReadAllText(LockFile).Trim()).WaitForExit();
        }

        // mono-service continues a paused service on SIGUSR2.
        public void Continue()
        {
            Process.Start("kill", "-USR2 " + File.ReadAllText(LockFile).Trim()).WaitForExit();
        }

        public void Refresh()
        {
        }

        public void Dispose()
        {
        }
    }
}

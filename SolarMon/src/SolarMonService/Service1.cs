/*
 * Runs the engine's Manage loop on a dedicated thread as a Windows service: the thread starts on
 * service start and is aborted on stop.
 */
using System.ServiceProcess;
using System.Threading;

namespace SolarMonService
{
    public partial class Service1 : ServiceBase
    {
        private Thread WorkThread;

        public Service1()
        {
            InitializeComponent();

            SolarMonConsole.MainThread Engine = new SolarMonConsole.MainThread();
            //執行緒路徑
            WorkThread = new Thread(new ThreadStart(Engine.Manage));
        }

        protected override void OnStart(string[] args)
        {
            WorkThread.Start();
        }

        protected override void OnStop()
        {
            WorkThread.Abort();
        }
        /// <summary>
        /// These expose the protected OnStart and OnStop; a Thread starts only once, so a second
        /// start on one instance throws.
        /// </summary>
        public void Start(string[] args)
        {
            OnStart(args);
        }
        public void Stop()
        {
            OnStop();
        }
    }
}

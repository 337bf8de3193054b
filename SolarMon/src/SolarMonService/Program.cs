/*
 * Runs Service1 under the Windows service control manager.
 */
using System.ServiceProcess;

namespace SolarMonService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new Service1());
        }
    }
}

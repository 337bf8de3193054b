// Stand-in for Windows' process names: on Windows a program's process carries the name of its
// .exe, while under Mono every managed program is named after the runtime (mono-sgen). This gives
// the Windows name of a process: the .exe that the Mono process runs (also under mono-service),
// or else its own name.
using System;
using System.Diagnostics;
using System.IO;

static class ProcessNames
{
    public static string Of(Process Running)
    {
        try
        {
            if (Running.ProcessName.StartsWith("mono"))
                foreach (string Arg in File.ReadAllText("/proc/" + Running.Id + "/cmdline").Split('\0'))
                    if (Arg.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !Arg.EndsWith("mono-service.exe"))
                        return Path.GetFileNameWithoutExtension(Arg);
            return Running.ProcessName;
        }
        catch
        {
            // The process ended while it was being looked at.
            return "";
        }
    }

    public static Process[] ByName(string Name)
    {
        return Array.FindAll(Process.GetProcesses(), p => Of(p) == Name);
    }
}

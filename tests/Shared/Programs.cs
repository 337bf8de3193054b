/*
 * Helpers for end-to-end tests that start processes with redirected streams, copy the install
 * folder into a fresh temp directory, poll for a condition, and find or kill processes by their
 * command line. A test copies the install with CopyInstall, starts programs from the copy, waits
 * with WaitFor, and cleans up with Stop or StopAllIn. RunningIn reads /proc, so it needs Linux.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Runs the programs as a user does: from a copy of the install folder, under Mono.
    /// </summary>
    static class Programs
    {
        internal static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Resolves to a SolarMon folder one level above the output folder: a base of /a/b/bin/
        /// gives /a/b/SolarMon.
        /// </summary>
        internal static readonly string Install = Path.GetFullPath(Path.Combine(Here, "..", "SolarMon"));
        internal static readonly string Stubs = Path.GetFullPath(Path.Combine(Here, "..", "..", "stubs"));

        internal static Process Start(string File, string Args, string Dir)
        {
            ProcessStartInfo Info = new ProcessStartInfo(File, Args) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process Started = Process.Start(Info);
            // The empty handlers and the two Begin...ReadLine calls keep both redirected pipes
            // drained, so the child cannot stall on a full buffer. The output itself is discarded.
            Started.OutputDataReceived += (s, e) => { };
            Started.ErrorDataReceived += (s, e) => { };
            Started.BeginOutputReadLine();
            Started.BeginErrorReadLine();
            return Started;
        }

        internal static string CopyInstall()
        {
            string Dir = Path.Combine(Path.GetTempPath(), "solarmon-" + Guid.NewGuid().ToString("N"));
            foreach (string Sub in Directory.GetDirectories(Install, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Sub.Replace(Install, Dir));
            foreach (string FileName in Directory.GetFiles(Install, "*", SearchOption.AllDirectories))
                File.Copy(FileName, FileName.Replace(Install, Dir));
            return Dir;
        }

        internal static bool WaitFor(Func<bool> Done, int Seconds)
        {
            // Checks twice a second, so Seconds = 10 gives up to 20 checks over about ten seconds.
            // An exception from Done counts as not yet done.
            for (int i = 0; i < Seconds * 2; i++)
            {
                try { if (Done()) return true; } catch { }
                Thread.Sleep(500);
            }
            return false;
        }

        /// <summary>
        /// Ids of the processes whose command line names a file under Dir.
        /// </summary>
        internal static int[] RunningIn(string Dir)
        {
            return Array.ConvertAll(Array.FindAll(Directory.GetDirectories("/proc"), p =>
            {
                // Only numeric /proc entries are processes. The trailing slash matches files
                // inside Dir but not a sibling whose name starts with Dir.
                try { return int.TryParse(Path.GetFileName(p), out int Id) && File.ReadAllText(p + "/cmdline").Contains(Dir + "/"); }
                catch { return false; }
            }), p => int.Parse(Path.GetFileName(p)));
        }

        internal static void StopAllIn(string Dir)
        {
            foreach (int Id in RunningIn(Dir))
                try { Process.GetProcessById(Id).Kill(); } catch { }
        }

        internal static void Stop(params Process[] Started)
        {
            foreach (Process Running in Started)
                if (Running != null && !Running.HasExited) Running.Kill();
        }
    }
}

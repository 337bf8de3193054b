using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// Runs SolarMonConsole.exe as a user does, in a copy of the install folder, against the JBUS
    /// device stand-in on this machine.
    /// </summary>
    public class EngineRunTests
    {
        internal static Process Start(string File, string Args, string Dir)
        {
            ProcessStartInfo Info = new ProcessStartInfo(File, Args) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process Started = Process.Start(Info);
            Started.OutputDataReceived += (s, e) => { };
            Started.BeginOutputReadLine();
            return Started;
        }

        internal static string CopyInstall(string Config, string Map)
        {
            string Dir = Path.Combine(Path.GetTempPath(), "solarmon-" + Guid.NewGuid().ToString("N"));
            foreach (string Sub in Directory.GetDirectories(StorageTests.Install, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Sub.Replace(StorageTests.Install, Dir));
            foreach (string FileName in Directory.GetFiles(StorageTests.Install, "*", SearchOption.AllDirectories))
                File.Copy(FileName, FileName.Replace(StorageTests.Install, Dir));
            File.WriteAllText(Path.Combine(Dir, "Config.set"), Config);
            File.WriteAllText(Path.Combine(Dir, "map.json"), Map);
            return Dir;
        }

        internal static bool WaitFor(Func<bool> Done, int Seconds)
        {
            for (int i = 0; i < Seconds * 2; i++)
            {
                try { if (Done()) return true; } catch { }
                Thread.Sleep(500);
            }
            return false;
        }

        [Fact]
        public void PollsLiveInvertersIntoTheirDatabasesAndSkipsTheSilentOne()
        {
            string Dir = CopyInstall("2,0,0,10 sec.,0.637,5,NT,False,30,0,0.0016,Plant,False,5\r\nInv1,5,RJ45,127.0.0.1,1,0\r\nInv2,5,RJ45,127.0.0.1,2,0\r\n",
                "{\"1\": {\"0xC020\": 325, \"0xC026\": 600, \"0xC032\": 1234}}");
            string Stub = Path.Combine(StorageTests.Here, "..", "..", "stubs", "jbus_device.py");
            Process Device = Start("python3", Stub + " map.json --tcp 1000", Dir);
            Process Engine = Start("mono", "SolarMonConsole.exe", Dir);
            try
            {
                StringBuilder Lines = new StringBuilder();
                TcpClient Client = null;
                Assert.True(WaitFor(() =>
                {
                    Client = Client ?? new TcpClient("127.0.0.1", 8112);
                    byte[] Buffer = new byte[4096];
                    Client.ReceiveTimeout = 10000;
                    Lines.Append(Encoding.ASCII.GetString(Buffer, 0, Client.GetStream().Read(Buffer, 0, Buffer.Length)));
                    return Lines.ToString().Contains("1,Measure1Data,325&");
                }, 60));
                Client.Close();
                string Events = Path.Combine(Dir, "DataBase", "Event.mdb");
                Assert.True(WaitFor(() => StorageTests.Query(Events, "select count(*) from AllEvent where MachineName = 'Inv2' and EventIndex = '101,H'") == "1"
                    && StorageTests.Query(Path.Combine(Dir, "DataBase", "Machine0.mdb"), "select max(OutputPower) from Machine0") == "3.25", 60));
                Assert.Equal("1", StorageTests.Query(Events, "select count(*) from AllEvent where MachineName = 'Inv1' and EventIndex = '100,H'"));
                Assert.Equal("0", StorageTests.Query(Path.Combine(Dir, "DataBase", "Machine1.mdb"), "select count(*) from Machine1 where OutputPower > 0"));
                Assert.True(File.Exists(Path.Combine(Dir, "CSVData", "M1", "Daily", DateTime.Now.ToString("yyyyMMdd") + ".csv")));
            }
            finally
            {
                foreach (Process Started in new[] { Engine, Device })
                    if (!Started.HasExited) Started.Kill();
                Directory.Delete(Dir, true);
            }
        }
    }
}

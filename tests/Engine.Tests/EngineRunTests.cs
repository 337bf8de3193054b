using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tests;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// Runs SolarMonConsole.exe as a user does, in a copy of the install folder, against the JBUS
    /// device stand-in on this machine.
    /// </summary>
    public class EngineRunTests
    {
        [Fact]
        public void PollsLiveInvertersIntoTheirDatabasesAndSkipsTheSilentOne()
        {
            string Dir = Programs.CopyInstall();
            File.WriteAllText(Path.Combine(Dir, "Config.set"), "2,0,0,10 sec.,0.637,5,NT,False,30,0,0.0016,Plant,False,5\r\nInv1,5,RJ45,127.0.0.1,1,0\r\nInv2,5,RJ45,127.0.0.1,2,0\r\n");
            File.WriteAllText(Path.Combine(Dir, "map.json"), "{\"1\": {\"0xC020\": 325, \"0xC026\": 600, \"0xC032\": 1234}}");
            string Stub = Path.Combine(Programs.Stubs, "jbus_device.py");
            Process Device = Programs.Start("python3", Stub + " map.json --tcp 1000", Dir);
            Process Engine = Programs.Start("mono", "SolarMonConsole.exe", Dir);
            try
            {
                StringBuilder Lines = new StringBuilder();
                TcpClient Client = null;
                Assert.True(Programs.WaitFor(() =>
                {
                    Client = Client ?? new TcpClient("127.0.0.1", 8112);
                    byte[] Buffer = new byte[4096];
                    Client.ReceiveTimeout = 10000;
                    Lines.Append(Encoding.ASCII.GetString(Buffer, 0, Client.GetStream().Read(Buffer, 0, Buffer.Length)));
                    return Lines.ToString().Contains("1,Measure1Data,325&");
                }, 60));
                Client.Close();
                string Events = Path.Combine(Dir, "DataBase", "Event.mdb");
                Assert.True(Programs.WaitFor(() => StorageTests.Query(Events, "select count(*) from AllEvent where MachineName = 'Inv2' and EventIndex = '101,H'") == "1"
                    && StorageTests.Query(Path.Combine(Dir, "DataBase", "Machine0.mdb"), "select max(OutputPower) from Machine0") == "3.25", 60));
                Assert.Equal("1", StorageTests.Query(Events, "select count(*) from AllEvent where MachineName = 'Inv1' and EventIndex = '100,H'"));
                Assert.Equal("0", StorageTests.Query(Path.Combine(Dir, "DataBase", "Machine1.mdb"), "select count(*) from Machine1 where OutputPower > 0"));
                Assert.True(File.Exists(Path.Combine(Dir, "CSVData", "M1", "Daily", DateTime.Now.ToString("yyyyMMdd") + ".csv")));
                // Config.set leaves the web page off: nothing listens on port 80.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 80));
            }
            finally
            {
                Programs.Stop(Engine, Device);
                Directory.Delete(Dir, true);
            }
        }
    }
}

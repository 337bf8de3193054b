/*
 * Runs SolarMonConsole.exe as a separate mono process in a fresh copy of the install folder, with
 * a Python JBUS device script answering from a JSON register map. The engine is checked from
 * outside: lines on its socket server at port 8112, values in its SQLite databases, CSV files, the
 * web page and the mail and SMS logs. Each test writes Config.set and map.json before starting,
 * and rewriting map.json mid-test changes what the device answers. Dispose closes the client,
 * calls Programs.StopAllIn on the folder and deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Tests;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// SolarMonConsole.exe run as a user does, in a copy of the install folder, with the JBUS
    /// device stand-in: polling, sensors, alarms with mail and SMS, the web page, settings reload
    /// and the serial links.
    /// </summary>
    public class EngineJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test runs in its own copied folder.
        /// </summary>
        readonly string Dir = Programs.CopyInstall();
        /// <summary>
        /// Everything read from the socket server accumulates here across Hears calls until a test
        /// clears it, so a later Hears can match text that arrived earlier.
        /// </summary>
        readonly StringBuilder Lines = new StringBuilder();
        /// <summary>
        /// One connection to port 8112, opened by Hears on first use and reused after that.
        /// </summary>
        TcpClient Client;

        public void Dispose()
        {
            if (Client != null) Client.Close();
            Programs.StopAllIn(Dir);
            Directory.Delete(Dir, true);
        }

        string Db(string Name, string Sql)
        {
            // Runs a scalar query on DataBase/<Name>.mdb in the copy and returns the result as
            // invariant-culture text, e.g. "3.25".
            return StorageTests.Query(Path.Combine(Dir, "DataBase", Name + ".mdb"), Sql);
        }

        // Reads the socket server's lines until one holds the text.
        bool Hears(string Text, int Seconds)
        {
            // Each attempt does a single read of at most 4096 bytes and then searches the whole of
            // Lines, so text split across reads is still found.
            return Programs.WaitFor(() =>
            {
                // If the constructor throws because the engine is not listening yet, Client stays
                // null and the next attempt tries again.
                Client = Client ?? new TcpClient("127.0.0.1", 8112);
                Client.ReceiveTimeout = 5000;
                byte[] Buffer = new byte[4096];
                Lines.Append(Encoding.ASCII.GetString(Buffer, 0, Client.GetStream().Read(Buffer, 0, Buffer.Length)));
                return Lines.ToString().Contains(Text);
            }, Seconds);
        }

        void StartEngine(string Config, string Map, string DeviceArgs, string Preload = null)
        {
            File.WriteAllText(Path.Combine(Dir, "Config.set"), Config);
            File.WriteAllText(Path.Combine(Dir, "map.json"), Map);
            // The device script gets the map path and DeviceArgs, e.g. "--tcp 1000" or "--serial
            // <dir>/ttyB", and runs in the copy.
            Programs.Start("python3", Path.Combine(Programs.Stubs, "jbus_device.py") + " " + Path.Combine(Dir, "map.json") + " " + DeviceArgs, Dir);
            ProcessStartInfo Info = new ProcessStartInfo("mono", Path.Combine(Dir, "SolarMonConsole.exe")) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            // MONO_IOMAP=all makes Mono map Windows-style paths, with backslashes and any letter
            // case, onto the file system.
            Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // LD_PRELOAD is set for the engine process only, and only when a library is given; the
            // serial tests pass libfakemodem.so.
            if (Preload != null) Info.EnvironmentVariables["LD_PRELOAD"] = Preload;
            Process Engine = Process.Start(Info);
            // Standard output is redirected and drained by an empty handler, so the engine does
            // not block on a full pipe.
            Engine.OutputDataReceived += (s, e) => { };
            Engine.BeginOutputReadLine();
        }

        [Fact]
        public void PollsLiveInvertersIntoTheirDatabasesAndSkipsTheSilentOne()
        {
            // Saved lifetime totals: the silent inverter's is kept however far it is above 32767.
            string Totals = Path.Combine(Dir, "TempTotalOutputPower.set");
            // One saved total per line: 0 for Inv1 and 70000 for Inv2, a value that does not fit a
            // signed 16-bit word.
            File.WriteAllText(Totals, "0\r\n70000\r\n");
            // The map holds only slave 1, so Inv2 at address 2 never gets an answer.
            StartEngine("2,0,0,10 sec.,0.637,5,NT,False,30,0,0.0016,Plant,False,5\r\nInv1,5,RJ45,127.0.0.1,1,0\r\nInv2,5,RJ45,127.0.0.1,2,0\r\n",
                "{\"1\": {\"0xC020\": 325, \"0xC026\": 600, \"0xC032\": 1234}}", "--tcp 1000");
            // Waits for Inv1's first reading, the 325 in register 0xC020.
            Assert.True(Hears("1,Measure1Data,325&", 60), Lines.ToString());
            // The silent Inv2 gets one '101,H' event, and Inv1's 325 is stored divided by 100, as
            // 3.25.
            Assert.True(Programs.WaitFor(() => Db("Event", "select count(*) from AllEvent where MachineName = 'Inv2' and EventIndex = '101,H'") == "1"
                && Db("Machine0", "select max(OutputPower) from Machine0") == "3.25", 60));
            Assert.Equal("1", Db("Event", "select count(*) from AllEvent where MachineName = 'Inv1' and EventIndex = '100,H'"));
            // Machine1 belongs to Inv2, which never stored any output power above zero.
            Assert.Equal("0", Db("Machine1", "select count(*) from Machine1 where OutputPower > 0"));
            // M1 is the first machine's CSV folder; its daily file is named by the date as
            // yyyyMMdd.
            Assert.True(File.Exists(Path.Combine(Dir, "CSVData", "M1", "Daily", DateTime.Now.ToString("yyyyMMdd") + ".csv")));
            // Config.set leaves the web page off: nothing listens on port 80.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 80));

            // A settings reload keeps the saved totals, so the next save keeps the silent one's.
            using (TcpClient Settings = new TcpClient("127.0.0.1", 8112))
                Settings.GetStream().Write(Encoding.ASCII.GetBytes("General Setting Change"), 0, 22);
            // The loop's increment clears Lines, so each pass waits for a new Measure2Data line;
            // after two polls since the reload the totals file has been saved again.
            for (int Polls = 0; Polls < 2; Polls++, Lines.Clear())
                Assert.True(Hears("1,Measure2Data", 60), Lines.ToString());
            // Inv1's total is now the 1234 from 0xC032, and Inv2's 70000 is written back whole.
            Assert.Equal(new[] { "1234", "70000" }, File.ReadAllLines(Totals));
        }

        [Fact]
        public void SensorsAlarmMailSmsWebPageAndSettingsReload()
        {
            // Inv1 plus a temperature sensor at slave 4 and a sunlight sensor at slave 5; the
            // field after NT is True, so the web page is on.
            StartEngine("1,1,1,10 sec.,0.637,5,NT,True,30,0,0.0016,Plant,False,5\r\nInv1,5,RJ45,127.0.0.1,1,0\r\nTemp1,0,RJ45,127.0.0.1,4,0\r\nSun1,0,RJ45,127.0.0.1,5,0\r\n",
                "{\"1\": {\"0xC000\": 1, \"0xC020\": 325, \"0xC032\": 1234}, \"4\": {\"0x19\": 65526}, \"5\": {\"0x26\": 1, \"0x27\": 10}}", "--tcp 1000");

            // Sunlight is the double word at 0x26 and 0x27, 1 * 65536 + 10 = 65546; temperature
            // 65526 read as signed 16-bit is 65526 - 65536 = -10.
            Assert.True(Hears("3,IllData,65546", 60), Lines.ToString());
            Assert.Contains("2,TempData,-10", Lines.ToString());
            Assert.True(Programs.WaitFor(() => Db("Temper0", "select max(Temperature) from Temper0") == "-10" && Db("Ill0", "select max(Illumination) from Ill0") == "65546", 30), "sensor rows");
            // Register 0xC000 set to 1 raises alarm 0, logged once as '0,H'.
            Assert.Equal("1", Db("Event", "select count(*) from AllEvent where EventType = 'Alarm' and EventIndex = '0,H'"));

            string Page = new WebClient().DownloadString("http://127.0.0.1/");
            foreach (string Shown in new[] { "Inv1", "3.25", "1234", "786.06", "6170.00 NT", "Temp1", "-10", "Sun1", "65546" })
                Assert.Contains(Shown, Page);

            // Alerts are off in the shipped AESetting.set; a client's "SMS Setting Change" makes
            // the engine read the file again, now with mail and SMS on for alarm 0.
            string Mail = Path.Combine(Dir, "MailTo.log"), Sms = Path.Combine(Dir, "SMSTo.log");
            // Neither log exists yet, so anything found in them later was written after the
            // reload.
            Assert.False(File.Exists(Mail) || File.Exists(Sms));
            string AESetting = Path.Combine(Dir, "AESetting.set");
            string[] Alerts = File.ReadAllLines(AESetting);
            Alerts[3] = "True,Voltage Over";
            Alerts[48] = "True,Voltage Over";
            File.WriteAllLines(AESetting, Alerts);
            using (TcpClient Settings = new TcpClient("127.0.0.1", 8112))
                Settings.GetStream().Write(Encoding.ASCII.GetBytes("SMS Setting Change"), 0, 18);
            // The pause lets the reload finish before the map change clears the alarm, so the
            // recovery is handled with alerts already on.
            System.Threading.Thread.Sleep(2000);
            // The new map no longer sets 0xC000, so alarm 0 clears and is logged once as '0,R',
            // and the temperature becomes 30.
            File.WriteAllText(Path.Combine(Dir, "map.json"), "{\"1\": {\"0xC020\": 325}, \"4\": {\"0x19\": 30}, \"5\": {\"0x27\": 10}}");
            Assert.True(Programs.WaitFor(() => Db("Event", "select count(*) from AllEvent where EventIndex = '0,R'") == "1", 40), "alarm cleared");
            // The mail log and the SMS log must each hold these exact argument strings for the
            // Inv1 recovery.
            Assert.True(Programs.WaitFor(() => File.ReadAllText(Mail).Contains("SolarMon solarmon@localhost password localhost 25 admin@localhost Admin localhost Inv1 Voltage Over Recovery")
                && File.ReadAllText(Sms).Contains("2 account password Inv1_Voltage_Over_Recovery 0900000000"), 20), "alarm mail and SMS");

            // A client asks for a reload after the device list changed: the sunlight sensor goes.
            File.WriteAllText(Path.Combine(Dir, "Config.set"), "1,1,0,10 sec.,0.637,5,NT,True,30,0,0.0016,Plant,False,5\r\nInv1,5,RJ45,127.0.0.1,1,0\r\nTemp1,0,RJ45,127.0.0.1,4,0\r\n");
            using (TcpClient Settings = new TcpClient("127.0.0.1", 8112))
                Settings.GetStream().Write(Encoding.ASCII.GetBytes("General Setting Change"), 0, 22);
            // The temperature 30 from the rewritten map must be heard after the reload.
            Assert.True(Hears("2,TempData,30", 40), "after reload");
            Lines.Clear();
            // With Lines cleared, a new inverter poll and a new temperature reading show a full
            // cycle, and no IllData line may appear in it.
            Assert.True(Hears("1,Measure2Data", 30) && Hears("2,TempData", 30));
            Assert.DoesNotContain("IllData", Lines.ToString());
        }

        // The device stand-in on one end of a pseudo-terminal pair, the engine on the other.
        Process SerialPair(string EngineEnd)
        {
            // socat joins two raw pseudo-terminals with echo off: EngineEnd for the engine and
            // <dir>/ttyB for the device script.
            Process Pair = Process.Start("socat", "pty,raw,echo=0,link=" + EngineEnd + " pty,raw,echo=0,link=" + Dir + "/ttyB");
            // Waits until socat has made the device-side link before anything opens it.
            Assert.True(Programs.WaitFor(() => File.Exists(Dir + "/ttyB"), 10));
            return Pair;
        }

        // TERM lets socat remove its links.
        static void StopPair(Process Pair)
        {
            Process.Start("kill", "-TERM " + Pair.Id).WaitForExit();
            // Waits at most 5 s; the test goes on even if socat has not exited by then.
            Pair.WaitForExit(5000);
        }

        [Fact]
        public void SerialLinkThroughPseudoTerminal()
        {
            // Both devices share the one engine end ttyA, and the script answers for slaves 1 and
            // 4 on ttyB.
            Process Pair = SerialPair(Dir + "/ttyA");
            StartEngine("1,1,0,10 sec.,0.637,5,NT,False,30,0,0.0016,Plant,False,5\r\nInv1,5,RS-232/485," + Dir + "/ttyA,1,0\r\nTemp1,0,RS-232/485," + Dir + "/ttyA,4,0\r\n",
                "{\"1\": {\"0xC020\": 777}, \"4\": {\"0x19\": 21}}", "--serial " + Dir + "/ttyB", Path.Combine(Dir, "libfakemodem.so"));
            // The finally block stops socat even when an assertion fails.
            try
            {
                Assert.True(Hears("1,Measure1Data,777&", 40), Lines.ToString());
                Assert.True(Hears("2,TempData,21", 20));
            }
            finally
            {
                StopPair(Pair);
            }
        }

        [Fact]
        public void UsbLinkThroughItsConverter()
        {
            // USBCLASS(0, 1) opens the first USB serial converter, /dev/ttyUSB0.
            Assert.False(File.Exists("/dev/ttyUSB0"));
            // The engine end is linked at /dev/ttyUSB0, so the test needs write access to /dev and
            // no such device present.
            Process Pair = SerialPair("/dev/ttyUSB0");
            StartEngine("1,0,0,10 sec.,0.637,5,NT,False,30,0,0.0016,Plant,False,5\r\nInv1,5,USB,0,1,0\r\n",
                "{\"1\": {\"0xC020\": 555}}", "--serial " + Dir + "/ttyB", Path.Combine(Dir, "libfakemodem.so"));
            try
            {
                Assert.True(Hears("1,Measure1Data,555&", 40), Lines.ToString());
            }
            finally
            {
                StopPair(Pair);
            }
        }
    }
}

/*
 * Runs SMUpdate.exe as a separate process in a copied install folder and checks its Uplog, its
 * files and the programs it restarts. Each instance sets the installed version to 1.0.0 and points
 * the update URL in SMUpdate.exe.config at a random local port. Serve then starts the Python
 * update server on that port, with a site folder beside the copy holding the new version, a new
 * file and CloudData.mdb. SolarMonService runs under mono-service with a lock file holding its
 * pid, which ServicePid reads, and SolarUI processes are found through their /proc command lines.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Tests;
using Xunit;

namespace SMUpdate.Tests
{
    /// <summary>
    /// SMUpdate.exe run as a user does, in a copy of the install folder, against the update server
    /// stand-in on this machine, with the real SolarMonService (mono-service) and SolarUI.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        readonly string Dir = Programs.CopyInstall();
        /// <summary>
        /// One random port in 20000-29999, used by both the config and the server.
        /// </summary>
        readonly int Port = new Random().Next(20000, 30000);
        Process Server;

        public UpdateTests()
        {
            File.WriteAllText(Path.Combine(Dir, "Version.imy"), "1.0.0");
            string Config = Path.Combine(Dir, "SMUpdate.exe.config");
            // Only this exact URL text is replaced, so the shipped config must hold it as written.
            File.WriteAllText(Config, File.ReadAllText(Config).Replace("http://updates.example/solarupdate", "http://127.0.0.1:" + Port + "/solarupdate"));
        }

        public void Dispose()
        {
            Programs.StopAllIn(Dir);
            Programs.Stop(Server);
            Directory.Delete(Dir, true);
            // The site folder exists only for tests that called Serve.
            if (Directory.Exists(Dir + "-site")) Directory.Delete(Dir + "-site", true);
        }

        void Serve(string Version, bool Self)
        {
            Directory.CreateDirectory(Dir + "-site/new");
            File.WriteAllText(Dir + "-site/new/Version.imy", Version);
            File.WriteAllText(Dir + "-site/new/NewFile.txt", "new");
            // The served CloudData.mdb is a copy of the installed one, so a download can be
            // compared byte for byte.
            File.Copy(Path.Combine(Dir, "DataBase", "CloudData.mdb"), Dir + "-site/CloudData.mdb");
            // The server gets the site folder, the version to offer, the folder of new files, the
            // CloudData file and the port, plus --self with the copy folder only when Self is
            // true.
            Server = Programs.Start("python3", Path.Combine(Programs.Stubs, "update_server.py") + " " + Dir + "-site " + Version + " " + Dir + "-site/new " +
                Dir + "-site/CloudData.mdb --port " + Port + (Self ? " --self " + Dir : ""), Dir);
            // The server counts as ready once a connection to the port succeeds.
            Assert.True(Programs.WaitFor(() => { new TcpClient("127.0.0.1", Port).Close(); return true; }, 20));
        }

        string Log(string Folder = null)
        {
            return File.ReadAllText(Path.Combine(Folder ?? Dir, "Uplog"));
        }

        int ServicePid()
        {
            return int.Parse(File.ReadAllText(Path.Combine(Dir, "SolarMonService.lock")).Trim());
        }

        int[] UI()
        {
            // Matches processes in the copy whose /proc cmdline holds SolarUI.exe; cmdline is
            // NUL-separated, and Contains still finds the name.
            return Programs.RunningIn(Dir).Where(Id => File.ReadAllText("/proc/" + Id + "/cmdline").Contains("SolarUI.exe")).ToArray();
        }

        // SolarMonService under mono-service and SolarUI, as on a plant PC.
        void StartServiceAndUI()
        {
            Programs.Start("mono-service", "-l:" + Dir + "/SolarMonService.lock -d:" + Dir + " SolarMonService.exe", Dir);
            Programs.Start("mono", Path.Combine(Dir, "SolarUI.exe"), Dir);
            // ServicePid throws while the lock file is missing or empty, so this waits until it
            // holds a pid and exactly one SolarUI runs.
            Assert.True(Programs.WaitFor(() => ServicePid() > 0 && UI().Length == 1, 30));
        }

        void AssertServiceAndUIRestarted(int OldService, int OldUI)
        {
            // A restart must give the service a new pid, and GetProcessById throws if that pid is
            // not running.
            Assert.NotEqual(OldService, ServicePid());
            Process.GetProcessById(ServicePid());
            // The UI must be back as a single process with a pid different from the old one.
            Assert.True(Programs.WaitFor(() => UI().Length == 1 && UI()[0] != OldUI, 20));
        }

        [Fact]
        public void NewerVersionIsDownloadedCopiedAndProgramsRestarted()
        {
            Serve("1.0.1", false);
            // With the web page on, the stopped service must still end for the copy to go on.
            string Config = Path.Combine(Dir, "Config.set");
            // Sets the field after NT in Config.set to True, which turns the web page on.
            File.WriteAllText(Config, File.ReadAllText(Config).Replace(",NT,False,", ",NT,True,"));
            StartServiceAndUI();
            int OldService = ServicePid(), OldUI = UI()[0];
            Programs.Start("mono", "SMUpdate.exe", Dir);
            // Waits up to 120 s for this log line; the assertion message shows the whole Uplog or
            // notes that it is missing.
            Assert.True(Programs.WaitFor(() => Log().Contains("回到最初"), 120), File.Exists(Path.Combine(Dir, "Uplog")) ? Log() : "no Uplog");
            // The version file now holds the served 1.0.1, and the new file has been copied in.
            Assert.Equal("1.0.1", File.ReadAllText(Path.Combine(Dir, "Version.imy")));
            Assert.True(File.Exists(Path.Combine(Dir, "NewFile.txt")));
            AssertServiceAndUIRestarted(OldService, OldUI);
        }

        // An update server that offers 1.0.1 and then ends the archive after 10 of its 1000 bytes.
        void ServeTruncatedArchive(TcpListener Listener)
        {
            while (true)
            {
                using (Socket Client = Listener.AcceptSocket())
                {
                    byte[] Request = new byte[4096];
                    string Line = System.Text.Encoding.ASCII.GetString(Request, 0, Client.Receive(Request));
                    // A request path ending in .zip gets the 10-byte body; any other path gets the
                    // version text.
                    string Body = Line.Split(' ')[1].EndsWith(".zip") ? "PK34567890" : "1.0.1";
                    // The version reply's length, 5, matches its body, and the archive's 1000 does
                    // not.
                    int Length = Body == "1.0.1" ? 5 : 1000;
                    Client.Send(System.Text.Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + Length + "\r\nConnection: close\r\n\r\n" + Body));
                }
            }
        }

        [Fact]
        public void CutDownloadOrUnreadableArchiveIsNoUpdate()
        {
            // UnZip returns false for an archive file that does not exist.
            Assert.False(new UnZipClass().UnZip(Path.Combine(Dir, "missing.zip"), Path.Combine(Dir, "Update")));
            TcpListener Listener = new TcpListener(System.Net.IPAddress.Loopback, Port);
            Listener.Start();
            // The thread is a background one, so it cannot keep the test process alive; once
            // Listener.Stop makes AcceptSocket throw, the catch ends it quietly.
            new System.Threading.Thread(() => { try { ServeTruncatedArchive(Listener); } catch { } }) { IsBackground = true }.Start();
            try
            {
                Programs.Start("mono", "SMUpdate.exe", Dir);
                Assert.True(Programs.WaitFor(() => Log().Contains("Download Fail"), 60), File.Exists(Path.Combine(Dir, "Uplog")) ? Log() : "no Uplog");
                // The short download stops the run before unzipping, and the version stays 1.0.0.
                Assert.DoesNotContain("Zip Done", Log());
                Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(Dir, "Version.imy")));
            }
            finally
            {
                Listener.Stop();
            }
        }

        [Fact]
        public void ResetRestartsServiceAndUI()
        {
            StartServiceAndUI();
            int OldService = ServicePid(), OldUI = UI()[0];
            // No update server is started for the reset run.
            Programs.Start("mono", "SMUpdate.exe reset", Dir);
            Assert.True(Programs.WaitFor(() => Log().Contains("從新啟動結束"), 120), File.Exists(Path.Combine(Dir, "Uplog")) ? Log() : "no Uplog");
            AssertServiceAndUIRestarted(OldService, OldUI);
        }

        [Fact]
        public void MissingCloudDataIsDownloadedFirst()
        {
            Serve("1.0.0", false);
            string CloudData = Path.Combine(Dir, "DataBase", "CloudData.mdb");
            // Deleting the installed CloudData.mdb makes SMUpdate fetch it from the server.
            File.Delete(CloudData);
            Programs.Start("mono", "SMUpdate.exe", Dir);
            Assert.True(Programs.WaitFor(() => Log().Contains("CloudData.mdb 複製成功"), 60));
            Assert.Equal(File.ReadAllBytes(Dir + "-site/CloudData.mdb"), File.ReadAllBytes(CloudData));
            // The file ends up in DataBase, and no copy is left in the program folder.
            Assert.False(File.Exists(Path.Combine(Dir, "CloudData.mdb")));
        }

        [Fact]
        public void UpdaterInUpdateFolderKillsTheOldOneAndReplacesIt()
        {
            string Update = Path.Combine(Dir, "Update");
            Directory.CreateDirectory(Update);
            // Copies SMUpdate.exe, its config and every .dll and .so, so the copy in Update can
            // run on its own.
            foreach (string Name in Directory.GetFiles(Dir).Where(f => Path.GetFileName(f).StartsWith("SMUpdate.exe") || f.EndsWith(".dll") || f.EndsWith(".so")))
                File.Copy(Name, Path.Combine(Update, Path.GetFileName(Name)));
            // The program folder's SMUpdate.exe is replaced with text, so the later byte
            // comparison shows whether it was overwritten.
            File.WriteAllText(Path.Combine(Dir, "SMUpdate.exe"), "old");
            // The pid of a sleep process is passed as "pid<id>", and the test expects SMUpdate to
            // end that process.
            Process Old = Process.Start("sleep", "300");
            Programs.Start("mono", "SMUpdate.exe pid" + Old.Id, Update);
            // The copy in Update writes to Update/Uplog.
            Assert.True(Programs.WaitFor(() => Log(Update).Contains("啟動Update 成功"), 60));
            Assert.True(Old.HasExited);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Update, "SMUpdate.exe")), File.ReadAllBytes(Path.Combine(Dir, "SMUpdate.exe")));
            // Afterwards a run in the program folder writes to the program folder's Uplog.
            Assert.True(Programs.WaitFor(() => Log().Contains("一般更新"), 30));
        }

        [Fact]
        public void InstallAndUninstallLogTheirResult()
        {
            // Each run gets up to 30 s to exit.
            Programs.Start("mono", "SMUpdate.exe install", Dir).WaitForExit(30000);
            Programs.Start("mono", "SMUpdate.exe uninstall", Dir).WaitForExit(30000);
            // SMUpdate holds no service installer: installing succeeds, and no service of that
            // name exists to uninstall.
            Assert.Contains("安裝ervice 成功", Log());
            Assert.Contains("卸載service 失敗", Log());
        }

        [Fact]
        public void TestFileTurnsTheWindowRed()
        {
            // The test file goes in Application.StartupPath, the folder of the running executable.
            string Test = Path.Combine(Application.StartupPath, "test");
            File.WriteAllText(Test, "");
            try
            {
                Form1 Window = new Form1(new string[0]);
                // TestMode is static, so the finally block resets it for later tests.
                Assert.True(Form1.TestMode);
                Assert.Equal(Color.Red, Window.BackColor);
            }
            finally
            {
                File.Delete(Test);
                Form1.TestMode = false;
            }
        }
    }
}

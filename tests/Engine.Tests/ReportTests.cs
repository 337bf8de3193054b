using System;
using System.IO;
using System.Reflection;
using DataOBJ;
using SolarMonConsole;
using Tests;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// The report exports run at set times of day; here they are called through the engine's own
    /// methods, on an engine set up from the shipped files beside the test assembly.
    /// </summary>
    public class ReportTests
    {
        static object Call(object Target, string Method, params object[] Args)
        {
            return Target.GetType().GetMethod(Method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Target, Args);
        }

        static T Field<T>(object Target, string Name)
        {
            return (T)Target.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Target);
        }

        static void Ship(string Name)
        {
            File.Copy(Path.Combine(Programs.Install, Name), Path.Combine(Programs.Here, Name), true);
        }

        [Fact]
        public void HourMonthAndYearReportsPerMachineAndAll()
        {
            StorageTests.FreshDataBase();
            File.Copy(Path.Combine(Programs.Install, "DataBase", "Lan.mdb"), Path.Combine(Programs.Here, "DataBase", "Lan.mdb"));
            foreach (string Name in new[] { "Config.set", "AESetting.set", "TempTotalOutputPower.set", "BaseCSVE.csv", "BaseCSVC.csv" })
                Ship(Name);
            string Csv = Path.Combine(Programs.Here, "CSVData");
            if (Directory.Exists(Csv)) Directory.Delete(Csv, true);
            Directory.CreateDirectory(Path.Combine(Csv, "Congf"));

            MainThread Engine = new MainThread();
            Call(Engine, "Init");
            InverterDataType Inverter = Field<InverterDataType[]>(Engine, "MachineData")[0];
            DateTime Today = DateTime.Today;
            float[] Raw = new float[34];
            // The first hour's lifetime total reads 0, as a new inverter's does.
            Raw[0] = 400; Raw[11] = 300;
            for (int Hour = 8; Hour <= 11; Hour++)
            {
                Inverter.ReceiveToData(Raw);
                foreach (DateTime Time in new[] { Today.AddHours(Hour).AddMinutes(-30), Today.AddHours(Hour) })
                {
                    // As each store does: the reading, then the per-reading CSV rows.
                    Inverter.AddToBank(Time);
                    Call(Engine, "ExportCSVRowData", 0, Time);
                    Call(Engine, "ExportCSVAllRowData", 1, Time);
                }
                Raw[18] += 100;
            }
            // Every store adds its row to the daily CSV, and the first non-zero total (100) is
            // the yield baseline.
            string[] Daily = File.ReadAllLines(Path.Combine(Csv, "M1", "Daily", DateTime.Now.ToString("yyyyMMdd") + ".csv"));
            Assert.Equal(8, Daily.Length - 1);
            double Yield = (300 - 100) / (Field<int[]>(Engine, "MachinekWArray")[0] / 1000d);
            Assert.Equal("\"" + Yield + "\"", Daily[8].Split(',')[23]);

            DateTime Now = DateTime.Now;
            Call(Engine, "ExportCSVHour", 0, Now);
            Call(Engine, "ExportCSVMonth", 0, Now);
            Call(Engine, "ExportCSVYear", 0, Now);
            Call(Engine, "ExportCSVAllHour", 1, Now);
            Call(Engine, "ExportCSVAllMonth", 1, Now);
            Call(Engine, "ExportCSVAllYear", 1, Now);

            string[] Hourly = File.ReadAllLines(Path.Combine(Csv, "M1", "DailyHour", Now.ToString("yyyyMMdd") + ".csv"));
            Assert.Equal(4, Hourly.Length - 1);
            Assert.Contains("\"4\"", Hourly[1]);
            // A day whose first total is 0 has no yield: the N/A cell keeps the row's 30 columns.
            Assert.Equal(31, Hourly[1].Split(',').Length);
            Assert.Equal("\"N/A\"", Hourly[4].Split(',')[23]);
            // From a first total of 50, each hour's yield comes from its own total.
            StorageTests.Query(Path.Combine(Programs.Here, "DataBase", "Machine0.mdb"), "update Machine0H set TotalOutputPower = 50 where TotalOutputPower = 0");
            Call(Engine, "ExportCSVHour", 0, Now);
            Hourly = File.ReadAllLines(Path.Combine(Csv, "M1", "DailyHour", Now.ToString("yyyyMMdd") + ".csv"));
            Assert.Equal("\"" + (200 - 50) / (Field<int[]>(Engine, "MachinekWArray")[0] / 1000d) + "\"", Hourly[3].Split(',')[23]);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(Csv, "M1", "Month", Now.ToString("yyyyMM") + ".csv")).Length);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(Csv, "M1", "Year", Now.ToString("yyyy") + ".csv")).Length);
            Assert.True(File.ReadAllLines(Path.Combine(Csv, "All", "DailyHour", Now.ToString("yyyyMMdd") + ".csv")).Length > 1);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(Csv, "All", "Month", Now.ToString("yyyyMM") + ".csv")).Length);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(Csv, "All", "Year", Now.ToString("yyyy") + ".csv")).Length);
        }
    }
}

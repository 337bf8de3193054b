/*
 * Checks what InverterDataType and TotalMachineDataType write into the engine's database files
 * beside the test assembly: scaled readings, the five-minute average table, event rows, and the
 * retention and reduce steps. FreshDataBase resets the DataBase folder from the install folder's
 * BaseData.mdb and Event.mdb, and Query reads single values back through Mono.Data.Sqlite.
 * Machine0.mdb and TotalPower.mdb are not copied; they are queried after the classes have stored
 * to them.
 */
using System;
using System.IO;
using DataOBJ;
using Mono.Data.Sqlite;
using Tests;
using Xunit;

namespace Engine.Tests
{
    public class StorageTests
    {
        static readonly string Here = Programs.Here;

        // The engine's databases beside the test assembly, fresh from the shipped templates.
        internal static void FreshDataBase()
        {
            string Dir = Path.Combine(Here, "DataBase");
            // Deleting the folder first also removes the machine and total files left by earlier
            // tests.
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            Directory.CreateDirectory(Dir);
            foreach (string Name in new[] { "BaseData.mdb", "Event.mdb" })
                File.Copy(Path.Combine(Programs.Install, "DataBase", Name), Path.Combine(Dir, Name));
        }

        internal static string Query(string File, string Sql)
        {
            using (SqliteConnection Conn = new SqliteConnection("Data Source=" + File))
            {
                Conn.Open();
                // The invariant culture keeps a dot as the decimal separator, as in "3.25".
                return Convert.ToString(new SqliteCommand(Sql, Conn).ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        [Fact]
        public void InverterReadingsAreStoredScaledWithFiveMinuteAverageAndEvents()
        {
            FreshDataBase();
            // Machine 0 stores to Machine0.mdb and its Machine0 tables.
            InverterDataType Inverter = new InverterDataType(0, 0);
            float[] Raw = new float[34];
            // Raw[6] = 600 is stored as ACFrequency 60, and the total's high word 1 in Raw[17] and
            // low word 100 in Raw[18] combine to 1 * 65536 + 100 = 65636.
            Raw[0] = 300; Raw[6] = 600; Raw[11] = 250; Raw[17] = 1; Raw[18] = 100;
            Inverter.ReceiveToData(Raw);
            // Stores at 10:03, 10:04:50 and 10:05 give three rows.
            Inverter.AddToBank(new DateTime(2026, 1, 2, 10, 3, 0));
            Raw[0] = 500;
            Inverter.ReceiveToData(Raw);
            Inverter.AddToBank(new DateTime(2026, 1, 2, 10, 4, 50));
            Inverter.AddToBank(new DateTime(2026, 1, 2, 10, 5, 0));
            // The event's index and state are stored together as '100,H'.
            Inverter.AddEventToBank("Status", "Inv1", 100, "H");

            string Db = Path.Combine(Here, "DataBase", "Machine0.mdb");
            Assert.Equal("3", Query(Db, "select count(*) from Machine0"));
            Assert.Equal("60", Query(Db, "select ACFrequency from Machine0 limit 1"));
            Assert.Equal("65636", Query(Db, "select TotalOutputPower from Machine0 limit 1"));
            // The 10:05 row averages 10:00-10:04 only.
            Assert.Equal("2026/01/02 10:00:00", Query(Db, "select Date from Machine0M"));
            // Output powers 300 and 500 are stored as 3 and 5, and their mean is 4.
            Assert.Equal("4", Query(Db, "select OutputPower from Machine0M"));
            Assert.Equal("100,H", Query(Path.Combine(Here, "DataBase", "Event.mdb"), "select EventIndex from AllEvent where MachineName = 'Inv1'"));
        }

        [Fact]
        public void RetentionDropsOldRowsAndReduceTrimsAndCompactsTheFile()
        {
            FreshDataBase();
            InverterDataType Inverter = new InverterDataType(0, 0);
            float[] Raw = new float[34];
            Raw[0] = 100;
            Inverter.ReceiveToData(Raw);
            DateTime Today = DateTime.Today.AddHours(12);
            foreach (int DaysAgo in new[] { 90, 70, 40, 10, 0 })
                Inverter.AddToBank(Today.AddDays(-DaysAgo).AddSeconds(1));
            string Db = Path.Combine(Here, "DataBase", "Machine0.mdb");

            // Keeping 60 days removes the 90- and 70-day rows and leaves 3.
            Inverter.ClearDBData("60");
            Assert.Equal("3", Query(Db, "select count(*) from Machine0"));
            // The plant totals' retention opens its own connection too.
            TotalMachineDataType Total = new TotalMachineDataType(0, 3);
            Total.AddToBank(Today.AddDays(-90));
            // A plant total 90 days old is removed by the same 60-day retention.
            Total.ClearDBData("60");
            Assert.Equal("0", Query(Path.Combine(Here, "DataBase", "TotalPower.mdb"), "select count(*) from TotalPower"));

            // The oldest day is 40 days ago: rows before one month after it go.
            Inverter.ReduseDBData(Db);
            // Only the 40-day row goes, which leaves the 10-day row and today's row.
            Assert.Equal("2", Query(Db, "select count(*) from Machine0"));
            // No TEMP.mdb is left behind, and a freelist_count of zero shows the file was
            // compacted.
            Assert.False(File.Exists(Path.Combine(Here, "DataBase", "TEMP.mdb")));
            Assert.Equal("0", Query(Db, "select freelist_count from pragma_freelist_count"));
        }
    }
}

/*
 * Stores readings for one inverter ID in the Access tables InverterData, InverterDataH and
 * EventData over Jet OLE DB, and keeps running hourly totals in memory. Each SaveDataMin call
 * inserts one row and folds its readings into SaveSumData. SaveHData later writes those totals as
 * a single hourly row and resets them only after its insert succeeds. FirstStartFix, which acts
 * only on its first call per instance, reloads the current hour's totals from stored rows through
 * GetHourData, so a restart in mid-hour keeps what was already summed. DelData and compactAccessDB
 * prune and compact the database, and failed inserts, queries and deletes are logged to the LOG
 * path under StartPath rather than thrown.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using CODE;
using DataOBJ;
using JRO;

namespace SolarMonService
{
    class PrivinixCloudDataBase
    {

        InverterDataType DataCenter;
        /// <summary>
        /// Written into the InverterID column of each minute and hourly row and used to filter
        /// GetHourData; DelData and GetDailyPower do not filter on it.
        /// </summary>
        protected int MyID = 0;
        /// <summary>
        /// Set by the first FirstStartFix call, so later calls do nothing.
        /// </summary>
        bool FirstStartLoad = false;
        /// <summary>
        /// Slots 0 to 17 are running sums of the columns OutputPower through InputPowerB, in insert
        /// order; slot 18 holds the highest TotalOutputPower seen. AddToTotalData, FirstStartFix
        /// and SaveHData all share this array.
        /// </summary>
        public float[] SaveSumData = new float[19];
        /// <summary>
        /// Divisor SaveHData uses to turn the hourly sums into averages.
        /// </summary>
        protected float AVGDenominator = 1;
        protected string StartPath = "";
        public PrivinixCloudDataBase(InverterDataType InInverter,int StoreDBInterval, int InMyID, string InStartPath)
        {
            DataCenter = InInverter;
            // This is integer division: a StoreDBInterval of 60 gives 60, one of 7 gives 514
            // (3600/7 truncated), and 0 throws DivideByZeroException.
            AVGDenominator = 3600 / StoreDBInterval;
            MyID = InMyID;
            StartPath = InStartPath;
        }

        #region[SaveDataMin]

		public bool SaveDataMin(DateTime InTime, float[] InData, OleDbConnection SaveMinDB)
		{
            // When the ACVolPhaseC reading (slot 3) is zero, the ACVolPhaseB reading (slot 2) is
            // stored as zero. This happens before summing, so the hourly total sees the zero too,
            // and the caller's array is changed as well.
            if (InData[3] == 0)
            {
                InData[2] = 0;
            }

            // Summing runs before the insert, so a sample counts toward the hourly sums even when
            // the insert below fails and false is returned.
            AddToTotalData(InData);
            string SqlCmd = "";
            // InData must hold at least 19 values, mapped in order to the columns after LogTime.
            // Each value is sent as a quoted string and LogTime as an Access #date# literal.
            SqlCmd = "Insert Into [InverterData] ([InverterID],[LogTime],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]) ";
            SqlCmd += "Values('" + MyID + "',"
                + "#" + InTime.ToString("yyyy/MM/dd HH:mm:ss") + "#,"
                + "'" + InData[0] + "'"
                + ",'" + InData[1] + "'"
                + ",'" + InData[2] + "'"
                + ",'" + InData[3] + "'"
                + ",'" + InData[4] + "'"
                + ",'" + InData[5] + "'"
                + ",'" + InData[6] + "'"
                + ",'" + InData[7] + "'"
                + ",'" + InData[8] + "'"
                + ",'" + InData[9] + "'"
                + ",'" + InData[10] + "'"
                + ",'" + InData[11] + "'"
                + ",'" + InData[12] + "'"
                + ",'" + InData[13] + "'"
                + ",'" + InData[14] + "'"
                + ",'" + InData[15] + "'"
                + ",'" + InData[16] + "'"
                + ",'" + InData[17] + "'"
                + ",'" + InData[18] + "')";
            // The command runs on the caller's connection, which must already be open; it is not
            // closed here.
            OleDbCommand Comm = new OleDbCommand(SqlCmd, SaveMinDB);
			try
			{
				Comm.ExecuteNonQuery();
			}
			catch (Exception e)
			{

				string ErrorLogPath = StartPath + "\\LOG";
				FileTool.AddWriteFile(ErrorLogPath, "Cloud SaveDataMin Write:" + DateTime.Now.ToShortDateString() + " " +
					DateTime.Now.ToShortTimeString() + " SQLCMD:" + SqlCmd + "\r\n" + e.ToString() + "\r\n");

				return false;
			}
			finally
			{
				Comm.Dispose();
			}

            return true;
		}
        #endregion

        #region[AddToTotalData]

        /// <summary>
        /// Indexes 0 to 17 accumulate, but index 18 keeps a running maximum instead of a sum. For
        /// example, readings 5200, then 5210, then 5205 leave 5210.
        /// </summary>
        private void AddToTotalData(float[] InData)
        {
            for (int i = 0; i <= 17; i++)
            {
                SaveSumData[i] += InData[i];
            }
            SaveSumData[18] = Math.Max(SaveSumData[18], InData[18]);//Max TotalOutputPower
        }
        #endregion

        #region[FirstStart]
		/// <summary>
		/// Rebuilds SaveSumData from rows already in InverterData for the window GetHourData picks,
		/// so the totals survive a restart.
		/// </summary>
		public void FirstStartFix(DateTime Dtime, OleDbConnection DBConnection)
        {
            if (!FirstStartLoad)
            {
                FirstStartLoad = true;

                System.Data.DataSet tempHour = GetHourData(Dtime, DBConnection);
                bool tempSave = false;
                // No tables means the query failed and was logged, and the zero sums are kept. An
                // aggregate query returns one row even with no matches, with each column DBNull,
                // which Convert.ToString turns into an empty string, so an empty hour also keeps
                // the zeros.
                if (tempHour.Tables.Count > 0)
                {
                    for (int i = 0; i < 19; i++)
                    {
                        if (Convert.ToString(tempHour.Tables[0].Rows[0][i]) != "")
                        {
                            tempSave = true;
                            break;
                        }

                    }

                }

                if (tempSave)
                {
                    // Overwrites all 19 slots, including the maximum in slot 18, with the stored
                    // values; column order matches the slot order.
                    for (int i = 0; i <= 18; i++)
                    {
                        SaveSumData[i] = Convert.ToSingle(tempHour.Tables[0].Rows[0][i]);
                    }

                }

                if (tempHour != null)tempHour.Dispose();
            }


        }
        #endregion

		#region[SaveData]
		/// <summary>
		/// Writes the averages of slots 0 to 17 and the maximum in slot 18 into InverterDataH.
		/// Returns false without writing when the highest TotalOutputPower added since the last
		/// reset is not above zero.
		/// </summary>
		public bool SaveHData(DateTime Dtime, OleDbConnection DBConnection)
		{
            if (SaveSumData[18] == 0)
            {
                return false;
            }

            string Values = "";
			for (int i = 0; i < 18; i++)
			{
				// For example, with AVGDenominator 60 and an OutputPower sum of 180000, the value
				// stored is 3000.
				Values += "'"+(SaveSumData[i] / AVGDenominator).ToString()+"',";
			}

            Values += "'" + SaveSumData[18].ToString() + "'";
            string SqlCmd = "";

            SqlCmd = "Insert Into [InverterDataH] ([InverterID],[LogTime],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]) ";
            // The row is stamped with the start of the previous hour: a Dtime of 14:00:10 gives
            // 13:00:00.
            SqlCmd += "Values('" + MyID + "',"
				+"#" + Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:00:00") + "#,"
                + Values
                + ")";
            OleDbCommand Comm = new OleDbCommand(SqlCmd, DBConnection);
			try
			{
				Comm.ExecuteNonQuery();
			}
			catch (Exception e)
			{
                string ErrorLogPath = StartPath + "\\LOG";
                FileTool.AddWriteFile(ErrorLogPath, "Cloud " + "SaveHData:" + DateTime.Now.ToShortDateString() + " " +
					DateTime.Now.ToShortTimeString() + "SqlCmd " + SqlCmd + "\r\n" + e.ToString() + "\r\n" );

				return false;
			}
			finally
			{
				Comm.Dispose();
			}
			//====Clear=== only once the hour is stored, so a failed insert keeps its sums.
			for (int i = 0; i <= 18; i++)
			{
				SaveSumData[i] = 0;
			}

            return true;

		}
		#endregion

		#region [GetData]
		/// <summary>
		/// Returns one row for MyID over a window chosen from Dtime. At minute 0 the window is the
		/// previous hour, so 14:00 gives 12:59:59 to 13:59:59. At any other minute it is the
		/// current hour, so 14:25 gives 13:59:59 to 14:59:59. Between includes both ends.
		/// </summary>
		public DataSet GetHourData(DateTime Dtime, OleDbConnection conn)
		{
			DataSet DB_Data = new DataSet();
			string FromHour = "";
			string ToHour = "";
			if (Dtime.Minute == 0)
			{
				FromHour = Dtime.AddHours(-2).ToString("yyyy/MM/dd HH:59:59");
				ToHour = Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:59:59");
			}
			else
			{
                FromHour = Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:59:59");
				ToHour = Dtime.ToString("yyyy/MM/dd HH:59:59");
			}

			string SqlCmd = "";
            // Eighteen rounded sums followed by the maximum TotalOutputPower, in the same order as
            // the SaveSumData slots, so FirstStartFix can copy them by index.
            SqlCmd = "select ROUND(SUM([OutputPower]),2),ROUND(SUM([ACVolPhaseA]),2),ROUND(SUM([ACVolPhaseB]),2),ROUND(SUM([ACVolPhaseC]),2),ROUND(SUM([ACFrequency]),2),ROUND(SUM([ACOutputCurrentA]),2),ROUND(SUM([ACOutputCurrentB]),2),ROUND(SUM([ACOutputCurrentC]),2),ROUND(SUM([DC1InputVol]),2),ROUND(SUM([DC2InputVol]),2),ROUND(SUM([DC1InputCurrent]),2),ROUND(SUM([DC2InputCurrent]),2),ROUND(SUM([DCBusPositiveVol]),2),ROUND(SUM([DCBusNegativeVol]),2),ROUND(SUM([InternalTemper]),2),ROUND(SUM([HeatSinkTemper]),2),ROUND(SUM([InputPowerA]),2),ROUND(SUM([InputPowerB]),2),MAX([TotalOutputPower])";

			SqlCmd += " From [InverterData] where InverterID = " + MyID
					+ " and (LogTime Between #" + FromHour + "# and #" + ToHour + "#)";

            OleDbDataAdapter oadp = new OleDbDataAdapter(SqlCmd, conn);
			try
			{
				// On failure the error is logged and the DataSet comes back with no tables, which
				// callers detect through Tables.Count.
				oadp.Fill(DB_Data, "MyTableName");
			}
			catch (Exception e)
			{
                string ErrorLogPath = StartPath + "\\LOG";
                FileTool.AddWriteFile(ErrorLogPath, "GetHourData:" + DateTime.Now.ToShortDateString() + " "
                    + DateTime.Now.ToShortTimeString() + "SQLCmd " + SqlCmd 
                    + "\r\n" + e.ToString() + "\r\n");
			}
            finally
            {
                oadp.Dispose();
            }

			return DB_Data;


		}
		#endregion

        #region [Event]
        /// <summary>
        /// Inserts one event row into EventData of CloudData.mdb through its own connection under
        /// the DataDirectory path, not the caller's. The InverterGood column is written only when
        /// HaveGoodInverter is true.
        /// </summary>
        public void AddEventToCloudTable(string EventType,
            string MachineName, 
            int Index, 
            string EventStatus, 
            int MachineID,
            bool HaveGoodInverter,
            int GoodInverterCount)
        {
            Console.WriteLine("AddEventToCloudTable1");
            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + "|DataDirectory|\\DataBase\\" + "CloudData.mdb"))
            {

                string SQL_CMD = "";
                if (HaveGoodInverter)
                {
                    SQL_CMD = "Insert Into [EventData] ([DeviceID],[LogTime],[EventType],[EventIndex],[EventParameter],[InverterGood]) Values(@DeviceID,@date,@EventT,@EventI,@EventP,@InverterG)";
                }
                else
                {
                    SQL_CMD = "Insert Into [EventData] ([DeviceID],[LogTime],[EventType],[EventIndex],[EventParameter]) Values(@DeviceID,@date,@EventT,@EventI,@EventP)";
                }

                Console.WriteLine("AddEventToCloudTable2222");
                try
                {
                    // A failure to open is only written to the console. The ExecuteNonQuery below
                    // then fails, and that error is logged to the LOG file.
                    conn.Open();
                }
                catch (Exception ex)
                {
                    Console.Write("Cloud Event Open Error \r\n" + ex.ToString());
                }

                OleDbCommand comm = new OleDbCommand(SQL_CMD, conn);

                // OLE DB binds parameters by position, not by name, so these Add calls must stay
                // in the same order as the placeholders in SQL_CMD.
                comm.Parameters.Add(new OleDbParameter("@DeviceID", OleDbType.Integer));
                comm.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
                comm.Parameters.Add(new OleDbParameter("@EventT", OleDbType.VarChar));
                comm.Parameters.Add(new OleDbParameter("@EventI", OleDbType.VarChar));
                comm.Parameters.Add(new OleDbParameter("@EventP", OleDbType.VarChar));
                if (HaveGoodInverter)
                {
                    comm.Parameters.Add(new OleDbParameter("@InverterG", OleDbType.Single));
                }

                string MyEventType = "0";
                // Status, Alarm and Error map to 0, 1 and 2. Any other type is reported on the
                // console and stored as 0.
                switch (EventType)
                {
                    case "Status":
                        {
                            MyEventType = "0";
                        }
                        break;
                    case "Alarm":
                        {
                            MyEventType = "1";
                        }
                        break;
                    case "Error":
                        {
                            MyEventType = "2";
                        }
                        break;
                    default:
                        {
                            Console.Write("Error Type");
                        }
                        break;
                }
                Console.WriteLine("AddEventToCloudTable3");
                comm.Parameters["@DeviceID"].Value = MachineID;
                comm.Parameters["@date"].Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                comm.Parameters["@EventT"].Value = MyEventType;
                comm.Parameters["@EventI"].Value = Index.ToString();
                comm.Parameters["@EventP"].Value = EventStatus;
                if (HaveGoodInverter)
                {
                    comm.Parameters["@InverterG"].Value = GoodInverterCount;
                }
                Console.WriteLine("AddEventToCloudTable4");
                try
                {
                    Console.WriteLine("AddEventToCloudTable5");
                    comm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Console.Write(e.ToString());
                    string ErrorLogPath = StartPath + "\\LOG";
                    FileTool.AddWriteFile(ErrorLogPath, "AddEventToCloudTable:" + DateTime.Now.ToShortDateString() + " " +
                        DateTime.Now.ToShortTimeString() + " " + e.ToString() + "\r\n");
                }
                finally
                {
                    //Clear for Jet Error
                    conn.Close();
                    conn.Dispose();
                    comm.Dispose();
                    Console.WriteLine("AddEventToCloudTable6");
                }
            }


        }
        #endregion

        #region [Del*Data]
        /// <summary>
        /// Deletes rows with LogTime before InTime from InverterData, InverterDataH and EventData
        /// for every device, not just MyID. The three deletes run in order inside one try, so a
        /// failure skips the ones after it.
        /// </summary>
        public void DelData(DateTime InTime, OleDbConnection conn)
        {
            string T = InTime.ToString("yyyy/MM/dd HH:mm:ss");
            string SqlCmd = "DELETE From InverterData WHERE [LogTime] < #" + T + "#";
            string SqlCmd2 = "DELETE From InverterDataH WHERE [LogTime] < #" + T + "#";
            string SqlCmd3 = "DELETE From EventData WHERE [LogTime] < #" + T + "#";

            OleDbCommand Comm1 = new OleDbCommand(SqlCmd, conn);
            OleDbCommand Comm2 = new OleDbCommand(SqlCmd2, conn);
            OleDbCommand Comm3 = new OleDbCommand(SqlCmd3, conn);

            try
            {
                Comm1.ExecuteNonQuery(); //InverterData
                Comm2.ExecuteNonQuery(); //InverterDataH
                Comm3.ExecuteNonQuery(); //EventData

            }
            catch (Exception e)
            {
                string ErrorLogPath = StartPath + "\\LOG";
                FileTool.AddWriteFile(ErrorLogPath, "DelData InverterData:" + DateTime.Now.ToShortDateString() + " " +
                    DateTime.Now.ToShortTimeString() + "SQLCmd " + SqlCmd + "\r\n" + e.ToString() + "\r\n");

            }
            finally
            {
                Comm1.Dispose();
                Comm2.Dispose();
                Comm3.Dispose();
            }
        }

        /// <summary>
        /// Compacts the Access file at path by way of a copy. The live file is copied to a copy
        /// file, compacted into a tmp file, and the result is copied back over path. For Cloud.mdb
        /// these are Cloudcopy.mdb and Cloudtmp.mdb.
        /// </summary>
        public bool compactAccessDB(string path)
        {
            if (path == null)
                return false;
            if (path.Equals(""))
                return false;

            // A path without a dot makes LastIndexOf return -1 and Substring throw. This and the
            // File.Copy below are outside the try, so their exceptions reach the caller.
            string tempPath = path.Substring(0, path.LastIndexOf('.')) + "tmp.mdb";
            string copyPath = path.Substring(0, path.LastIndexOf('.')) + "copy.mdb";
            File.Copy(path, copyPath, true);

            string oldPath = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + copyPath;
            // The Engine Type value in this target connection string sets the format of the
            // compacted file.
            string newPath = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + tempPath + ";Jet OLEDB:Engine Type=5";


            try
            {
                JetEngine jet = new JetEngineClass();
                // A temp file left by an earlier failed run would make CompactDatabase fail.
                File.Delete(tempPath);
                jet.CompactDatabase(oldPath, newPath);
                // Temp and copy files are kept when an error occurs, and the next run replaces
                // both.
                File.Copy(tempPath, path, true);
                File.Delete(tempPath);
                File.Delete(copyPath);
                return true;
            }
            catch (Exception e)
            {
                string ErrorLogPath = StartPath + "\\LOG";
                FileTool.AddWriteFile(ErrorLogPath, "compactAccessDB InverterData:" + DateTime.Now.ToShortDateString() + " " +
                    DateTime.Now.ToShortTimeString() + e.ToString() + "\r\n");
                return false;
            }
        }
        #endregion

        #region[GetDailyPower]
        /// <summary>
        /// Returns one row per InverterID with the rise in TotalOutputPower over the calendar day
        /// of InTime, from 00:00:00 to 23:59:59. For example, readings from 1200.5 up to 1235.0
        /// give 34.5. A failed query is logged and leaves the DataSet without tables.
        /// </summary>
        public DataSet GetDailyPower(DateTime InTime, OleDbConnection Conn)
        {
            DataSet DBSet = new DataSet();
            string QueryDate = "SELECT InverterID,Max(TotalOutputPower) - Min(TotalOutputPower) FROM InverterData WHERE LogTime Between #"
                + InTime.ToString("yyyy/MM/dd 00:00:00") + "# And #" + InTime.ToString("yyyy/MM/dd 23:59:59")
                + "# GROUP BY InverterID";

            OleDbDataAdapter oadp = new OleDbDataAdapter(QueryDate, Conn);
            try
            {
                oadp.Fill(DBSet, "MyTableName");
            }
            catch (Exception e)
            {
                string ErrorLogPath = StartPath + "\\LOG";
                FileTool.AddWriteFile(ErrorLogPath, "GetHourData:" + DateTime.Now.ToShortDateString() + " "
                    + DateTime.Now.ToShortTimeString() + "SQLCmd " + QueryDate + "\r\n" + e.ToString() + "\r\n");
            }
            finally
            {
                oadp.Dispose();
            }

            return DBSet;


        }
        #endregion
    }
}

/*
 * Stores illumination readings for one device ID in the Access tables IlluminationData and
 * IlluminationDataH and logs events into EventData, with one value per reading. SaveDataMin
 * inserts each reading and adds it to the running sum SaveSumData. SaveHData divides that sum by
 * AVGDenominator and writes it as one hourly row stamped with the previous hour. FirstStartFix,
 * which acts only on its first call per instance, reloads the sum from stored rows through
 * GetHourData. Failed inserts, queries and deletes are logged to the LOG path under StartPath
 * rather than thrown.
 */
using System;
using System.Data;
using System.Data.OleDb;
using CODE;
using DataOBJ;

namespace SolarMonService
{
    class PrivinixIlluminationDataBase
    {

        IllDataType DataCenter;
        /// <summary>
        /// Written into the DeviceID column of each minute and hourly row and used to filter
        /// GetHourData; DelData does not filter on it.
        /// </summary>
        protected int MyID = 0;
        bool FirstStartLoad = false;
        /// <summary>
        /// Running sum of the readings SaveDataMin adds, or the stored sum FirstStartFix loads;
        /// SaveHData divides it for the hourly row.
        /// </summary>
        public float SaveSumData = 0;
        protected float AVGDenominator = 1;
        protected string StartPath = "";

        public PrivinixIlluminationDataBase(IllDataType InDatacenter, int StoreDBInterval, int InMyID, string InStartPath)
        {
            DataCenter = InDatacenter;
            // This is integer division: an interval of 60 gives 60, one of 7 gives 514, and 0
            // throws DivideByZeroException.
            AVGDenominator = 3600 / StoreDBInterval;
            MyID = InMyID;
            StartPath = InStartPath;
        }

        #region[SaveDataMin]

        public bool SaveDataMin(DateTime InTime, float InData, OleDbConnection SaveMinDB)
        {
            // The reading joins the sum before the insert, so it is counted even when the insert
            // fails and false is returned.
            AddToTotalData(InData);

            string SqlCmd = "";
            SqlCmd = "Insert Into [IlluminationData] ([DeviceID],[LogTime],[Illumination])";
            // The value is sent as a quoted string and LogTime as an Access #date# literal. The
            // connection passed in must already be open.
            SqlCmd += "Values('" + MyID + "',"
                      + "#" + InTime.ToString("yyyy/MM/dd HH:mm:ss") + "#,"
                      + "'" + InData + "')";

            OleDbCommand Comm = new OleDbCommand(SqlCmd, SaveMinDB);
            try
            {
                Comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                string ErrorLogPath = StartPath + "\\LOG";
                FileTool.AddWriteFile(ErrorLogPath, "Cloud SaveDataMin IlluminationDataType Write:" + DateTime.Now.ToShortDateString() + " " +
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

        private void AddToTotalData(float InData)
        {
            SaveSumData += InData;

        }
        #endregion

        #region[FirstStart]
        /// <summary>
        /// Replaces SaveSumData with the sum of rows already stored for the window GetHourData
        /// picks. A failed query leaves no tables, and an empty window gives a DBNull sum that
        /// Convert.ToString turns into an empty string; in both cases the sum is left as it is.
        /// </summary>
        public void FirstStartFix(DateTime Dtime, OleDbConnection DBConnection)
        {
            if (!FirstStartLoad)
            {
                FirstStartLoad = true;
                System.Data.DataSet tempHour = GetHourData(Dtime, DBConnection);
                bool tempSave = false;
                if (tempHour.Tables.Count > 0)
                {
                    if (Convert.ToString(tempHour.Tables[0].Rows[0][0]) != "")
                    {
                        tempSave = true;
                    }

                }


                if (tempSave)
                {
                    SaveSumData = Convert.ToSingle(tempHour.Tables[0].Rows[0][0]);
                }

                if (tempHour != null) tempHour.Dispose();
            }
        }
        #endregion

        #region[SaveData]
		public bool SaveHData(DateTime Dtime, OleDbConnection DBConnection)
        {
            // A zero sum means there is nothing to store, so no row is written and false is
            // returned. Otherwise, with AVGDenominator 60 and a sum of 27000, the value stored is
            // 450.
            if (SaveSumData == 0)
            {
                return false;
            }
            float value = SaveSumData / AVGDenominator;
            string Values = "";
			Values += "'" + value.ToString()+"'";
            string SqlCmd = "";
			SqlCmd = "Insert Into [IlluminationDataH] ([DeviceID],[LogTime],[Illumination]) ";
			// LogTime is the start of the previous hour, so a Dtime of 09:00:30 gives 08:00:00.
			SqlCmd += "Values('" + MyID + "',"
				+ "#" + Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:00:00") + "#," 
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
                FileTool.AddWriteFile(ErrorLogPath, "Cloud Illumination " + "SaveHData:" + DateTime.Now.ToShortDateString() + " " +
                    DateTime.Now.ToShortTimeString() + "SqlCmd " + SqlCmd + "\r\n" + e.ToString() + "\r\n");

				return false;
            }
            finally
            {
                Comm.Dispose();
            }

            return true;

        }
        #endregion

        #region [GetData]
        /// <summary>
        /// Returns one row holding the rounded sum of Illumination for MyID. At minute 0 the window
        /// is the previous hour, so 10:00 gives 08:59:59 to 09:59:59. At any other minute it is the
        /// current hour, so 10:20 gives 09:59:59 to 10:59:59. Both ends are included.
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
            SqlCmd = "select ROUND(SUM([Illumination]),2)";
            SqlCmd += " From [IlluminationData] where DeviceID = " + MyID
                    + " and (LogTime Between #" + FromHour + "# and #" + ToHour + "#)";

            OleDbDataAdapter oadp = new OleDbDataAdapter(SqlCmd, conn);
            try
            {
                oadp.Fill(DB_Data, "MyTableName");
            }
            catch (Exception e)
            {
                string ErrorLogPath = StartPath + "\\LOG";
                FileTool.AddWriteFile(ErrorLogPath, "GetHourData Illumination:" + DateTime.Now.ToShortDateString() + " "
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

        #region [event]
        /// <summary>
        /// Inserts one event row into EventData of CloudData.mdb through its own connection. Unlike
        /// the insert, conn.Open is not inside a try, so a failure to open is thrown to the caller.
        /// </summary>
        public void AddEventToCloudTable(string EventType,
            string MachineName,
            int Index,
            string EventStatus,
            int MachineID)
        {
            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + "|DataDirectory|\\DataBase\\" + "CloudData.mdb"))
            {

                string SQL_CMD = "";
                SQL_CMD = "Insert Into [EventData] ([DeviceID],[LogTime],[EventType],[EventIndex],[EventParameter]) Values(@DeviceID,@date,@EventT,@EventI,@EventP)";

                conn.Open();

                OleDbCommand comm = new OleDbCommand(SQL_CMD, conn);

                // OLE DB binds these parameters by position, so this order must match the
                // placeholders in SQL_CMD.
                comm.Parameters.Add(new OleDbParameter("@DeviceID", OleDbType.Integer));
                comm.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
                comm.Parameters.Add(new OleDbParameter("@EventT", OleDbType.VarChar));
                comm.Parameters.Add(new OleDbParameter("@EventI", OleDbType.VarChar));
                comm.Parameters.Add(new OleDbParameter("@EventP", OleDbType.VarChar));
                string MyEventType = "0";
                // Status, Alarm and Error become 0, 1 and 2. Any other value is reported on the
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
                comm.Parameters["@DeviceID"].Value = MachineID;
                comm.Parameters["@date"].Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                comm.Parameters["@EventT"].Value = MyEventType;
                comm.Parameters["@EventI"].Value = Index.ToString();
                comm.Parameters["@EventP"].Value = EventStatus;

                try
                {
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
                }
            }


        }
        #endregion

        #region[Del*Data]
        /// <summary>
        /// Deletes rows older than InTime from IlluminationData, then IlluminationDataH, for all
        /// devices. If the first delete fails the second is skipped, and the log entry shows the
        /// first statement's text.
        /// </summary>
        public void DelData(DateTime InTime, OleDbConnection conn)
        {
            string T = InTime.ToString("yyyy/MM/dd HH:mm:ss");
            string SqlCmd = "DELETE From IlluminationData WHERE [LogTime] < #" + T + "#";
            string SqlCmd2 = "DELETE From IlluminationDataH WHERE [LogTime] < #" + T + "#";

            OleDbCommand Comm1 = new OleDbCommand(SqlCmd, conn);
            OleDbCommand Comm2 = new OleDbCommand(SqlCmd2, conn);

            try
            {
                Comm1.ExecuteNonQuery(); //IlluminationData
                Comm2.ExecuteNonQuery(); //IlluminationDataH
            }
            catch (Exception e)
            {
                string ErrorLogPath = StartPath + "\\LOG";
                FileTool.AddWriteFile(ErrorLogPath, "DelData Illumination:" + DateTime.Now.ToShortDateString() + " " +
                    DateTime.Now.ToShortTimeString() + "SQLCmd " + SqlCmd + "\r\n" + e.ToString() + "\r\n");

            }
            finally
            {
                Comm1.Dispose();
                Comm2.Dispose();
            }
        }
        #endregion
    }
}

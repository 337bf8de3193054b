/*
 * Logs one device's temperature readings to an Access database and derives hourly averages from
 * them. SaveDataMin inserts each reading into TemperatureData and adds it to the running sum
 * SaveSumData. SaveHData writes that sum divided by AVGDenominator into TemperatureDataH for the
 * previous hour. FirstStartFix acts only on its first call, reloading the sum from rows already
 * stored for the current hour through GetHourData, and DelData removes old rows from both tables.
 * Failures are appended to the file StartPath\LOG, and no method here resets SaveSumData.
 */
using System;
using CODE;
using DataOBJ;
using System.Data.OleDb;
using System.Data;

//溫度 DB 處理
namespace SolarMonService
{
    class PrivinixTemperatureDataBase
    {

        TemperatureDataType DataCenter=null;
        protected float AVGDenominator = 1.0f;//平均除數
        protected int MyID;
        private bool FirstStartLoad = false;
        protected string StartPath = "";
        public float SaveSumData= 0;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="InDatacenter"></param>
        /// <param name="StoreDBInterval"></param>
        /// <param name="InMyID"></param>
        public PrivinixTemperatureDataBase(TemperatureDataType InDatacenter,   int StoreDBInterval,int InMyID,string InStartPath)
        {
            DataCenter = InDatacenter;
            // Integer division happens before the result becomes a float: an interval of 60 gives
            // 60, but 7 gives 514 with the fraction dropped. An interval of 0 throws
            // DivideByZeroException, and any value above 3600 gives 0.
            AVGDenominator = 3600 / StoreDBInterval;
            MyID = InMyID;
            StartPath = InStartPath;
        }

        /// <summary>
        /// 存分報表
        /// </summary>
        /// <param name="InTime"></param>
        /// <param name="InData"></param>
        /// <param name="SaveMinDB"></param>
        /// <returns></returns>
        public bool SaveDataMin(DateTime InTime,float InData,OleDbConnection SaveMinDB)
        {

            // The sum is updated before the insert, so a reading whose insert fails still counts
            // toward the hour.
            AddToTotalData(InData);
            string SQLCmd = "";
            SQLCmd = "Insert Into [TemperatureData] ([DeviceID],[LogTime],[Temperature])";
            // Values are written as quoted text and the time as a #...# date literal; for example,
            // a reading of 21.5 for device 3 becomes Values('3',#...#,'21.5').
            SQLCmd += "Values('" + MyID.ToString() + "',#" + InTime.ToString("yyyy/MM/dd HH:mm:ss") + "#,'" + InData.ToString() + "')";

            OleDbCommand myaccessCommand = new OleDbCommand(SQLCmd, SaveMinDB);
            try
            {

                myaccessCommand.ExecuteNonQuery();
            }
            catch (Exception objException)
            {
                string LogPath = StartPath + "\\LOG";
                CODE.FileTool.AddWriteFile(LogPath, "Cloud SaveDataMin TemperatureDataType Write:" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " SQLCMD:" + SQLCmd + "\r\n" +objException.ToString() +"\r\n");
                return false;
            }
            finally
            {
                myaccessCommand.Dispose();
            }

            return true;
        }

        /// <summary>
        /// 把資料加入到資料加總
        /// </summary>
        /// <param name="InData"></param>
        private void AddToTotalData(float InData)
        {
            SaveSumData += InData;
        }

        public void FirstStartFix(DateTime Dtime, OleDbConnection DBConnection)
        {
            if (!FirstStartLoad)
            {
                FirstStartLoad = true;
                DataSet DS = GetHourData(Dtime, DBConnection);
                //Load Now Hour Data
                bool HaveValue = false;
                // A failed query leaves the DataSet with no tables. SUM over no rows comes back as
                // DBNull, which Convert.ToString turns into "". In both cases the current sum is
                // kept.
                if (DS.Tables.Count > 0)
                {
                    if (Convert.ToString(DS.Tables[0].Rows[0][0]) != "")
                    {
                        HaveValue = true;
                    }
                }

                if (HaveValue)
                {
                    // The stored total replaces SaveSumData instead of being added to it.
                    SaveSumData = Convert.ToSingle(DS.Tables[0].Rows[0][0]);
                }
                if (DS != null)
                {
                    DS.Dispose();
                }
            }
        }

        /// <summary>
        /// 存時報表
        /// </summary>
        /// <param name="Dtime"></param>
        /// <param name="DBConnection"></param>
        /// <returns></returns>
        public bool SaveHData(DateTime Dtime, OleDbConnection DBConnection)
        {
            // Readings that sum to exactly zero are also skipped by this check.
            if(SaveSumData==0)//若是存的資料是0
            {
                return false; //不做寫入
            }

            string ValueStr = "";
            // With StoreDBInterval 60 the denominator is 60, so a sum of 1290 is written as 21.5.
            ValueStr += "'" + (SaveSumData / AVGDenominator).ToString() + "'"; //!!! /AVG

            string SQLCmd = "";

                SQLCmd = "Insert Into [TemperatureDataH] ([DeviceID],[LogTime],[Temperature]) ";
                // The row is stamped one hour back with minutes and seconds zeroed: when called at
                // 14:00:05 it is logged at 13:00:00, the hour just finished.
                SQLCmd += "Values('" + MyID.ToString() + "',#" + Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:00:00") + "#," + ValueStr + ")";

OleDbCommand myaccessCommand = new OleDbCommand(SQLCmd, DBConnection);
try
{

    
    myaccessCommand.ExecuteNonQuery();
}
catch (Exception objException)
{
    string LogPath = StartPath + "\\LOG";
    FileTool.AddWriteFile(LogPath, "Cloud Temperature SaveHData:" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "SqlCmd " + SQLCmd + "\r\n" + objException.ToString() + "\r\n");
    return false;

}
finally
{
    myaccessCommand.Dispose();
}


return true;
        }

        /// <summary>
        /// Get Total Hour Data
        /// </summary>
        /// <param name="Dtime"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public DataSet GetHourData(DateTime Dtime, OleDbConnection conn)
        {

            DataSet dtTmp = new DataSet();
            string StartTime = "";
            string EndTime = "";
            // At minute 0 the window is the hour just finished: at 14:00 it runs from 12:59:59 to
            // 13:59:59. At any other minute it is the current hour: at 14:25 it runs from 13:59:59
            // to 14:59:59. Between includes both ends.
            if (Dtime.Minute == 0)
            {
                StartTime = Dtime.AddHours(-2).ToString("yyyy/MM/dd HH:59:59");
                EndTime = (Dtime.AddHours(-1)).ToString("yyyy/MM/dd HH:59:59");
            }
            else
            {

                StartTime = Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:59:59");
                EndTime = Dtime.ToString("yyyy/MM/dd HH:59:59");

            }
            // A successful SUM query returns one row, rounded to two decimals, and FirstStartFix
            // reads it as Rows[0][0].
            string sqlcmd = "select ROUND(SUM([Temperature]),2)";

            sqlcmd += " From [TemperatureData] where DeviceID = " + MyID.ToString() + " and (LogTime Between #" + StartTime + "# and #" + EndTime + "#)";

            OleDbDataAdapter dbMyCommand = new OleDbDataAdapter(sqlcmd, conn);
            try
            {

                dbMyCommand.Fill(dtTmp, "MyTableName");
            }
            catch (Exception e)
            {
                string LogPath = StartPath + "\\LOG";
                FileTool.AddWriteFile(LogPath, "GetHourData Temperature:" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "SQLCmd " + sqlcmd + "\r\n" + e.ToString() + "\r\n");

            }
            finally
            {
                dbMyCommand.Dispose();
            }
            return dtTmp;
        }




        /// <summary>
        /// 寫入資料到報表DB
        /// </summary>
        /// <param name="EventType"></param>
        /// <param name="MachineName"></param>
        /// <param name="Index"></param>
        /// <param name="EventStatus"></param>
        /// <param name="MachineID"></param>
        public void AddEventToCloudTable(string EventType, string MachineName, int Index, string EventStatus, int MachineID)
        {
                   // This uses its own connection to DataBase\CloudData.mdb under the path the
                   // runtime substitutes for |DataDirectory|, not a connection from the caller.
                   // Open is outside the try, so a failure to open reaches the caller.
                   using (OleDbConnection myconn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|\\DataBase\\CloudData.mdb"))
                   {
                       string sqlCmd = "Insert Into [EventData] ([DeviceID],[LogTime],[EventType],[EventIndex],[EventParameter]) Values(@DeviceID,@date,@EventT,@EventI,@EventP)";
                
                       myconn.Open();
                       OleDbCommand myAddDataCommand = new OleDbCommand(sqlCmd, myconn);
                       // OLE DB binds these parameters by position, not by name, so the order of
                       // Add calls must match the order of the VALUES list.
                       myAddDataCommand.Parameters.Add(new OleDbParameter("@DeviceID", OleDbType.Integer));
                       myAddDataCommand.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
                       myAddDataCommand.Parameters.Add(new OleDbParameter("@EventT", OleDbType.VarChar));
                       myAddDataCommand.Parameters.Add(new OleDbParameter("@EventI", OleDbType.VarChar));
                       myAddDataCommand.Parameters.Add(new OleDbParameter("@EventP", OleDbType.VarChar));
                
                       // Event types map Status to 0, Alarm to 1 and Error to 2; any other name
                       // prints a message and is stored as 0.
                       string TTpe = "0";
                       if (EventType.Equals("Status"))
                       {
                           TTpe = "0";
                       }
                       else if (EventType.Equals("Alarm"))
                       {
                           TTpe = "1";
                       }
                       else if (EventType.Equals("Error"))
                       {
                           TTpe = "2";
                       }
                       else
                       {
                           Console.Write("Error Type");
                       }
                
                       myAddDataCommand.Parameters["@DeviceID"].Value = MachineID;
                       myAddDataCommand.Parameters["@date"].Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                
                       myAddDataCommand.Parameters["@EventT"].Value = TTpe;
                       myAddDataCommand.Parameters["@EventI"].Value = Index.ToString();
                       myAddDataCommand.Parameters["@EventP"].Value = EventStatus;
                       try
                       {
                           myAddDataCommand.ExecuteNonQuery();
                       }
                       catch (Exception e)
                       {
                           Console.Write(e.ToString());
                           string LogPath = StartPath + "\\LOG";
                           FileTool.AddWriteFile(LogPath, "AddEventToCloudTable:" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " " + e.ToString() + "\r\n");
                           // The return still runs the finally block, so the connection and
                           // command are released on failure as well.
                           return;
                       }
                       finally
                       {
                           myconn.Close();
                           myconn.Dispose();
                           myAddDataCommand.Dispose();
                       }
                   }

        }


        /// <summary>
        /// Delete Nowtime-InTimeBefore Before Day Data
        /// </summary>
        /// <param name="InTime"></param>
        public void DelData(DateTime InTime,OleDbConnection conn)
        {

            string StrTime = InTime.ToString("yyyy/MM/dd HH:mm:ss");
            string sqlcmdMin = "DELETE From TemperatureData WHERE [LogTime] < #" + StrTime + "#";

            string sqlcmdH = "DELETE From TemperatureDataH WHERE [LogTime] < #" + StrTime + "#";

            OleDbCommand dbMyCommandMin = new OleDbCommand(sqlcmdMin, conn);
            OleDbCommand dbMyCommandHour = new OleDbCommand(sqlcmdH, conn);
            try
            {

                // Both deletes share one try: if the first fails, the second is skipped and only
                // the first command's text is logged.
                dbMyCommandMin.ExecuteNonQuery();
                dbMyCommandHour.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                string LogPath = StartPath + "\\LOG";
                FileTool.AddWriteFile(LogPath, "DelData Temperature:" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "SQLCmd " + sqlcmdMin + "\r\n" + e.ToString() + "\r\n");

            }
            finally
            {
                dbMyCommandMin.Dispose();
                dbMyCommandHour.Dispose();
            }
        }
    }
}

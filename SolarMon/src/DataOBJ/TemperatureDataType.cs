/*
 * Keeps readings from a digital temperature sensor in an OLE DB database, with per-second rows and
 * averaged per-minute and per-hour summaries. The latest value arrives through ReceiveToData and
 * sits in Temperature until AddToBank writes it to the base table. AddToBankM and AddToBankH then
 * read that base table back and store rounded averages in the tables with M and H suffixes.
 * ClearDBData prunes all three tables by age. Every database method opens the shared inherited
 * conn when it is closed and closes it in its finally.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace DataOBJ
{
    class TemperatureDataType : DataCenter
    {
        #region 定義要取出的data
        /// <summary>
        /// 溫度
        /// </summary>
        public float Temperature
        {
            set
            {
                M_Temperature = value;
            }
            get
            {
                return M_Temperature;
            }
        }
        #endregion
        #region 定義私有參數
        /// <summary>
        /// Both are reassigned on each summary call, so they hold only the most recent aggregate
        /// query.
        /// </summary>
        private OleDbDataAdapter da = null;
        private DataSet ds = null;

        private float M_Temperature = 0;//溫度
        #endregion

        #region Constructor
        public TemperatureDataType(int Index, int DataType)
        {
            CreatDB(Index, DataType);

            InitDataBase(Index, DataType);
        }
        #endregion

        #region 定義抽象class
        /// <summary>
        ///  數位溫度sensor並沒有event
        /// </summary>
        /// <param name="EventType"></param>
        /// <param name="MachineName"></param>
        /// <param name="Index"></param>
        /// <param name="EventStatus"></param>
        public override void AddEventToBank(string EventType, string MachineName, int Index, string EventStatus)
        {

        }

        public override void ClearDBData(string RetentionDays)
        {
            
            // This conversion is outside the try, so bad input throws before any delete. A value
            // such as "30" keeps the last thirty days plus the cutoff day itself.
            int TimeCountDays = Convert.ToInt16(RetentionDays);
            DateTime Dt = DateTime.Now.AddDays(-TimeCountDays);
            string SqlCmdstr = "";
            try
            {
                // conn is opened here if closed, and closed again below.
                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }
                // Dates are compared as zero-padded yyyy/MM/dd text, which sorts like the dates
                // themselves.
                SqlCmdstr = "Delete From " + MyTableName + " Where Format(date, 'yyyy/MM/dd')<'" + Dt.ToString("yyyy/MM/dd") + "'";
                OleDbCommand cmd0 = new OleDbCommand(SqlCmdstr, conn);
                cmd0.ExecuteNonQuery();

                // The H and M tables use the same cutoff. A failure in any delete skips the
                // deletes after it, the error is discarded, and the connection is still closed.
                SqlCmdstr = "Delete From " + MyTableName + "H Where Format(date, 'yyyy/MM/dd')<'" + Dt.ToString("yyyy/MM/dd") + "'";
                OleDbCommand cmd1 = new OleDbCommand(SqlCmdstr, conn);
                cmd1.ExecuteNonQuery();

                SqlCmdstr = "Delete From " + MyTableName + "M Where Format(date, 'yyyy/MM/dd')<'" + Dt.ToString("yyyy/MM/dd") + "'";
                OleDbCommand cmd2 = new OleDbCommand(SqlCmdstr, conn);
                cmd2.ExecuteNonQuery();
            }
            catch
            {

            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 寫入到資料庫(每秒)
        /// </summary>
        /// <param name="Dt"></param>
        public override void AddToBank(DateTime Dt)
        {
            //資料存入資料庫
            if (conn.State == ConnectionState.Closed)
            {
                // A failure here escapes the method. Only the insert below is guarded, and the
                // finally closes the connection after it.
                conn.Open();
            }
            string strSqlCmdInsert = "Insert Into [" + MyTableName + "] ([Date],[Temperature])" +
                " Values(@date,@Temperature)";

            OleDbCommand cmd = new OleDbCommand(strSqlCmdInsert, conn);
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@Temperature", OleDbType.Single));
            

            // The DBTimeStamp parameter gets second-resolution text, so sub-second detail is lost.
            cmd.Parameters["@date"].Value = Dt.ToString("yyyy/MM/dd HH:mm:ss");
            cmd.Parameters["@Temperature"].Value = Temperature;
           

            try
            {

                cmd.ExecuteNonQuery();

            }
            catch
            {

            }
            finally
            {

                conn.Close();
            }
        }

        /// <summary>
        /// 寫入到資料庫(每分鐘)
        /// </summary>
        /// <param name="Dtime"></param>
        /// <param name="TotalOutputValue"></param>
        public override void AddToBankM(DateTime Dtime, float TotalOutputValue)
        {
            //資料存入資料庫
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            string StrDTimeNow, StrDTimeB4FiveMinitus, SqlCmdstr;
            OleDbCommand cmd;
            // With a Dtime of 08:30, the range is the 08:25 to 08:29 strings, five minutes that
            // exclude Dtime's own minute.
            StrDTimeNow = Dtime.AddMinutes(-5).ToString("yyyy/MM/dd HH:mm");
            StrDTimeB4FiveMinitus = Dtime.AddMinutes(-1).ToString("yyyy/MM/dd HH:mm");
            // DISTINCT makes rows repeated with the same date and temperature count once in the
            // average, which is rounded to two decimals.
            SqlCmdstr = "select  ROUND(AVG(a.Temper),2) as [Temp] From " +
                    "(select  DISTINCT[Date] as [Da] ,[Temperature] as [Temper] " +
                    "FROM " + MyTableName +
                    " where Format(Date, 'yyyy/mm/dd hh:MM') Between '" + StrDTimeNow + "' and '" + StrDTimeB4FiveMinitus + "' ) as a";
            da = new OleDbDataAdapter(SqlCmdstr, conn);
            ds = new DataSet();
            // Tables[0] is what gets read below, so the name passed to Fill does not affect the
            // result. The select is outside the try, so its errors propagate.
            da.Fill(ds, "MyTableName3");
            SqlCmdstr = "Insert Into [" + MyTableName + "M] ([Date],[Temperature])" +
               " Values(@date,@Temperature)";
            cmd = new OleDbCommand(SqlCmdstr, conn);
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@Temperature", OleDbType.Single));
            // The summary is stamped at the first minute of the window, 08:25:00 in the example
            // above.
            cmd.Parameters["@date"].Value = Dtime.AddMinutes(-5).ToString("yyyy/MM/dd HH:mm:00");
            // When no rows match, the single aggregate row holds NULL. Convert.ToString turns it
            // into "", and 0 is stored.
            if (Convert.ToString(ds.Tables[0].Rows[0][0]) == "")
                cmd.Parameters["@Temperature"].Value = 0;
            else
                cmd.Parameters["@Temperature"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][0]);

            try
            {

                cmd.ExecuteNonQuery();
            }
            catch
            {

            }
            finally
            {

                conn.Close();
            }
        }

        /// <summary>
        /// 寫入到資料庫(每1小時)
        /// </summary>
        /// <param name="Dtime"></param>
        /// <param name="TotalOutputValue"></param>
        public override void AddToBankH(DateTime Dtime, float TotalOutputValue)
        {
            //資料存入資料庫
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            string StrDTimeNow, SqlCmdstr;
            OleDbCommand cmd;
            // Subtracting an hour crosses midnight correctly: a Dtime of 00:10 averages hour 23 of
            // the day before.
            StrDTimeNow = Dtime.AddHours(-1).ToString("yyyy/MM/dd HH");
            SqlCmdstr = "select  ROUND(AVG(a.Temper),2) as [Temp] From " +
                    "(select  DISTINCT[Date] as [Da] ,[Temperature] as [Temper] " +
                    "FROM " + MyTableName +
                    " where Format(Date, 'yyyy/mm/dd HH') = '" + StrDTimeNow + "' ) as a";
            da = new OleDbDataAdapter(SqlCmdstr, conn);
            ds = new DataSet();
            da.Fill(ds, "MyTableName");
            SqlCmdstr = "Insert Into [" + MyTableName + "H] ([Date],[Temperature])" +
               " Values(@date,@Temperature)";
            cmd = new OleDbCommand(SqlCmdstr, conn);
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@Temperature", OleDbType.Single));
            // The hourly row is stamped at the top of the averaged hour.
            cmd.Parameters["@date"].Value = Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:00:00");
            // Same empty-result handling as the minute summary: an hour with no readings stores 0.
            if (Convert.ToString(ds.Tables[0].Rows[0][0]) == "")
                cmd.Parameters["@Temperature"].Value = 0;
            else
                cmd.Parameters["@Temperature"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][0]);
            try
            {

                cmd.ExecuteNonQuery();
            }
            catch
            {

            }
            finally
            {

                conn.Close();
            }
        }

        public override float CalABSTotalOutM(DateTime Dtime)
        {
            // A temperature sensor has no accumulated total, so both total methods return 0.
            return 0;
        }

        public override float CalABSTotalOutH(DateTime Dtime)
        {
            return 0;
        }
        #endregion

        #region 定義抽象class
        public override void ReceiveToData(float[] Receive)
        {
            // A null array keeps the last Temperature. An empty array throws, because element 0 is
            // read without a length check.
            if (Receive == null) return;
            Temperature = Receive[0];
        }
        #endregion
        /// <summary>
        /// 把資料淸除
        /// </summary>
        public void ClearData()
        {
            M_Temperature = 0;
        }
    }

}

/*
 * Keeps illumination readings from a sensor in an OLE DB database at three resolutions.
 * ReceiveToData copies the newest reading into Illumination, and AddToBank writes that value with
 * a timestamp to the base table. AddToBankM and AddToBankH average the base table over recent
 * minutes or the previous hour and insert the result into tables named with an M or H suffix.
 * ClearDBData removes rows older than a retention period from all three tables. Each database
 * method opens the inherited conn when it is closed and closes it when done, so calls can come in
 * any order.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace DataOBJ
{
    class IllDataType : DataCenter
    {
        #region 定義要取出的data
        /// <summary>
        /// 日照度
        /// </summary>
        public float Illumination
        {
            set
            {
                M_Illumination = value;
            }
            get
            {
                return M_Illumination;
            }
        }
        #endregion
        #region 定義私有參數
        /// <summary>
        /// Both are replaced on every AddToBankM or AddToBankH call and hold only the last
        /// aggregate query and its one-row result.
        /// </summary>
        private OleDbDataAdapter da = null;
        private DataSet ds = null;

        private float M_Illumination = 0;//日照度
        #endregion

        #region Constructor
        public IllDataType(int Index, int DataType)
        {
            CreatDB(Index, DataType);

            InitDataBase(Index, DataType);
        }
        #endregion

        #region 定義抽象class
        /// <summary>
        ///  日照sensor並沒有event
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
            // This runs before the try, so a RetentionDays that is not a number or does not fit in
            // Int16 throws to the caller before the database is touched.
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
                // The cutoff is compared as text, and yyyy/MM/dd is zero-padded, so text order
                // matches date order. With "7", rows from seven days back are kept, because the
                // test is strictly less-than.
                SqlCmdstr = "Delete From " + MyTableName + " Where Format(date, 'yyyy/MM/dd')<'" + Dt.ToString("yyyy/MM/dd") + "'";
                OleDbCommand cmd0 = new OleDbCommand(SqlCmdstr, conn);
                cmd0.ExecuteNonQuery();

                // The same cutoff prunes the H and M summary tables. If one delete fails, the ones
                // after it are skipped and the catch discards the error.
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
                // Open is outside the try, so a failure to open propagates. Only errors from the
                // insert are caught, and finally closes the connection either way.
                conn.Open();
            }
            string strSqlCmdInsert = "Insert Into [" + MyTableName + "] ([Date],[Illumination])" +
                " Values(@date,@Illumination)";

            OleDbCommand cmd = new OleDbCommand(strSqlCmdInsert, conn);
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@Illumination", OleDbType.Single));


            // The timestamp is sent as text with one-second resolution, so fractions of a second
            // in Dt are lost.
            cmd.Parameters["@date"].Value = Dt.ToString("yyyy/MM/dd HH:mm:ss");
            cmd.Parameters["@Illumination"].Value = Illumination;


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
        ///寫入到資料庫(每分鐘)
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
             // For a Dtime of 10:07, the window runs from the 10:02 string to the 10:06 string,
             // which is five minutes ending one minute before Dtime.
             StrDTimeNow = Dtime.AddMinutes(-5).ToString("yyyy/MM/dd HH:mm");
            StrDTimeB4FiveMinitus = Dtime.AddMinutes(-1).ToString("yyyy/MM/dd HH:mm");
            // DISTINCT on date and value makes a row written twice with the same second and
            // reading count once. The average is rounded to two decimals.
            SqlCmdstr = "select  ROUND(AVG(a.Illum1),2) as [Illum] From " +
                    "(select  DISTINCT[Date] as [Da] ,[Illumination] as [Illum1] " +
                    "FROM " + MyTableName +
                    " where Format(Date, 'yyyy/mm/dd hh:MM') Between '" + StrDTimeNow + "' and '" + StrDTimeB4FiveMinitus + "' ) as a";
            da = new OleDbDataAdapter(SqlCmdstr, conn);
            ds = new DataSet();
            // The query and the row read below are outside the try, so a failed select propagates
            // to the caller.
            da.Fill(ds, "MyTableName");
            SqlCmdstr = "Insert Into [" + MyTableName + "M] ([Date],[Illumination])" +
               " Values(@date,@Illumination)";
            cmd = new OleDbCommand(SqlCmdstr, conn);
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@Illumination", OleDbType.Single));
            // The summary row is stamped at the start of the window, for example 10:02:00 for a
            // Dtime of 10:07.
            cmd.Parameters["@date"].Value = Dtime.AddMinutes(-5).ToString("yyyy/MM/dd HH:mm:00");
            // An aggregate without GROUP BY still returns one row when nothing matches. Its NULL
            // becomes "" through Convert.ToString, so 0 is stored.
            if (Convert.ToString(ds.Tables[0].Rows[0][0]) == "")
                cmd.Parameters["@Illumination"].Value = 0;
            else
                cmd.Parameters["@Illumination"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][0]);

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
            // AddHours handles the day boundary: a Dtime of 00:20 selects hour 23 of the previous
            // day.
            StrDTimeNow = Dtime.AddHours(-1).ToString("yyyy/MM/dd HH");
            SqlCmdstr = "select  ROUND(AVG(a.Illum1),2) as [Illum] From " +
                    "(select  DISTINCT[Date] as [Da] ,[Illumination] as [Illum1] " +
                    "FROM " + MyTableName +
                    " where Format(Date, 'yyyy/mm/dd HH') = '" + StrDTimeNow + "' ) as a";
            da = new OleDbDataAdapter(SqlCmdstr, conn);
            ds = new DataSet();
            da.Fill(ds, "MyTableName");
            SqlCmdstr = "Insert Into [" + MyTableName + "H] ([Date],[Illumination])" +
               " Values(@date,@Illumination)";
            cmd = new OleDbCommand(SqlCmdstr, conn);
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@Illumination", OleDbType.Single));
            // The row is stamped at the top of the averaged hour, for example 13:00:00 for a Dtime
            // of 14:20.
            cmd.Parameters["@date"].Value = Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:00:00");
            if (Convert.ToString(ds.Tables[0].Rows[0][0]) == "")
                cmd.Parameters["@Illumination"].Value = 0;
            else
                cmd.Parameters["@Illumination"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][0]);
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
            // Illumination keeps no absolute total, so 0 is returned for any time.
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
            // A null array leaves the previous Illumination unchanged. Otherwise only the first
            // element is read, and an empty array throws.
            if (Receive == null) return;
            Illumination = Receive[0];
        }
        #endregion
        /// <summary>
        /// 把資料淸除
        /// </summary>
        public void ClearData()
        {
            M_Illumination = 0;
        }
    }

}

/*
 * Records plant-wide output power in an OLE DB database. ReceiveToData decodes the current power
 * and the accumulated generated total from raw floats into T_OutputPower and T_TotalOutputPower.
 * AddToBank writes both each second. AddToBankM and AddToBankH sum positive OutputPower readings
 * from the TotalPower table over a window and insert that sum, together with the total passed in
 * by the caller, into tables with M and H suffixes. ClearDBData prunes all three tables by
 * retention. Each method opens the inherited conn if it is closed, and the insert methods close it
 * and dispose their command in finally.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace DataOBJ
{
    class TotalMachineDataType : DataCenter
    {
        #region 定義要取出的data
        /// <summary>
        /// 當下的總功率
        /// </summary>
        public double T_OutputPower
        {
            set
            {
                M_OutputPower = value;
            }
            get
            {
                return M_OutputPower;
            }
            
        }
        /// <summary>
        /// 發電總功率
        /// </summary>
        public double T_TotalOutputPower
        {
            set
            {
                M_TotalOutputPower = value;
            }
            get
            {
                return M_TotalOutputPower;
            }
        }
        
        #endregion
        #region 定義私有參數
        /// <summary>
        /// Replaced on each summary call. They keep only the last sum query and its one-row result.
        /// </summary>
        private OleDbDataAdapter da = null;
        private DataSet ds = null;

        private double M_OutputPower = 0; 
        private double M_TotalOutputPower = 0;
        #endregion

        #region Constructor
        public TotalMachineDataType( int Index, int DataType)
        {
            CreatDB( Index, DataType);

            InitDataBase(Index, DataType);
        }
        #endregion

        #region 定義抽象class
        /// <summary>
        ///  總SOE事件不計算在bank
        /// </summary>
        /// <param name="EventType"></param>
        /// <param name="MachineName"></param>
        /// <param name="Index"></param>
        /// <param name="EventStatus"></param>
        public override void AddEventToBank(string EventType, string MachineName, int Index, string EventStatus)
        {
         
        }

        /// <summary>
        /// This has no try block, so any conversion or SQL failure propagates and the connection is
        /// left as it was. conn is opened here if closed.
        /// </summary>
        public override void ClearDBData(string RetentionDays)
        {
            
            // With "7", rows dated before the day seven days ago are deleted. The zero-padded
            // yyyy/MM/dd text sorts like the dates.
            int TimeCountDays = Convert.ToInt16(RetentionDays);
            DateTime Dt = DateTime.Now.AddDays(-TimeCountDays);
            string SqlCmdstr = "";
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
                SqlCmdstr = "Delete From " + MyTableName + " Where Format(date, 'yyyy/MM/dd')<'" + Dt.ToString("yyyy/MM/dd") + "'";
                OleDbCommand cmd0 = new OleDbCommand(SqlCmdstr, conn);
                cmd0.ExecuteNonQuery();

                SqlCmdstr = "Delete From " + MyTableName + "H Where Format(date, 'yyyy/MM/dd')<'" + Dt.ToString("yyyy/MM/dd") + "'";
                OleDbCommand cmd1 = new OleDbCommand(SqlCmdstr, conn);
                cmd1.ExecuteNonQuery();

                SqlCmdstr = "Delete From " + MyTableName + "M Where Format(date, 'yyyy/MM/dd')<'" + Dt.ToString("yyyy/MM/dd") + "'";
                OleDbCommand cmd2 = new OleDbCommand(SqlCmdstr, conn);
                cmd2.ExecuteNonQuery();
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
                // Open is outside the try, so its failure propagates. Only the insert's errors are
                // caught.
                conn.Open();
            }
            
                string strSqlCmdInsert = "Insert Into [" + MyTableName + "] ([Date],[OutputPower],[TotalOutputPower])" +
                    " Values(@date,@OutputPower,@TotalOutputPower)";

                OleDbCommand cmd = new OleDbCommand(strSqlCmdInsert, conn);
                cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
                cmd.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@TotalOutputPower", OleDbType.Double));

                // The timestamp is sent as second-resolution text.
                cmd.Parameters["@date"].Value = Dt.ToString("yyyy/MM/dd HH:mm:ss");
                cmd.Parameters["@OutputPower"].Value = T_OutputPower;
                cmd.Parameters["@TotalOutputPower"].Value = T_TotalOutputPower;
                       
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
                        // The command is disposed only after the connection is closed in the same
                        // finally.
                        cmd.Dispose();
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
            // For a Dtime of 10:07, the window is the 10:02 to 10:06 strings, and the row is
            // stamped 10:02:00.
            StrDTimeNow = Dtime.AddMinutes(-5).ToString("yyyy/MM/dd HH:mm");
            StrDTimeB4FiveMinitus = Dtime.AddMinutes(-1).ToString("yyyy/MM/dd HH:mm");
            // Reads the TotalPower table by name, not through MyTableName. Rows count only when
            // both power columns are above zero, and with no DISTINCT a repeated row adds twice.
            SqlCmdstr = "select ROUND(SUM([OutputPower]),2) as [Output Power (KW)]  FROM TotalPower"+
               " where ([OutputPower] >0 and [TotalOutputPower] >0) and Format(Date, 'yyyy/mm/dd hh:MM') Between '" + StrDTimeNow + "' and '" + StrDTimeB4FiveMinitus + "'";
            da = new OleDbDataAdapter(SqlCmdstr, conn);
            ds = new DataSet();
            // The select and the row read below are outside the try, so their errors reach the
            // caller.
            da.Fill(ds, "MyTableName");
            SqlCmdstr = "Insert Into [" + MyTableName + "M] ([Date],[OutputPower],[TotalOutputPower])" +
               " Values(@date,@OutputPower,@TotalOutputPower)";
            cmd = new OleDbCommand(SqlCmdstr, conn);
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@TotalOutputPower", OleDbType.Double));
            cmd.Parameters["@date"].Value = Dtime.AddMinutes(-5).ToString("yyyy/MM/dd HH:mm:00");
            // A SUM over no rows gives one NULL row, which Convert.ToString turns into "", so 0 is
            // stored.
            if (Convert.ToString(ds.Tables[0].Rows[0][0]) == "")
                cmd.Parameters["@OutputPower"].Value = 0;
            else
                cmd.Parameters["@OutputPower"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][0]);
            // The total column takes the caller's value as given, not one derived from the summed
            // rows.
            cmd.Parameters["@TotalOutputPower"].Value = Convert.ToDouble(TotalOutputValue);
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
                cmd.Dispose();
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
            string StrDTimeNow, StrDTimeAfterFiveMitinus, SqlCmdstr;
            OleDbCommand cmd;
            // A Dtime of 14:20 gives 13:00:00 through 13:59:59, which covers the whole previous
            // hour inclusively.
            StrDTimeNow = Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:00:00");
            StrDTimeAfterFiveMitinus = Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:59:59");
            // The range test compares formatted text, not date values.
            SqlCmdstr = "select ROUND(SUM([OutputPower]),2) as [Output Power (KW)]  FROM TotalPower" +
               " where ([OutputPower] >0 and [TotalOutputPower] >0) and Format(Date, 'yyyy/mm/dd HH:MM:ss') Between '" + StrDTimeNow + "' and '" + StrDTimeAfterFiveMitinus + "'";
            da = new OleDbDataAdapter(SqlCmdstr, conn);
            ds = new DataSet();
            da.Fill(ds, "MyTableName");
            SqlCmdstr = "Insert Into [" + MyTableName + "H] ([Date],[OutputPower],[TotalOutputPower])" +
               " Values(@date,@OutputPower,@TotalOutputPower)";
            cmd = new OleDbCommand(SqlCmdstr, conn);
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@TotalOutputPower", OleDbType.Double));
            // The hourly row is stamped at the start of the summed hour.
            cmd.Parameters["@date"].Value = Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:00:00");
            // An hour with no positive readings stores 0.
            if (Convert.ToString(ds.Tables[0].Rows[0][0]) == "")
                cmd.Parameters["@OutputPower"].Value = 0;
            else
                cmd.Parameters["@OutputPower"].Value =Convert.ToSingle(ds.Tables[0].Rows[0][0]);
             cmd.Parameters["@TotalOutputPower"].Value = Convert.ToDouble(TotalOutputValue);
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
                cmd.Dispose();
            }
        }

        public override float CalABSTotalOutM(DateTime Dtime)
        {
                // No separate absolute total is computed here, so 0 is returned.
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
            // Receive[0] is in hundredths, so a raw 12345 gives 123.45. There is no null check,
            // and at least three elements are needed.
            T_OutputPower = Receive[0]/100;
            // Receive[1] counts units of 65536 and Receive[2] adds the rest, so 2 and 500 give
            // 131572. Casting to double before multiplying keeps the full product.
            T_TotalOutputPower = (double)Receive[1] * 65536 + Receive[2]; 
        }
        #endregion
        /// <summary>
        /// 把資料淸除
        /// </summary>
        public void ClearData()
        {
            M_OutputPower = 0;
            M_TotalOutputPower = 0;
        }
    }
}

/*
 * Keeps one inverter's latest decoded readings and turns them into database rows over OleDb
 * connections. ReceiveToData scales a raw register array into the properties. AddToBank then
 * writes those values as a raw row stamped with the caller's time, and when that time falls
 * exactly on a five-minute or hour boundary the same call averages the previous window's raw rows
 * into the five-minute or hourly table and measures the energy counter's rise into TotalOutputM or
 * TotalOutputH. AddToBankM and AddToBankH build the same summary rows on demand for any time,
 * summing output power and averaging the counter, while CalABSTotalOutM and CalABSTotalOutH only
 * return the counter rise without writing. Most database methods open the inherited conn only when
 * it is closed and close it before returning, but ClearDBData leaves it open, and the event
 * methods open EventConn without a state check.
 */
using System.Data.OleDb;
/// <summary>
/// Inverter裝置資料型態
/// </summary>
/// 
namespace DataOBJ
{
    /// <summary>
    /// Holds one inverter's latest decoded readings and writes them to the database: raw rows into
    /// MyTableName, five-minute rows into MyTableName + "M", hourly rows into MyTableName + "H",
    /// and events into [AllEvent]. The base DataCenter supplies conn, EventConn and MyTableName.
    /// </summary>
    class InverterDataType : DataCenter
    {
        //宣告型態所需傳遞Data之Private
        private float M_OutputPower = 0f;
        /// <summary>
        /// Each backing field starts at 0 and keeps its value until a setter, ReceiveToData or
        /// ClearData writes it, so a later AddToBank stores the previous frame's values again when
        /// no new frame has been decoded in between.
        /// </summary>
        private float M_ACVolA = 0f;
        private float M_ACVolB = 0f;
        private float M_ACVolC = 0f;
        private float M_ACFrequency = 0f;
        private float M_ACOutCurrA = 0f;
        private float M_ACOutCurrB = 0f;
        private float M_ACOutCurrC = 0f;
        private float M_DCInputVolA = 0f;
        private float M_DCInputVolB = 0f;
        private float M_DCInputCurrA = 0f;
        private float M_DCInputCurrB = 0f;
        private float M_DCBusPosVol = 0f;
        private float M_DCBusNegaVol = 0f;
        private float M_InternalTemp = 0f;
        private float M_HeatSinkTemp = 0f;
        private float M_InputPowerA = 0f;
        private float M_InputPowerB = 0f;
        private float M_TotalOutPower=0f;   
        /// <summary>
        /// Last five-minute energy rise and its bucket label, filled by AddToBank and AddToBankM.
        /// </summary>
        public float TotalOutputM = 0f;
        /// <summary>
        /// Set to the grouped time label of the five-minute energy query: the hour text, a colon
        /// and a two-digit slot. Rows at minutes 00 to 04 all get slot 00, because
        /// int(round(minute/5,1))*5 is 0 for minutes 0 to 4; for example, minute 4 gives 0.8, which
        /// int turns into 0.
        /// </summary>
        public string TotalOutputTimeM = "";
        /// <summary>
        /// Last hourly energy rise and its bucket label, filled by AddToBank and AddToBankH.
        /// </summary>
        public float TotalOutputH = 0f;
        /// <summary>
        /// Set from the hourly energy query, whose slot is 00 for every minute of the hour. For
        /// minute 59, round(59/60,2) is 0.98 and int of that is 0, so one label covers the whole
        /// hour.
        /// </summary>
        public string TotalOutputTimeH = "";
        //定義型態所需傳遞Data之Property
        #region
        public float OutputPower
        {
            // Setters store values exactly as given, with no scaling or range check; the register
            // scaling happens in ReceiveToData before these setters are called.
            set { M_OutputPower = value; }
            get
            {
                return M_OutputPower;
            }
        }
        public float ACVolA
        {
            set { M_ACVolA = value; }
            get
            {
                return M_ACVolA;
            }
        }
        public float ACVolB
        {
            set { M_ACVolB = value; }
            get
            {
                return M_ACVolB;
            }
        }
        public float ACVolC
        {
            set { M_ACVolC = value; }
            get
            {
                return M_ACVolC;
            }
        }
        public float ACFrequency
        {
            set { M_ACFrequency = value; }
            get
            {
                return M_ACFrequency;
            }
        }
        public float ACOutCurrA
        {
            set { M_ACOutCurrA = value; }
            get
            {
                return M_ACOutCurrA;
            }
        }
        public float ACOutCurrB
        {
            set { M_ACOutCurrB = value; }
            get
            {
                return M_ACOutCurrB;
            }
        }
        public float ACOutCurrC
        {
            set { M_ACOutCurrC = value; }
            get
            {
                return M_ACOutCurrC;
            }
        }
        public float DCInputVolA
        {
            set { M_DCInputVolA = value; }
            get
            {
                return M_DCInputVolA;
            }
        }
        public float DCInputVolB
        {
            set { M_DCInputVolB = value; }
            get
            {
                return M_DCInputVolB;
            }
        }
        public float DCInputCurrA
        {
            set { M_DCInputCurrA = value; }
            get
            {
                return M_DCInputCurrA;
            }
        }
        public float DCInputCurrB
        {
            set { M_DCInputCurrB = value; }
            get
            {
                return M_DCInputCurrB;
            }
        }
        public float DCBusPosVol
        {
            set { M_DCBusPosVol = value; }
            get
            {
                return M_DCBusPosVol;
            }
        }
        public float DCBusNegaVol
        {
            set { M_DCBusNegaVol = value; }
            get
            {
                return M_DCBusNegaVol;
            }
        }
        public float InternalTemp
        {
            set { M_InternalTemp = value; }
            get
            {
                // Only the getter converts. The setter stores the raw register, so the field keeps
                // the unsigned value, while AddToBank, which reads this property and not the
                // field, stores the signed one.
                float ReturnValue = 0;
                //若InternalTemp大於32768則該值為負數
                if (M_InternalTemp >= 32768)
                {
                    // The sensor sends a 16-bit two's-complement value held in a float. Raw 65526
                    // becomes -(65535 - 65526 + 1) = -10, and raw 32768 becomes -32768. Values up
                    // to 32767 pass through unchanged.
                    ReturnValue = -(65535 - M_InternalTemp + 1);
                }
                else
                {
                    ReturnValue = M_InternalTemp;
                }
                return ReturnValue;
            }
        }
        public float HeatSinkTemp
        {
            set { M_HeatSinkTemp = value; }
            get
            {
                // The conversion works on the float field, so raw values from 32768 to 65535 map
                // to -32768 through -1; 65535 gives -(65535 - 65535 + 1) = -1. A field cleared to
                // 0 takes the pass-through branch and reads 0.
                float ReturnValue = 0;
                //若HeatSinkTemp大於32768則該值為負數
                if (M_HeatSinkTemp >= 32768)
                {
                    // Same 16-bit sign conversion as InternalTemp: raw 65531 gives -5.
                    ReturnValue = -(65535 - M_HeatSinkTemp + 1);
                }
                else
                {
                    ReturnValue = M_HeatSinkTemp;
                }
                return ReturnValue;
            }
        }
        public float InputPowerA
        {
            set { M_InputPowerA = value; }
            get
            {
                return M_InputPowerA;
            }
        }
        public float InputPowerB
        {
            set { M_InputPowerB = value; }
            get
            {
                return M_InputPowerB;
            }
        }
        public float TotalOutPower
        {
            // This setter has no rising check. ReceiveToData guards its own writes before calling
            // it, while ReceiveTotalOutputPower and any outside caller can set any value here,
            // higher or lower.
            set { M_TotalOutPower = value; }
            get
            {
                return M_TotalOutPower;
            }
        }
        #endregion

        //建構子...建立資料庫及資料表
        public InverterDataType(int Index, int DataType)
        {
            // The database and tables are created before they are initialised; the two calls
            // depend on this order.
            CreatDB(Index, DataType);
            InitDataBase(Index, DataType);
        }
        #region
        /// <summary>
        /// Appends one row to [AllEvent], stamped with the current local time.
        /// </summary>
        public override void AddEventToBank(string EventType, string MachineName, int Index, string EventStatus)
        {
            string SqlString = "Insert Into [AllEvent] ([Date],[EventType],[MachineName],[EventIndex]) Values(@date,@EventT,@MachN,@EventI)";
            // Open is not guarded by a state check here, so EventConn must be closed on entry. An
            // already open connection makes Open throw before the try block is reached.
            EventConn.Open();
            OleDbCommand Comm = new OleDbCommand(SqlString, EventConn);
            // OleDb binds these parameters by position, so the Add calls must stay in the same
            // order as the placeholders in SqlString. The names only serve the lookups by name
            // below.
            Comm.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            Comm.Parameters.Add(new OleDbParameter("@EventT", OleDbType.VarChar));
            Comm.Parameters.Add(new OleDbParameter("@MachN", OleDbType.VarChar));
            Comm.Parameters.Add(new OleDbParameter("@EventI", OleDbType.VarChar));
            // The event is stamped with the time of this call, not with any reading's time, and
            // the stamp is passed as text to a timestamp parameter.
            Comm.Parameters["@date"].Value = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            Comm.Parameters["@EventT"].Value = EventType;
            Comm.Parameters["@MachN"].Value = MachineName;
            // Index and status are packed into one text column, e.g. Index 3 and status "ON" store
            // "3,ON".
            Comm.Parameters["@EventI"].Value = Index.ToString() + "," + EventStatus;
            try
            {
                // Insert failures are swallowed so that a missing value does not stop the service;
                // the event is then simply not recorded.
                Comm.ExecuteNonQuery();
                //無此ByPass，在有空值時便會發生Crash
            }
            catch
            {}
            finally
            {
                // EventConn is closed whether or not the insert succeeded.
                EventConn.Close();
                Comm.Dispose();
            }
        }
        #endregion
        #region
        /// <summary>
        /// Deletes raw, hourly, five-minute and event rows dated before the cutoff day. With
        /// RetentionDays "30" run on the 31st, rows up to the end of the 1st are removed and the
        /// 1st day's successor onward is kept.
        /// </summary>
        public override void ClearDBData(string RetentionDays)
        {
            // Convert.ToInt16 throws on non-numeric text or values above 32767, before anything is
            // deleted.
            int DBRetentionDays = System.Convert.ToInt16(RetentionDays);
            // Only the date part of deleteDate is used below. RetentionDays "7" run on the 10th
            // gives the 3rd as cutoff, so rows dated the 2nd and earlier are removed. "0" removes
            // everything before today, and a negative count moves the cutoff into the future, so
            // today's rows go as well.
            System.DateTime deleteDate = System.DateTime.Now.AddDays(-DBRetentionDays);
            //處理正常Data
            string SqlString = "";
            // The comparison is on text. Zero-padded yyyy/MM/dd sorts the same as the date, so "<"
            // keeps whole days and the cutoff day itself survives. conn is opened here if closed.
            if (conn.State == System.Data.ConnectionState.Closed)
            {
                // conn is not closed later in this method, so it remains open on return. The other
                // methods check its state before opening and therefore reuse it as it is.
                conn.Open();
            }
            SqlString = "Delete From " + MyTableName + " Where Format(date, 'yyyy/MM/dd')<'" + deleteDate.ToString("yyyy/MM/dd") + "'";
            OleDbCommand Comm = new OleDbCommand(SqlString, conn);
            // The three data deletes run in the order raw, hourly, five-minute, with no try block.
            // An exception from any of them leaves the method before the event table is touched.
            Comm.ExecuteNonQuery();
            ////處理正常Data統計(小時)
            SqlString = "Delete From " + (MyTableName + "H") + " Where Format(date, 'yyyy/MM/dd')<'" + deleteDate.ToString("yyyy/MM/dd") + "'";
            Comm = new OleDbCommand(SqlString, conn);
            Comm.ExecuteNonQuery();
            ////處理正常Data統計(五分鐘)
            SqlString = "Delete From " + (MyTableName + "M") + " Where Format(date, 'yyyy/MM/dd')<'" + deleteDate.ToString("yyyy/MM/dd") + "'";
            Comm = new OleDbCommand(SqlString, conn);
            Comm.ExecuteNonQuery();

            //處理Event
            EventConn.Open();
            // EventConn, opened just above without a state check, must be closed on entry. The
            // finally block closes it whether this delete succeeds or throws.
            SqlString = "Delete From [AllEvent] Where Format(date, 'yyyy/MM/dd')<'" + deleteDate.ToString("yyyy/MM/dd") + "'";
            Comm = new OleDbCommand(SqlString, EventConn);
            try
            {
                Comm.ExecuteNonQuery();
            }
            finally
            {
                EventConn.Close();
            }
        }
        #endregion
        #region
        /// <summary>
        /// Writes one raw row from the current properties on every call. When Dt is at second 0 of
        /// a minute divisible by five, it also builds the five-minute row for the previous window,
        /// and at second 0 of minute 0 it also builds the hourly row for the previous hour; at
        /// 13:00:00 both run, five-minute first. Summaries are made only when the caller passes
        /// such exact times, so a call at 13:00:01 writes the raw row alone.
        /// </summary>
        public override void AddToBank(System.DateTime Dt)
        {
            //新增到data...隨時
            string SqlString = "";
            SqlString = "Insert Into [" + MyTableName + "] ([Date],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]) ";
            SqlString += "Values(@date,@OutputPower,@ACVolPhaseA,@ACVolPhaseB,@ACVolPhaseC,@ACFrequency,@ACOutCurrA,@ACOutCurrB,@ACOutCurrC,@DCInputVolA,@DCInputVolB,@DCInputCurrA,@DCInputCurrB,@DCBusPosVol,@DCBusNegaVol,@InternalTemp,@HeatSinkTemp,@InputPowerA,@InputPowerB,@TotalOutPower)";
            // conn is opened only if closed and is closed again at the end of the method. Each
            // call therefore starts and ends with the connection closed when nothing throws.
            if (conn.State == System.Data.ConnectionState.Closed)
            {
                conn.Open();
            }
            OleDbCommand Comm = new OleDbCommand(SqlString, conn);
            // OleDb binds by position, so this list follows the column order of SqlString. An Add
            // moved out of order would put values into the wrong columns without raising any
            // error.
            Comm.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            Comm.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseC", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACFrequency", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACOutCurrA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACOutCurrB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACOutCurrC", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputVolA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputVolB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputCurrA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputCurrB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCBusPosVol", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCBusNegaVol", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@InternalTemp", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@HeatSinkTemp", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@InputPowerA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@InputPowerB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@TotalOutPower", OleDbType.Single));
            //對各參數Parameters的Value作初始化之設定
            Comm.Parameters["@date"].Value = Dt.ToString("yyyy/MM/dd HH:mm:ss");
            // Dt is sent as text to the second, so 13:05:00.750 is stored as 13:05:00 with the
            // fraction dropped. Values are read through the properties, so the temperatures stored
            // are the sign-converted ones, and every value is whatever ReceiveToData or ClearData
            // last left, including zeros after a clear.
            Comm.Parameters["@OutputPower"].Value = OutputPower;
            Comm.Parameters["@ACVolPhaseA"].Value = ACVolA;
            Comm.Parameters["@ACVolPhaseB"].Value = ACVolB;
            Comm.Parameters["@ACVolPhaseC"].Value = ACVolC;
            Comm.Parameters["@ACFrequency"].Value = ACFrequency;
            Comm.Parameters["@ACOutCurrA"].Value = ACOutCurrA;
            Comm.Parameters["@ACOutCurrB"].Value = ACOutCurrB;
            Comm.Parameters["@ACOutCurrC"].Value = ACOutCurrC;
            Comm.Parameters["@DCInputVolA"].Value = DCInputVolA;
            Comm.Parameters["@DCInputVolB"].Value = DCInputVolB;
            Comm.Parameters["@DCInputCurrA"].Value = DCInputCurrA;
            Comm.Parameters["@DCInputCurrB"].Value = DCInputCurrB;
            Comm.Parameters["@DCBusPosVol"].Value = DCBusPosVol;
            Comm.Parameters["@DCBusNegaVol"].Value = DCBusNegaVol;
            Comm.Parameters["@InternalTemp"].Value = InternalTemp;
            Comm.Parameters["@HeatSinkTemp"].Value = HeatSinkTemp;
            Comm.Parameters["@InputPowerA"].Value = InputPowerA;
            Comm.Parameters["@InputPowerB"].Value = InputPowerB;
            Comm.Parameters["@TotalOutPower"].Value = TotalOutPower;
            // A failed raw insert is swallowed so the five-minute and hourly statistics below
            // still run in the same call.
            try
            {
                Comm.ExecuteNonQuery();
            }
            catch { }
            
            //統計資料五分鐘...
            if ((Dt.Minute == 0 || Dt.Minute % 5 == 0) && Dt.Second == 0)
            {
                //統計五分鐘內Data平均值
                string SD, ED;
                // For Dt = 12:05:00, SD is "12:00" and ED is "12:04", so the window is minutes 00
                // through 04 of the previous five minutes. The row just inserted at 12:05 belongs
                // to the next window.
                System.DateTime tt = Dt;
                tt = tt.AddMinutes(-5);
                SD = tt.ToString("yyyy/MM/dd HH:mm");
                tt = Dt;
                tt = tt.AddMinutes(-1);      
                ED = tt.ToString("yyyy/MM/dd HH:mm");

                // Each reading is averaged and rounded to two decimals, but the energy counter
                // takes MAX, the highest count in the window. AddToBankM instead sums OutputPower
                // and averages the counter.
                SqlString = "select ROUND(AVG([OutputPower]),2), ROUND(AVG([ACVolPhaseA]),2), ROUND(AVG([ACVolPhaseB]),2), ROUND(AVG([ACVolPhaseC]),2),ROUND(AVG([ACFrequency]),2)";
                SqlString += ", ROUND(AVG([ACOutputCurrentA]),2), ROUND(AVG([ACOutputCurrentB]),2), ROUND(AVG([ACOutputCurrentC]),2), ROUND(AVG([DC1InputVol]),2), ROUND(AVG([DC2InputVol]),2), ROUND(AVG([DC1InputCurrent]),2), ROUND(AVG([DC2InputCurrent]),2), ROUND(AVG([DCBusPositiveVol]),2)";
                SqlString += ", ROUND(AVG([DCBusNegativeVol]),2), ROUND(AVG([InternalTemper]),2), ROUND(AVG([HeatSinkTemper]),2), ROUND(AVG([InputPowerA]),2), ROUND(AVG([InputPowerB]),2), ROUND(MAX([TotalOutputPower]),2)";
                string SQLAvg = SqlString;
                // Only rows where either DC input has voltage are averaged, so night rows do not
                // pull the averages toward zero. An aggregate with no GROUP BY always returns
                // exactly one row, even when no rows match, so Rows[0] below always exists. Each
                // column is then DBNull.
                SQLAvg += " From " + MyTableName + " where ( DC1InputVol>0 OR DC2InputVol>0) and Format(Date, 'yyyy/mm/dd hh:MM') Between '" + SD + "' and '" + ED + "'";
                // conn was opened above, so Fill uses it as it is and leaves it open for the
                // insert that follows. An exception from Fill is not caught here.
                OleDbDataAdapter DataAdapter = new OleDbDataAdapter(SQLAvg, conn);
                System.Data.DataSet Tdata = new System.Data.DataSet();
                // The table label given to Fill is not used; every read below goes through
                // Tables[0].
                DataAdapter.Fill(Tdata, "MyTableName");

                //新增到data_M...五分鐘
                SqlString = "Insert Into [" + (MyTableName + "M") + "] ([Date],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]) ";
                SqlString += "Values(@date,@OutputPower,@ACVolPhaseA,@ACVolPhaseB,@ACVolPhaseC,@ACFrequency,@ACOutCurrA,@ACOutCurrB,@ACOutCurrC,@DCInputVolA,@DCInputVolB,@DCInputCurrA,@DCInputCurrB,@DCBusPosVol,@DCBusNegaVol,@InternalTemp,@HeatSinkTemp,@InputPowerA,@InputPowerB,@TotalOutPower)";
                // The five-minute row is stamped with the window start: Dt minus five minutes with
                // the seconds forced to 00, so Dt 12:05:00 gives 12:00:00, the same minute as SD.
                Comm = new OleDbCommand(SqlString, conn);
                Comm.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
                Comm.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseA", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseB", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseC", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACFrequency", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACOutCurrA", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACOutCurrB", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACOutCurrC", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCInputVolA", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCInputVolB", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCInputCurrA", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCInputCurrB", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCBusPosVol", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCBusNegaVol", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@InternalTemp", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@HeatSinkTemp", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@InputPowerA", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@InputPowerB", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@TotalOutPower", OleDbType.Single));
                //對各參數Parameters的Value作初始化之設定
                Comm.Parameters["@date"].Value = Dt.AddMinutes(-5).ToString("yyyy/MM/dd HH:mm:00");
                // Convert.ToString of DBNull gives "", so an empty window stores 0 for every
                // column instead of throwing.
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][0]) == "") Comm.Parameters["@OutputPower"].Value = 0; else Comm.Parameters["@OutputPower"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][0]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][1]) == "") Comm.Parameters["@ACVolPhaseA"].Value = 0; else Comm.Parameters["@ACVolPhaseA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][1]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][2]) == "") Comm.Parameters["@ACVolPhaseB"].Value = 0; else Comm.Parameters["@ACVolPhaseB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][2]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][3]) == "") Comm.Parameters["@ACVolPhaseC"].Value = 0; else Comm.Parameters["@ACVolPhaseC"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][3]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][4]) == "") Comm.Parameters["@ACFrequency"].Value = 0; else Comm.Parameters["@ACFrequency"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][4]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][5]) == "") Comm.Parameters["@ACOutCurrA"].Value = 0; else Comm.Parameters["@ACOutCurrA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][5]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][6]) == "") Comm.Parameters["@ACOutCurrB"].Value = 0; else Comm.Parameters["@ACOutCurrB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][6]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][7]) == "") Comm.Parameters["@ACOutCurrC"].Value = 0; else Comm.Parameters["@ACOutCurrC"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][7]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][8]) == "") Comm.Parameters["@DCInputVolA"].Value = 0; else Comm.Parameters["@DCInputVolA"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][8]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][9]) == "") Comm.Parameters["@DCInputVolB"].Value = 0; else Comm.Parameters["@DCInputVolB"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][9]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][10]) == "") Comm.Parameters["@DCInputCurrA"].Value = 0; else Comm.Parameters["@DCInputCurrA"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][10]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][11]) == "") Comm.Parameters["@DCInputCurrB"].Value = 0; else Comm.Parameters["@DCInputCurrB"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][11]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][12]) == "") Comm.Parameters["@DCBusPosVol"].Value = 0; else Comm.Parameters["@DCBusPosVol"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][12]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][13]) == "") Comm.Parameters["@DCBusNegaVol"].Value = 0; else Comm.Parameters["@DCBusNegaVol"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][13]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][14]) == "") Comm.Parameters["@InternalTemp"].Value = 0; else Comm.Parameters["@InternalTemp"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][14]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][15]) == "") Comm.Parameters["@HeatSinkTemp"].Value = 0; else Comm.Parameters["@HeatSinkTemp"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][15]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][16]) == "") Comm.Parameters["@InputPowerA"].Value = 0; else Comm.Parameters["@InputPowerA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][16]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][17]) == "") Comm.Parameters["@InputPowerB"].Value = 0; else Comm.Parameters["@InputPowerB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][17]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][18]) == "") Comm.Parameters["@TotalOutPower"].Value = 0; else Comm.Parameters["@TotalOutPower"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][18]);
                try
                {
                    // A failed five-minute insert is swallowed, and the energy query below still
                    // runs and refreshes TotalOutputM.
                    Comm.ExecuteNonQuery();
                }
                catch { }

                //抓五分鐘Total Out Power
                SqlString = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',Date)/5,1))*5,\"00\") as [Time] ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM ";
                SqlString += MyTableName + " where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd hh:MM') Between '" + SD + "' and '" + ED + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/5,1))*5,\"00\")";
                string SQLAvg1 = SqlString;
                DataAdapter = new OleDbDataAdapter(SQLAvg1, conn);
                Tdata = new System.Data.DataSet();
                // Because this query has a GROUP BY, a window with no producing rows gives a table
                // with no rows at all, unlike the ungrouped average query above, which always
                // gives one row.
                DataAdapter.Fill(Tdata, "MyTableName1");
                // With no producing rows the result table is empty, and Rows[0] throws.
                // TotalOutputM then falls to 0, and TotalOutputTimeM keeps its previous text.
                try
                {
                    // If Rows[0] exists but column 1 cannot be converted, the label has already
                    // been updated here while TotalOutputM falls to 0.
                    TotalOutputTimeM = Tdata.Tables[0].Rows[0][0].ToString();
                    TotalOutputM = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][1]);
                }
                catch { TotalOutputM = 0; }
            }

            //統計資料一小時...
            if (Dt.Minute == 0 && Dt.Second == 0)
            {
                //統計一小時內Data平均值
                string SD;
                // For Dt = 13:00:00, SD is "yyyy/MM/dd 12", covering every raw row in hour 12. The
                // new row is stamped 12:00:00.
                System.DateTime tt = Dt;
                tt = tt.AddHours(-1);
                SD = tt.ToString("yyyy/MM/dd HH");
                SqlString = "select ROUND(AVG([OutputPower]),2), ROUND(AVG([ACVolPhaseA]),2), ROUND(AVG([ACVolPhaseB]),2), ROUND(AVG([ACVolPhaseC]),2), ROUND(AVG([ACFrequency]),2)";
                SqlString += ", ROUND(AVG([ACOutputCurrentA]),2), ROUND(AVG([ACOutputCurrentB]),2), ROUND(AVG([ACOutputCurrentC]),2), ROUND(AVG([DC1InputVol]),2), ROUND(AVG([DC2InputVol]),2), ROUND(AVG([DC1InputCurrent]),2), ROUND(AVG([DC2InputCurrent]),2), ROUND(AVG([DCBusPositiveVol]),2)";
                SqlString += ", ROUND(AVG([DCBusNegativeVol]),2), ROUND(AVG([InternalTemper]),2), ROUND(AVG([HeatSinkTemper]),2), ROUND(AVG([InputPowerA]),2), ROUND(AVG([InputPowerB]),2), ROUND(MAX([TotalOutputPower]),2)";
                string SQLAvg = SqlString;
                // Rows count only when a DC input has voltage, as in the five-minute average. An
                // hour with no such rows returns one row of DBNull values, and zeros are stored.
                SQLAvg += " From " + MyTableName + " where ( DC1InputVol>0 OR DC2InputVol>0) and Format(Date, 'yyyy/mm/dd HH') = '" + SD + "'";
                OleDbDataAdapter DataAdapter = new OleDbDataAdapter(SQLAvg, conn);
                System.Data.DataSet Tdata = new System.Data.DataSet();
                DataAdapter.Fill(Tdata, "MyTableName1");

                //新增到data_H...小時
                SqlString = "Insert Into [" + (MyTableName + "H") + "] ([Date],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]) ";
                SqlString += "Values(@date,@OutputPower,@ACVolPhaseA,@ACVolPhaseB,@ACVolPhaseC,@ACFrequency,@ACOutCurrA,@ACOutCurrB,@ACOutCurrC,@DCInputVolA,@DCInputVolB,@DCInputCurrA,@DCInputCurrB,@DCBusPosVol,@DCBusNegaVol,@InternalTemp,@HeatSinkTemp,@InputPowerA,@InputPowerB,@TotalOutPower)";
                // The hourly row is stamped with the start of the summarised hour, so Dt 13:00:00
                // gives 12:00:00.
                Comm = new OleDbCommand(SqlString, conn);
                Comm.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
                Comm.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseA", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseB", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseC", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACFrequency", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACOutCurrA", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACOutCurrB", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@ACOutCurrC", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCInputVolA", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCInputVolB", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCInputCurrA", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCInputCurrB", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCBusPosVol", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@DCBusNegaVol", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@InternalTemp", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@HeatSinkTemp", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@InputPowerA", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@InputPowerB", OleDbType.Single));
                Comm.Parameters.Add(new OleDbParameter("@TotalOutPower", OleDbType.Single));
                //對各參數Parameters的Value作初始化之設定
                Comm.Parameters["@date"].Value = Dt.AddHours(-1).ToString("yyyy/MM/dd HH:00:00");
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][0]) == "") Comm.Parameters["@OutputPower"].Value = 0; else Comm.Parameters["@OutputPower"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][0]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][1]) == "") Comm.Parameters["@ACVolPhaseA"].Value = 0; else Comm.Parameters["@ACVolPhaseA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][1]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][2]) == "") Comm.Parameters["@ACVolPhaseB"].Value = 0; else Comm.Parameters["@ACVolPhaseB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][2]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][3]) == "") Comm.Parameters["@ACVolPhaseC"].Value = 0; else Comm.Parameters["@ACVolPhaseC"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][3]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][4]) == "") Comm.Parameters["@ACFrequency"].Value = 0; else Comm.Parameters["@ACFrequency"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][4]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][5]) == "") Comm.Parameters["@ACOutCurrA"].Value = 0; else Comm.Parameters["@ACOutCurrA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][5]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][6]) == "") Comm.Parameters["@ACOutCurrB"].Value = 0; else Comm.Parameters["@ACOutCurrB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][6]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][7]) == "") Comm.Parameters["@ACOutCurrC"].Value = 0; else Comm.Parameters["@ACOutCurrC"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][7]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][8]) == "") Comm.Parameters["@DCInputVolA"].Value = 0; else Comm.Parameters["@DCInputVolA"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][8]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][9]) == "") Comm.Parameters["@DCInputVolB"].Value = 0; else Comm.Parameters["@DCInputVolB"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][9]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][10]) == "") Comm.Parameters["@DCInputCurrA"].Value = 0; else Comm.Parameters["@DCInputCurrA"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][10]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][11]) == "") Comm.Parameters["@DCInputCurrB"].Value = 0; else Comm.Parameters["@DCInputCurrB"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][11]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][12]) == "") Comm.Parameters["@DCBusPosVol"].Value = 0; else Comm.Parameters["@DCBusPosVol"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][12]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][13]) == "") Comm.Parameters["@DCBusNegaVol"].Value = 0; else Comm.Parameters["@DCBusNegaVol"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][13]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][14]) == "") Comm.Parameters["@InternalTemp"].Value = 0; else Comm.Parameters["@InternalTemp"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][14]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][15]) == "") Comm.Parameters["@HeatSinkTemp"].Value = 0; else Comm.Parameters["@HeatSinkTemp"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][15]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][16]) == "") Comm.Parameters["@InputPowerA"].Value = 0; else Comm.Parameters["@InputPowerA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][16]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][17]) == "") Comm.Parameters["@InputPowerB"].Value = 0; else Comm.Parameters["@InputPowerB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][17]);
                if (System.Convert.ToString(Tdata.Tables[0].Rows[0][18]) == "") Comm.Parameters["@TotalOutPower"].Value = 0; else Comm.Parameters["@TotalOutPower"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][18]);
                try
                {
                    // A failed hourly insert is swallowed, and the hourly energy query below still
                    // runs.
                    Comm.ExecuteNonQuery();
                }
                catch { }

                //抓一小時Total Out Power
                SqlString = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\") as [Time]  ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM ";
                SqlString += MyTableName + " where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd HH') = '" + SD + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\")";
                string SQLAvg1 = SqlString;
                DataAdapter = new OleDbDataAdapter(SQLAvg1, conn);
                Tdata = new System.Data.DataSet();
                DataAdapter.Fill(Tdata, "MyTableName2");
                // An empty result, meaning no producing rows in the hour, makes Rows[0] throw.
                // TotalOutputH is then 0 and TotalOutputTimeH keeps its last value.
                try
                {
                    TotalOutputTimeH = Tdata.Tables[0].Rows[0][0].ToString();
                    TotalOutputH = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][1]);
                }
                catch 
                { 
                    TotalOutputH = 0;
                    DataAdapter.Dispose();
                }

            }

            // Any exception from a DataAdapter.Fill above leaves this method before this point,
            // with conn still open.
            if (conn.State == System.Data.ConnectionState.Open)
            {
                conn.Close();
            }
            Comm.Dispose();
        }
        #endregion
        #region
        //五分鐘統計
        public override void AddToBankM(System.DateTime Dtime, float TotalOutputValue)
        {
            // Builds the five-minute row for the window before Dtime on demand and refreshes
            // TotalOutputM and TotalOutputTimeM, like the five-minute block of AddToBank but with
            // no boundary check on Dtime. Two columns differ: OutputPower is summed and the
            // counter is averaged, so rows written here and by AddToBank for the same window do
            // not match.
            if (conn.State == System.Data.ConnectionState.Closed)
            {
                conn.Open();
            }
            string SD, ED;
            System.DateTime tt = Dtime;
            tt = tt.AddMinutes(-5);
            // Dtime need not be on a boundary. For 12:07:30, SD is 12:02 and ED is 12:06, and the
            // row is stamped 12:02:00; the rows in such a window can fall into two five-minute
            // slots, and only the first grouped row is read below.
            SD = tt.ToString("yyyy/MM/dd HH:mm");
            tt = Dtime;
            tt = tt.AddMinutes(-1);
            ED = tt.ToString("yyyy/MM/dd HH:mm");


            // SUM of OutputPower over the window, e.g. five rows of 10.00 store 50.00. The other
            // columns are averages.
            string SqlString = "select ROUND(SUM([OutputPower]),2), ROUND(AVG([ACVolPhaseA]),2), ROUND(AVG([ACVolPhaseB]),2), ROUND(AVG([ACVolPhaseC]),2),ROUND(AVG([ACFrequency]),2)";
            SqlString += ", ROUND(AVG([ACOutputCurrentA]),2), ROUND(AVG([ACOutputCurrentB]),2), ROUND(AVG([ACOutputCurrentC]),2), ROUND(AVG([DC1InputVol]),2), ROUND(AVG([DC2InputVol]),2), ROUND(AVG([DC1InputCurrent]),2), ROUND(AVG([DC2InputCurrent]),2), ROUND(AVG([DCBusPositiveVol]),2)";
            // The counter is averaged here, so rows of 100 and 110 store 105, where AddToBank's
            // five-minute block would store the maximum, 110.
            SqlString += ", ROUND(AVG([DCBusNegativeVol]),2), ROUND(AVG([InternalTemper]),2), ROUND(AVG([HeatSinkTemper]),2), ROUND(AVG([InputPowerA]),2), ROUND(AVG([InputPowerB]),2), ROUND(AVG([TotalOutputPower]),2)";
            string SQLAvg = SqlString;
            SQLAvg += " From " + MyTableName + " where ( DC1InputVol>0 OR DC2InputVol>0) and Format(Date, 'yyyy/mm/dd hh:MM') Between '" + SD + "' and '" + ED + "'";
            OleDbDataAdapter DataAdapter = new OleDbDataAdapter(SQLAvg, conn);
            System.Data.DataSet Tdata = new System.Data.DataSet();
            // This Fill and the later one sit outside the try/finally, so an exception from either
            // propagates to the caller and leaves conn open.
            DataAdapter.Fill(Tdata, "MyTableName");
            //新增到data_M...五分鐘
            string SqlString1 = "";
            SqlString1 = "Insert Into [" + (MyTableName + "M") + "] ([Date],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]) ";
            SqlString1 += "Values(@date,@OutputPower,@ACVolPhaseA,@ACVolPhaseB,@ACVolPhaseC,@ACFrequency,@ACOutCurrA,@ACOutCurrB,@ACOutCurrC,@DCInputVolA,@DCInputVolB,@DCInputCurrA,@DCInputCurrB,@DCBusPosVol,@DCBusNegaVol,@InternalTemp,@HeatSinkTemp,@InputPowerA,@InputPowerB,@TotalOutPower)";
            OleDbCommand Comm = new OleDbCommand(SqlString1, conn);
            Comm.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            Comm.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseC", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACFrequency", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACOutCurrA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACOutCurrB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACOutCurrC", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputVolA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputVolB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputCurrA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputCurrB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCBusPosVol", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCBusNegaVol", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@InternalTemp", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@HeatSinkTemp", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@InputPowerA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@InputPowerB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@TotalOutPower", OleDbType.Single));
            //對各參數Parameters的Value作初始化之設定
            Comm.Parameters["@date"].Value = Dtime.AddMinutes(-5).ToString("yyyy/MM/dd HH:mm:00");
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][0]) == "") Comm.Parameters["@OutputPower"].Value = 0; else Comm.Parameters["@OutputPower"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][0]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][1]) == "") Comm.Parameters["@ACVolPhaseA"].Value = 0; else Comm.Parameters["@ACVolPhaseA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][1]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][2]) == "") Comm.Parameters["@ACVolPhaseB"].Value = 0; else Comm.Parameters["@ACVolPhaseB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][2]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][3]) == "") Comm.Parameters["@ACVolPhaseC"].Value = 0; else Comm.Parameters["@ACVolPhaseC"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][3]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][4]) == "") Comm.Parameters["@ACFrequency"].Value = 0; else Comm.Parameters["@ACFrequency"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][4]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][5]) == "") Comm.Parameters["@ACOutCurrA"].Value = 0; else Comm.Parameters["@ACOutCurrA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][5]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][6]) == "") Comm.Parameters["@ACOutCurrB"].Value = 0; else Comm.Parameters["@ACOutCurrB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][6]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][7]) == "") Comm.Parameters["@ACOutCurrC"].Value = 0; else Comm.Parameters["@ACOutCurrC"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][7]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][8]) == "") Comm.Parameters["@DCInputVolA"].Value = 0; else Comm.Parameters["@DCInputVolA"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][8]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][9]) == "") Comm.Parameters["@DCInputVolB"].Value = 0; else Comm.Parameters["@DCInputVolB"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][9]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][10]) == "") Comm.Parameters["@DCInputCurrA"].Value = 0; else Comm.Parameters["@DCInputCurrA"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][10]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][11]) == "") Comm.Parameters["@DCInputCurrB"].Value = 0; else Comm.Parameters["@DCInputCurrB"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][11]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][12]) == "") Comm.Parameters["@DCBusPosVol"].Value = 0; else Comm.Parameters["@DCBusPosVol"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][12]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][13]) == "") Comm.Parameters["@DCBusNegaVol"].Value = 0; else Comm.Parameters["@DCBusNegaVol"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][13]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][14]) == "") Comm.Parameters["@InternalTemp"].Value = 0; else Comm.Parameters["@InternalTemp"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][14]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][15]) == "") Comm.Parameters["@HeatSinkTemp"].Value = 0; else Comm.Parameters["@HeatSinkTemp"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][15]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][16]) == "") Comm.Parameters["@InputPowerA"].Value = 0; else Comm.Parameters["@InputPowerA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][16]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][17]) == "") Comm.Parameters["@InputPowerB"].Value = 0; else Comm.Parameters["@InputPowerB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][17]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][18]) == "") Comm.Parameters["@TotalOutPower"].Value = 0; else Comm.Parameters["@TotalOutPower"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][18]);
            try
            {
                // A failed insert is swallowed so that TotalOutputM is still refreshed by the
                // query below.
                Comm.ExecuteNonQuery();
            }
            catch { }
            //抓五分鐘Total Out Power
            SqlString = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',Date)/5,1))*5,\"00\") as [Time] ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM ";
            SqlString += MyTableName + " where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd hh:MM') Between '" + SD + "' and '" + ED + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/5,1))*5,\"00\")";
            string SQLAvg1 = SqlString;
            DataAdapter = new OleDbDataAdapter(SQLAvg1, conn);
            Tdata = new System.Data.DataSet();
            // As in AddToBank, a grouped result with no producing rows has no rows. The inner
            // catch turns that into TotalOutputM = 0, while TotalOutputTimeM keeps its last text.
            DataAdapter.Fill(Tdata, "MyTableName1");
            
            // The finally block closes conn and releases the command and adapter even when reading
            // the energy row fails.
            try
            {
                try
                {
                    TotalOutputTimeM = Tdata.Tables[0].Rows[0][0].ToString();
                    TotalOutputM = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][1]);
                }
                catch { TotalOutputM = 0; }
            }
            finally
            {
                // conn is closed unconditionally, even if it was already open before this method
                // was called.
                conn.Close();
                Comm.Dispose();
                DataAdapter.Dispose();
            }
        }
        #endregion
        #region
        /// <summary>
        /// Returns only the five-minute counter rise for the window ending one minute before Dtime,
        /// without writing anything. It returns 0 when no producing rows fall in the window.
        /// </summary>
        public override float CalABSTotalOutM(System.DateTime Dtime)
        {
            // Uses the same window as AddToBankM: Dtime 13:00:00 covers 12:55 to 12:59, and a raw
            // row stored at 13:00:00 falls outside it.
            string SD, ED;
            System.DateTime tt = Dtime;
            tt = tt.AddMinutes(-5);
            SD = tt.ToString("yyyy/MM/dd HH:mm");
            tt = Dtime;
            tt = tt.AddMinutes(-1);
            ED = tt.ToString("yyyy/MM/dd HH:mm");

            //抓五分鐘Total Out Power
            string SqlString = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',Date)/5,1))*5,\"00\") as [Time] ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM ";
            SqlString += MyTableName + " where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd hh:MM') Between '" + SD + "' and '" + ED + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/5,1))*5,\"00\")";
            string SQLAvg1 = SqlString;
            // conn is opened only after the SQL is built and is closed in the finally below, even
            // when the caller had it open.
            if (conn.State == System.Data.ConnectionState.Closed)
            {
                conn.Open();
            }
            OleDbDataAdapter DataAdapter = new OleDbDataAdapter(SQLAvg1, conn);
            System.Data.DataSet Tdata = new System.Data.DataSet();
            // Fill runs before the try, so an exception from it propagates to the caller and
            // leaves conn open.
            DataAdapter.Fill(Tdata, "MyTableName");
            float SQLDB = 0;
            try
            {
                try
                {
                    // Column 1 is Max - Min of the counter; for example, 131200 - 131172 gives 28.
                    SQLDB = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][1]);
                }
                catch { SQLDB = 0; }
            }
            finally
            {
                conn.Close();
                DataAdapter.Dispose();
            }
            return SQLDB;
        }
        #endregion
        #region
        //一小時傳入的TotalOutputValue並無作用
        public override void AddToBankH(System.DateTime Dtime, float TotalOutputValue)
        {
            // Builds the hourly row for the hour before Dtime on demand and refreshes TotalOutputH
            // and TotalOutputTimeH. Any minute of Dtime works: 13:20:00 summarises hour 12 and
            // stamps the row 12:00:00.
            if (conn.State == System.Data.ConnectionState.Closed)
            {
                conn.Open();
            }
            string SD;
            System.DateTime tt = Dtime;
            tt = tt.AddHours(-1);
            // Only the hour text is kept, so Dtime 13:00:00 and 13:59:59 both summarise hour 12.
            SD = tt.ToString("yyyy/MM/dd HH");

            // OutputPower is summed here, so sixty rows of 10.00 store 600.00, where AddToBank's
            // hourly block would store their average, 10.00.
            string SqlString = "select ROUND(SUM([OutputPower]),2), ROUND(AVG([ACVolPhaseA]),2), ROUND(AVG([ACVolPhaseB]),2), ROUND(AVG([ACVolPhaseC]),2), ROUND(AVG([ACFrequency]),2)";
            SqlString += ", ROUND(AVG([ACOutputCurrentA]),2), ROUND(AVG([ACOutputCurrentB]),2), ROUND(AVG([ACOutputCurrentC]),2), ROUND(AVG([DC1InputVol]),2), ROUND(AVG([DC2InputVol]),2), ROUND(AVG([DC1InputCurrent]),2), ROUND(AVG([DC2InputCurrent]),2), ROUND(AVG([DCBusPositiveVol]),2)";
            // The counter is averaged, so rows of 100, 110 and 120 store 110, where AddToBank's
            // hourly block stores the maximum, 120.
            SqlString += ", ROUND(AVG([DCBusNegativeVol]),2), ROUND(AVG([InternalTemper]),2), ROUND(AVG([HeatSinkTemper]),2), ROUND(AVG([InputPowerA]),2), ROUND(AVG([InputPowerB]),2), ROUND(AVG([TotalOutputPower]),2)";
            string SQLAvg = SqlString;
            // Matches on the formatted hour text, so any minute within hour SD qualifies.
            SQLAvg += " From " + MyTableName + " where ( DC1InputVol>0 OR DC2InputVol>0) and Format(Date, 'yyyy/mm/dd HH') = '" + SD + "'";
            OleDbDataAdapter DataAdapter = new OleDbDataAdapter(SQLAvg, conn);
            System.Data.DataSet Tdata = new System.Data.DataSet();
            // Fill is outside the try/finally, so an exception here propagates to the caller and
            // leaves conn open.
            DataAdapter.Fill(Tdata, "MyTableName1");
            //新增到data_H...一小時
            string SqlString1 = "";
            SqlString1 = "Insert Into [" + (MyTableName + "H") + "] ([Date],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]) ";
            SqlString1 += "Values(@date,@OutputPower,@ACVolPhaseA,@ACVolPhaseB,@ACVolPhaseC,@ACFrequency,@ACOutCurrA,@ACOutCurrB,@ACOutCurrC,@DCInputVolA,@DCInputVolB,@DCInputCurrA,@DCInputCurrB,@DCBusPosVol,@DCBusNegaVol,@InternalTemp,@HeatSinkTemp,@InputPowerA,@InputPowerB,@TotalOutPower)";
            OleDbCommand Comm = new OleDbCommand(SqlString1, conn);
            Comm.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            Comm.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACVolPhaseC", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACFrequency", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACOutCurrA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACOutCurrB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@ACOutCurrC", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputVolA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputVolB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputCurrA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCInputCurrB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCBusPosVol", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@DCBusNegaVol", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@InternalTemp", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@HeatSinkTemp", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@InputPowerA", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@InputPowerB", OleDbType.Single));
            Comm.Parameters.Add(new OleDbParameter("@TotalOutPower", OleDbType.Single));
            //對各參數Parameters的Value作初始化之設定
            Comm.Parameters["@date"].Value = Dtime.AddHours(-1).ToString("yyyy/MM/dd HH:00:00");
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][0]) == "") Comm.Parameters["@OutputPower"].Value = 0; else Comm.Parameters["@OutputPower"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][0]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][1]) == "") Comm.Parameters["@ACVolPhaseA"].Value = 0; else Comm.Parameters["@ACVolPhaseA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][1]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][2]) == "") Comm.Parameters["@ACVolPhaseB"].Value = 0; else Comm.Parameters["@ACVolPhaseB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][2]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][3]) == "") Comm.Parameters["@ACVolPhaseC"].Value = 0; else Comm.Parameters["@ACVolPhaseC"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][3]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][4]) == "") Comm.Parameters["@ACFrequency"].Value = 0; else Comm.Parameters["@ACFrequency"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][4]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][5]) == "") Comm.Parameters["@ACOutCurrA"].Value = 0; else Comm.Parameters["@ACOutCurrA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][5]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][6]) == "") Comm.Parameters["@ACOutCurrB"].Value = 0; else Comm.Parameters["@ACOutCurrB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][6]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][7]) == "") Comm.Parameters["@ACOutCurrC"].Value = 0; else Comm.Parameters["@ACOutCurrC"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][7]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][8]) == "") Comm.Parameters["@DCInputVolA"].Value = 0; else Comm.Parameters["@DCInputVolA"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][8]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][9]) == "") Comm.Parameters["@DCInputVolB"].Value = 0; else Comm.Parameters["@DCInputVolB"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][9]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][10]) == "") Comm.Parameters["@DCInputCurrA"].Value = 0; else Comm.Parameters["@DCInputCurrA"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][10]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][11]) == "") Comm.Parameters["@DCInputCurrB"].Value = 0; else Comm.Parameters["@DCInputCurrB"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][11]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][12]) == "") Comm.Parameters["@DCBusPosVol"].Value = 0; else Comm.Parameters["@DCBusPosVol"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][12]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][13]) == "") Comm.Parameters["@DCBusNegaVol"].Value = 0; else Comm.Parameters["@DCBusNegaVol"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][13]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][14]) == "") Comm.Parameters["@InternalTemp"].Value = 0; else Comm.Parameters["@InternalTemp"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][14]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][15]) == "") Comm.Parameters["@HeatSinkTemp"].Value = 0; else Comm.Parameters["@HeatSinkTemp"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][15]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][16]) == "") Comm.Parameters["@InputPowerA"].Value = 0; else Comm.Parameters["@InputPowerA"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][16]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][17]) == "") Comm.Parameters["@InputPowerB"].Value = 0; else Comm.Parameters["@InputPowerB"].Value = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][17]);
            if (System.Convert.ToString(Tdata.Tables[0].Rows[0][18]) == "") Comm.Parameters["@TotalOutPower"].Value = 0; else Comm.Parameters["@TotalOutPower"].Value = System.Convert.ToDouble(Tdata.Tables[0].Rows[0][18]);
            try
            {
                Comm.ExecuteNonQuery();
            }
            catch { }

            //抓一小時Total Out Power
            SqlString = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\") as [Time]  ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM ";
            // Same hourly energy query as in AddToBank: one group per hour, holding Max - Min of
            // the counter over rows with OutputPower above 0.
            SqlString += MyTableName + " where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd HH') = '" + SD + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\")";
            string SQLAvg1 = SqlString;
            DataAdapter = new OleDbDataAdapter(SQLAvg1, conn);
            Tdata = new System.Data.DataSet();
            // An hour with no producing rows gives an empty table. The inner catch then sets
            // TotalOutputH to 0, and TotalOutputTimeH keeps its previous text.
            DataAdapter.Fill(Tdata, "MyTableName2");

            try
            {
                try
                {
                    TotalOutputTimeH = Tdata.Tables[0].Rows[0][0].ToString();
                    TotalOutputH = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][1]);
                }
                catch { TotalOutputH = 0; }
            }
            finally
            {
                // Closes conn and disposes the insert command and the energy adapter whether or
                // not the energy row could be read.
                conn.Close();
                Comm.Dispose();
                DataAdapter.Dispose();
            }
        }
        #endregion
        #region
        /// <summary>
        /// Returns only the counter rise for the hour before Dtime, or 0 when that hour has no
        /// producing rows.
        /// </summary>
        public override float CalABSTotalOutH(System.DateTime Dtime)
        {
            // Dtime 00:10:00 on the 2nd gives SD for hour 23 of the 1st, since AddHours moves
            // across the day boundary.
            string SD;
            System.DateTime tt = Dtime;
            tt = tt.AddHours(-1);
            SD = tt.ToString("yyyy/MM/dd HH");
            //抓一小時Total Out Power
            string SqlString = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\") as [Time]  ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM ";
            SqlString += MyTableName + " where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd HH') = '" + SD + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\")";
            string SQLAvg1 = SqlString;
            // conn is opened only if closed, and the finally below closes it, so a caller that had
            // it open finds it closed afterwards.
            if (conn.State == System.Data.ConnectionState.Closed)
            {
                conn.Open();
            }
            OleDbDataAdapter DataAdapter = new OleDbDataAdapter(SQLAvg1, conn);
            System.Data.DataSet Tdata = new System.Data.DataSet();
            // Fill runs before the try, so an exception from it propagates to the caller and
            // leaves conn open.
            DataAdapter.Fill(Tdata, "MyTableName2");
            float SQLDB = 0;
            try
            {
                try
                {
                    // Counter readings of 500 and 620 in the hour return 120. An empty grouped
                    // table makes Rows[0] throw, and the catch returns 0.
                    SQLDB = System.Convert.ToSingle(Tdata.Tables[0].Rows[0][1]);
                }
                catch { SQLDB = 0; }
            }
            finally
            {
                conn.Close();
                DataAdapter.Dispose();
            }
            return SQLDB;
        }
        #endregion
        #region
        /// <summary>
        /// Maps one raw register block into the properties. Receive must hold at least 34 values,
        /// since index 33 is read.
        /// </summary>
        public override void ReceiveToData(float[] Receive)
        {
            //Inverter的Address1~6的值
            if (Receive == null)//20110120若Receive為null的話就Return 為了能使Total Output 正常抓取
                return;
            // Power registers are scaled by 100, so raw 12345 gives 123.45.
            OutputPower = System.Convert.ToSingle(Receive[0] / 100.0);
            // Voltages are taken as received with no scaling, unlike power, frequency and current.
            ACVolA = Receive[1];
            ACVolB = Receive[2];
            // Phase C voltage and current come from indices 30 and 33, far past the block used for
            // phases A and B.
            ACVolC = Receive[30];
            // Frequency is scaled by 10, so raw 600 gives 60.0.
            ACFrequency = System.Convert.ToSingle(Receive[6] / 10.0);
            ACOutCurrA = System.Convert.ToSingle(Receive[4] / 10.0);// Current 放大10倍
            ACOutCurrB = System.Convert.ToSingle(Receive[5] / 10.0);
            ACOutCurrC = System.Convert.ToSingle(Receive[33] / 10.0);
            // DC input and bus voltages are stored unscaled, while the DC currents below are
            // divided by 10, so raw 85 gives 8.5.
            DCInputVolA = Receive[11];
            DCInputVolB = Receive[12];
            DCInputCurrA = System.Convert.ToSingle(Receive[13] / 10.0);// Current 放大10倍
            DCInputCurrB = System.Convert.ToSingle(Receive[14] / 10.0);
            DCBusPosVol = Receive[7];
            DCBusNegaVol = Receive[8];
            // Temperatures are stored raw; the property getters apply the 16-bit sign conversion
            // when they are read.
            InternalTemp = Receive[9];
            HeatSinkTemp = Receive[10];
            // Input powers use the same divide-by-100 scale as OutputPower, so raw 250 gives 2.5.
            InputPowerA = System.Convert.ToSingle(Receive[15] / 100.0);
            InputPowerB = System.Convert.ToSingle(Receive[16] / 100.0);
            // The energy counter arrives as two 16-bit registers, high word first. For example,
            // high 2 and low 100 give 2 * 65536 + 100 = 131172.
            float tmp = Receive[17] * 65536 + Receive[18];
            // The stored counter only ever rises through this path. A smaller or zero reading,
            // such as a dropped frame, is ignored, so the value keeps the highest count seen.
            // ReceiveTotalOutputPower is the only shown way to set it lower.
            if (TotalOutPower < tmp)
            {
                TotalOutPower = tmp;
            }
        }
        /// <summary>
        /// Overwrites the energy counter unconditionally, so unlike ReceiveToData this can lower
        /// it.
        /// </summary>
        public void ReceiveTotalOutputPower(int TOPData)
        {

            // The int is converted to float. Because ReceiveToData only raises the counter, a
            // value set here becomes the new floor: after setting 100, a frame reading 90 leaves
            // 100, and one reading 120 moves it to 120.
            TotalOutPower = System.Convert.ToSingle(TOPData);
        }
        /// <summary>
        /// Resets every reading to 0 except the energy counter M_TotalOutPower. That value carries
        /// across clears, and later readings keep rising from it.
        /// </summary>
        public void ClearData()
        {
            // Fields are written directly, skipping the setters. After a clear, AddToBank stores
            // zeros for every reading until ReceiveToData decodes a new frame.
            M_OutputPower = 0f;
            M_ACVolA = 0f;
            M_ACVolB = 0f;
            M_ACVolC = 0f;
            M_ACFrequency = 0f;
            M_ACOutCurrA = 0f;
            M_ACOutCurrB = 0f;
            M_ACOutCurrC = 0f;
            M_DCInputVolA = 0f;
            M_DCInputVolB = 0f;
            M_DCInputCurrA = 0f;
            M_DCInputCurrB = 0f;
            M_DCBusPosVol = 0f;
            M_DCBusNegaVol = 0f;
            M_InternalTemp = 0f;
            M_HeatSinkTemp = 0f;
            M_InputPowerA = 0f;
            M_InputPowerB = 0f;
        }
        #endregion
    }
}

/*
 * Base for per-device Access (Jet OLE DB) stores. Each device index and type maps to one .mdb file
 * and a main table of the same name, plus tables with M and H suffixes. CreatDB copies a template
 * database into place when the file is absent. InitDataBase, called by the two-argument
 * constructor, then creates the three tables from a template table on first use; the file must
 * already exist, or conn.Open throws. ReduseDBData trims old rows from the main table and compacts
 * a database file, while derived classes supply the data writes through the abstract members.
 */
using System;
using System.Data;
using System.Data.OleDb;
namespace DataOBJ
{
    public abstract class DataCenter
    {
        /// <summary>
        /// Also the stem of the database file name, for example Machine3 in Machine3.mdb.
        /// </summary>
        protected string MyTableName;//表名
        protected OleDbConnection conn;
        /// <summary>
        /// Points at Event.mdb under the DataDirectory folder; no code here opens it.
        /// </summary>
        protected OleDbConnection EventConn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|\\DataBase\\Event.mdb");        

        /// <summary>
        /// 插入数据到数据库
        /// </summary>
        /// <param name="DateTime">当前时间</param>
        public abstract void AddToBank(DateTime Dtime);
        public abstract void AddToBankM(DateTime Dtime, float TotalOutputValue);
        public abstract float CalABSTotalOutM(DateTime Dtime);
        public abstract void AddToBankH(DateTime Dtime, float TotalOutputValue);
        public abstract float CalABSTotalOutH(DateTime Dtime);
        public abstract void AddEventToBank(String EventType,String MachineName,int Index,String EventStatus);

        /// <summary>
        /// 接受处理数据
        /// </summary>
        /// <param name="Receive">数据</param>
        public abstract void ReceiveToData(float[] Receive);
        /// <summary>
        /// The retention period arrives as a string, and any parsing is left to the implementation.
        /// </summary>
        public abstract void ClearDBData(string RetentionDays);

        /// <summary>
        /// Leaves conn and MyTableName unset; Close and ReduseDBData dereference conn, so
        /// InitDataBase must have run before them.
        /// </summary>
        public DataCenter()
        {
        }

        public DataCenter(int Index, int Type)
        {
            InitDataBase(Index, Type);
        }

        //Method-------------------------------------------------

        //创建数据库(设备编号，设备类型)
        /**
        设备Type   0-数据采集仪   1-温湿度仪   2-两光曝辐射仪
         **/
        //input   Index
        //        int tableType(0,1,2)
        //output  void
        protected void CreatDB(int Index,int tableType)
        {
            // This folder comes from the executing assembly's location, while the connection
            // strings use |DataDirectory|, which the provider resolves from the application
            // domain's DataDirectory setting; both must name the same place for the copied file to
            // be found.
            String PathString = SearchPrePath() + "\\DataBase\\";
            String databaseName = PathString;
            // Example: Index 3 with tableType 1 gives Temper3.mdb. Any tableType other than 0, 1
            // or 2 gives TotalPower.mdb and ignores Index.
            if (tableType == 0)
            {
                databaseName += "Machine" + Index.ToString();
            }
            else if (tableType == 1)
            {
                databaseName += "Temper" + Index.ToString();
            }
            else if (tableType == 2)
            {
                databaseName += "Ill" + Index.ToString();
            }
            else
                databaseName += "TotalPower";
            databaseName += ".mdb";
            // An existing file is never overwritten, so data already collected survives a restart.
            if (System.IO.File.Exists(databaseName))
            {
                if (!SolarMonConsole.MainThread.ISService)
                    Console.WriteLine("Don't creat DB File!");
            }
            else
            {
                // BaseData.mdb must exist in the DataBase folder, because File.Copy throws
                // otherwise and the exception leaves this method.
                System.IO.File.Copy(PathString + "\\BaseData.mdb", databaseName, false);
                if (!SolarMonConsole.MainThread.ISService)
                    Console.WriteLine("Creat DB File!");
            }            
        }

        protected void InitDataBase(int Index, int tableType)
        {
            if (tableType == 0)
                MyTableName = "Machine" + Index.ToString();
            else if (tableType == 1)
                MyTableName = "Temper" + Index.ToString();
            else if (tableType == 2)
                MyTableName = "Ill" + Index.ToString();
            else
                MyTableName = "TotalPower";
            conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|\\DataBase\\" + MyTableName + ".mdb");
                Boolean flag = false;
                string selectStr;
                conn.Open();
                DataTable dt = conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                foreach (DataRow Ldr in dt.Rows)
                {
                    // Only the main table is checked; if it exists, the M and H tables are not
                    // created even when they are missing.
                    if (MyTableName == Ldr["TABLE_NAME"].ToString())
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    if (tableType == 0)
                    {
                        // SELECT ... INTO creates a new table with the template's columns and
                        // copies any rows the template holds.
                        selectStr = "SELECT * Into [" + MyTableName + "] From [base]";
                        OleDbCommand Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        selectStr = "SELECT * Into [" + MyTableName + "M] From [base]";
                        Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        selectStr = "SELECT * Into [" + MyTableName + "H] From [base]";
                        Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        Lcmd.Dispose();
                    }
                    else if (tableType == 1)
                    {
                        selectStr = "SELECT * Into [" + MyTableName + "] From [TempBase]";
                        OleDbCommand Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        selectStr = "SELECT * Into [" + MyTableName + "M] From [TempBase]";
                        Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        selectStr = "SELECT * Into [" + MyTableName + "H] From [TempBase]";
                        Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        Lcmd.Dispose();
                    }
                    else if (tableType == 2)
                    {
                        selectStr = "SELECT * Into [" + MyTableName + "] From [IllBase]";
                        OleDbCommand Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        selectStr = "SELECT * Into [" + MyTableName + "M] From [IllBase]";
                        Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        selectStr = "SELECT * Into [" + MyTableName + "H] From [IllBase]";
                        Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        Lcmd.Dispose();
                    }
                    else
                    {
                        selectStr = "SELECT * Into [" + MyTableName + "] From [TotalBase]";
                        OleDbCommand Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        selectStr = "SELECT * Into [" + MyTableName + "M] From [TotalBase]";
                        Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        selectStr = "SELECT * Into [" + MyTableName + "H] From [TotalBase]";
                        Lcmd = new OleDbCommand(selectStr, conn);
                        Lcmd.ExecuteNonQuery();

                        Lcmd.Dispose();
                    }
                }

                // The connection is closed again, so later users must reopen it, as ReduseDBData
                // does.
                conn.Close();            
        }

        public void Close()
        {
            conn.Close();
        }

        // 压缩Access数据库
        public void ReduseDBData(string fileName)
        {
            if (conn.State == System.Data.ConnectionState.Closed )
            {
                conn.Open();
            }
            try
            {
                string selectStr = "";
                // Jet's Format returns text, and MIN over 'yyyy/mm/dd' strings gives the earliest
                // day because zero-padded, year-first strings sort in date order.
                selectStr = " SELECT MIN(Format(Date,'yyyy/mm/dd')) FROM [" + MyTableName + "]";

                OleDbDataAdapter daRead = new OleDbDataAdapter(selectStr, conn);
                DataSet dsRead = new DataSet();
                daRead.Fill(dsRead, "MyTableName1");
                // An empty table gives a null MIN, which Convert.ToDateTime rejects with an
                // exception; the catch swallows it, so nothing is deleted but compaction still
                // runs.
                DateTime OldestDay = Convert.ToDateTime(dsRead.Tables[0].Rows[0][0]);
                // Example: if the oldest row is from the 10th of a month, rows dated before the
                // 10th of the next month are deleted, so each call removes about one month of the
                // oldest data.
                DateTime CutDay = OldestDay.AddMonths(1);
                string strGetData = "";
                // The quoted slashes keep '/' in the .NET output whatever the culture's date
                // separator is, so it compares as text with the Jet-formatted dates.
                strGetData = "Delete From [" + MyTableName + "] Where Format(Date, 'yyyy/mm/dd') < '" + CutDay.ToString("yyyy'/'MM'/'dd") + "'";
                OleDbCommand cmdRead = new OleDbCommand(strGetData, conn);
                cmdRead.ExecuteNonQuery();
                conn.Close();
                
            }
            catch
            {
            }
            finally
            {
                // Jet compaction needs the file closed, so the connection is closed here even when
                // the delete failed.
                conn.Close();
                string strConnStr = "Data Source={0};Provider=Microsoft.Jet.OLEDB.4.0;";
                string strDatabaseFileNameComing = fileName;    // 压缩前数据库文件名
                string strDatabaseFileNameGo = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fileName), "TEMP.mdb");  // 压缩时产生的临时数据库文件名
                // Compaction writes TEMP.mdb next to fileName; the original file is then deleted
                // and TEMP.mdb is renamed to take its place. Rows were deleted through conn, while
                // compaction acts on whatever file fileName names.
                JRO.JetEngine jro = new JRO.JetEngineClass();
                // Runs even when the query block threw, and nothing here catches its errors.
                jro.CompactDatabase(string.Format(strConnStr, strDatabaseFileNameComing), string.Format(strConnStr, strDatabaseFileNameGo));                
                System.IO.File.Delete(strDatabaseFileNameComing);   // 删除原来的数据库文件
                System.IO.File.Move(strDatabaseFileNameGo, strDatabaseFileNameComing);  // 临时数据库文件重新命名
            }
            
        }        

        /// <summary>
        /// Returns the folder of the executing assembly, or an empty string if that lookup throws,
        /// in which case CreatDB's path starts at \DataBase\.
        /// </summary>
        private String SearchPrePath()
        {
            String PrePath = "";
            try
            {
                System.Reflection.Assembly ami = System.Reflection.Assembly.GetExecutingAssembly();
                String fileLocation = ami.Location;
                PrePath = System.IO.Path.GetDirectoryName(fileLocation);
            }
            catch
            {
                if (!SolarMonConsole.MainThread.ISService)
                    Console.WriteLine("Error - SearchPath()");
            }
            return PrePath;
        }

    }
}

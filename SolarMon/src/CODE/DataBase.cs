/*
 * Keeps one OLE DB connection to an Access file, opened through the Jet 4.0 provider, and writes
 * rows and columns through it. Init stores the file name and Connect builds the connection string
 * from it and opens it. Connect sets IsConnect, which WriteDataBase and WriteDataBySQL check
 * before doing anything, so calls must go Init, then Connect, then writes. WriteDataBase turns two
 * semicolon-separated lists into a positional parameterized INSERT. Add_Col asks CheckCol whether
 * the column is already in the provider's column schema before it sends ALTER TABLE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;

namespace CODE
{
    class DataBase
    {
        protected string MyDataBaseName = "";

        public OleDbConnection conn = new OleDbConnection();

        /// <summary>
        /// Only Connect and DisConnect change this flag, so it shows the result of the last of
        /// those calls rather than a live check of the connection. Add_Col and CheckCol never read
        /// it.
        /// </summary>
        public bool IsConnect = false;

        /// <summary>
        /// 資料庫初始化
        /// </summary>
        /// <param name="DatabaseName"></param>
        public void Init(string DatabaseName)
        {
            //檔名
            MyDataBaseName = DatabaseName;
        }

        /// <summary>
        /// 資料庫連線
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            try
            {
                // Data Source is the file name given to Init. An open connection is closed first,
                // because its connection string cannot be set while open.
                conn.Close();
                conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + MyDataBaseName + ";";
                conn.Open();
                IsConnect = true;
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                IsConnect = false;
                return false;
            }
        }

        /// <summary>
        /// 斷線
        /// </summary>
        public void DisConnect()
        {
            conn.Close();
            IsConnect = false;
        }



        /// <summary>
        /// 塞 Database
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="FieldType">以 ; 分隔: Time / String</param>
        /// <param name="InData">以 ; 分隔</param>
        /// <returns></returns>
        public bool WriteDataBase(string tableName, string FieldType, string InData)
        {
            bool TmpOK = true;
            string strCommand = "";

            // Value i of InData takes its type from entry i of FieldType, so FieldType needs at
            // least as many entries as InData. With fewer entries the indexing below throws, and
            // that happens outside the try.
            string[] MyFieldType = FieldType.Split(';');
            string[] MyInData = InData.Split(';');
            List<OleDbParameter> MyParameters = new List<OleDbParameter>();

            if (!IsConnect)
            {
                return false;
            }


            // OLE DB binds ? placeholders by position, so the @P names only label the parameters
            // and the list order must match the value order. Example: table T with FieldType
            // "Time;String" and two values builds "INSERT INTO T values(?,?," and the step below
            // trims it to "values(?,?)".
            strCommand = "INSERT INTO " + tableName + " values(";
            for (int i = 0; i < MyInData.Length; i++)
            {

                // Only "Time" changes the binding, to OleDbType.Date, and the provider converts
                // the text value. "String" and any other type name bind as VarWChar.
                switch (MyFieldType[i])
                {
                    case "Time":
                        strCommand = strCommand + "?,";
                        MyParameters.Add(new OleDbParameter("@P" + i.ToString(), OleDbType.Date) { Value = MyInData[i] });
                        break;
                    case "String":
                        strCommand = strCommand + "?,";
                        MyParameters.Add(new OleDbParameter("@P" + i.ToString(), OleDbType.VarWChar) { Value = MyInData[i] });
                        break;
                    default:
                        strCommand = strCommand + "?,";
                        MyParameters.Add(new OleDbParameter("@P" + i.ToString(), OleDbType.VarWChar) { Value = MyInData[i] });
                        break;
                }
            }
            strCommand = strCommand.Remove(strCommand.Length - 1);
            strCommand += ")";

            OleDbCommand myaccessCommand = new OleDbCommand(strCommand, conn);
            myaccessCommand.Parameters.AddRange(MyParameters.ToArray());

            try
            {
                myaccessCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
                TmpOK = false;
            }

            return TmpOK;

        }

        /// <summary>
        /// Runs SqlData exactly as given and reports by text: "No Connect" when not connected, "OK"
        /// on success, otherwise the exception text, so callers must compare the result against
        /// "OK".
        /// </summary>
        public string WriteDataBySQL(string tableName, string SqlData)
        {
               if(!IsConnect)
                         return "No Connect";

            OleDbCommand myaccessCommand = new OleDbCommand(SqlData, conn);

            try
            {
                myaccessCommand.ExecuteNonQuery();
                return "OK";
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }

        public bool Add_Col(string TableName, string ColName, string Type, string DefaultVal)
        {
            bool TmpOK = true;

                // An existing column counts as success and no ALTER is sent. CheckCol also answers
                // false on any error, so a failed lookup falls through to the ALTER, and if that
                // fails too the result is false.
                if (CheckCol(TableName, ColName) == true)
                {
                    return true;
                }


            // Built by one format, so a name holding a placeholder word is taken as it is.
            string myCmd = "ALTER TABLE [{0}] ADD {1} {2} DEFAULT {3}";
            // Without a default the DEFAULT clause is dropped: ("T","C","INTEGER","") builds
            // "ALTER TABLE [T] ADD C INTEGER ", while DefaultVal "0" gives "... ADD C INTEGER
            // DEFAULT 0". Type and DefaultVal go in verbatim, so any quoting a default needs must
            // come from the caller.
            if (DefaultVal.Equals(""))
                myCmd = myCmd.Replace("DEFAULT {3}", "");
            myCmd = string.Format(myCmd, TableName, ColName, Type, DefaultVal);


            OleDbCommand myaccessCommand = new OleDbCommand(myCmd, conn);

            try
            {
                myaccessCommand.ExecuteNonQuery();
                TmpOK = true;
            }
            catch (Exception e)
            {
                
                Console.Write(e.ToString());
                TmpOK = false;
            }

            return TmpOK;
        }

        public bool CheckCol(string TableName, string ColName)
        {
           
            try
            {
                // The restriction array is catalog, schema, table, so only the named table's
                // columns come back. A missing table gives no rows, and the answer is false.
                DataTable columns = conn.GetSchema("columns", new string[] { null, null, TableName });
                for (int i = 0; i < columns.Rows.Count; i++)
                {
                    // Only the column name is compared.
                    if (columns.Rows[i]["COLUMN_NAME"].ToString().Equals(ColName))
                        return true;
                }
                return false;
            }
            catch
            {
                return false;
            }

        
        }
    }
}

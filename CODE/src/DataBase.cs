/*
 * Wraps one OLE DB connection to a file-based database. Init stores the path, Connect builds the
 * connection string from it and opens conn, and every other method then runs commands or schema
 * queries on that same connection. WriteDataBase and WriteDataBySQL return early when IsConnect is
 * false. Add_Col calls CheckCol first so that it only issues ALTER TABLE for a column the table
 * lacks. Command failures inside the try blocks go to the console or into the return value and are
 * not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.Globalization;
namespace CODE
{
    class DataBase
    {
        // Data;
        protected string MyDataBaseName="";
        /// <summary>
        /// Shared by all methods; Connect overwrites its ConnectionString, so Init must run before
        /// Connect.
        /// </summary>
        public OleDbConnection conn = new OleDbConnection();
        /// <summary>
        /// Set only by Connect and DisConnect; nothing else updates it if the connection state
        /// changes.
        /// </summary>
        public bool IsConnect = false;
        // -----OleDB Interface;
        public void Init(string DatabaseName)
        {
            MyDataBaseName = DatabaseName;
        }//--- Init()
        public bool Connect()
        {
            try
            {
                // MyDataBaseName is used as the Data Source, so it must already hold the file path
                // set by Init.
                conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + MyDataBaseName+";";
                conn.Open();
                IsConnect = true;
                return true;
            }
            catch (Exception e)
            {
                // On failure conn stays unopened and the caller only gets false.
                System.Console.WriteLine(e.ToString());//輸出未能成功連接資料庫的消息;
                IsConnect = false;
                return false;
            }

        }//----Connect();
        public void DisConnect()
        {
            conn.Close();
            IsConnect = false;
        }//-----Disconnect();
        //------WriteData;  插入资料顺序按表顺序;
        public bool WriteDataBase(string tableName, string FieldType,string InData)
        {
            bool ret = true;
            string mysql = "";
            // Both lists are split on ';', so no value can itself contain a semicolon. FieldType
            // needs at least as many entries as InData, or FieldTypes[i] throws outside the try.
            string[] FieldTypes=FieldType.Split(';');
            string[] Values=InData.Split(';');
            if (!IsConnect)
            {
                return (false);
            }
            // No column list is given, so the values must match every table column in count and
            // order.
            mysql = "INSERT INTO " + tableName + " values(";
            OleDbCommand OleCom = new OleDbCommand();
            OleCom.Connection = conn;
            DateTime tm;
            // Each value adds one "?" and one parameter; OLE DB binds parameters by position, so
            // the @p names only need to be distinct.
            for (int i = 0; i < Values.Length; i++)
            {
            mysql = mysql + "?,";
            switch (FieldTypes[i])
            {
                // "Time" values are parsed with invariant culture; text that fails to parse is
                // passed as a string and left to the provider to convert or reject.
                case "Time":
                    if (DateTime.TryParse(Values[i], CultureInfo.InvariantCulture, DateTimeStyles.None, out tm))
                        OleCom.Parameters.Add("@p" + i, OleDbType.Date).Value = tm;
                    else
                        OleCom.Parameters.AddWithValue("@p" + i, Values[i]);
                    break;
                default:
                    OleCom.Parameters.AddWithValue("@p" + i, Values[i]);
                    break;
            }//-switch
            }//----for;
            // Split on an empty InData still yields one empty value, so at least one "?," exists
            // and removing the last character is always valid.
            mysql = mysql.Remove(mysql.Length - 1);//去掉最后的逗号;
            mysql = mysql + ")";//插入结尾;
            OleCom.CommandText = mysql;
            try
            {   
                OleCom.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                System.Console.Write(e.ToString());
                ret = false;
            }
            return (ret);
        }//---- WriteDataBase();
        /// <summary>
        /// Reports through the string instead of a bool: "No Connect", "OK", or the exception text,
        /// so callers compare against "OK".
        /// </summary>
        public string WriteDataBySQL(string tableName, string SqlData)
        {
            if (!IsConnect)
            {
                return ("No Connect");
            }
            OleDbCommand OleCom = new OleDbCommand(SqlData, conn);
            try
            {
                OleCom.ExecuteNonQuery();
                return "OK";
            }
            catch (Exception e)
            {
                return e.ToString();
            }

        }// ----WriteDataBySQL
        public bool Add_Col(string TableName,string ColName,string Type,string DefaultVal)
        {
            bool ret = true;
            // An existing column counts as success and nothing is altered, so repeated calls do
            // nothing further.
            if (CheckCol( TableName, ColName)) return (true);
            // Placeholders are filled by plain Replace; e.g. ("T","Age","INTEGER","0") becomes
            // "ALTER TABLE [T] ADD Age INTEGER DEFAULT 0", and an empty default drops the DEFAULT
            // clause.
            string mysql = "ALTER TABLE [TableName] ADD ColName Type DEFAULT DefaultVal";
            mysql =mysql.Replace("TableName", TableName);
            mysql =mysql.Replace("ColName", ColName);
            mysql=mysql.Replace("Type", Type);
            if (DefaultVal.Equals("")) mysql=mysql.Replace("DEFAULT DefaultVal", "");
            else mysql=mysql.Replace("DefaultVal", DefaultVal);
            OleDbCommand OleCom = new OleDbCommand(mysql, conn);
            try
            {
                OleCom.ExecuteNonQuery();
                ret = true;
            }
            catch (Exception e)
            {
                System.Console.Write(e.ToString());
                ret = false;
            }
            return (ret);
        }
        /// <summary>
        /// A schema row whose column name equals ColName counts as a match. The comparison is
        /// case-sensitive.
        /// </summary>
        public bool CheckCol(string TableName, string ColName)
        {
            // The third restriction filters by table name, so only that table's columns come back;
            // conn must already be open.
            DataTable schemaTable = conn.GetSchema("columns", new string[] { null, null, TableName });
            for (int i = 0; i < schemaTable.Rows.Count; i++)
            {
                if (schemaTable.Rows[i]["COLUMN_NAME"].ToString().Equals(ColName)) return (true);
            }
          return (false);

        }
    }
}

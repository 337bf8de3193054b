// Stand-in for the Jet engine behind System.Data.OleDb, which Mono does not implement. Compiled
// into the engine (its types win over the framework's, warning CS0436), it keeps each .mdb file
// as a SQLite database through Mono.Data.Sqlite, with only the members the engine calls.
// JetSql turns the Jet SQL the engine sends into SQLite SQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType { Date, DBTimeStamp, Double, Integer, Single, VarChar, VarWChar }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection Sqlite;
        private string connectionString;

        public OleDbConnection() : this("")
        {
        }

        public OleDbConnection(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                Sqlite = new SqliteConnection("Data Source=" + JetSql.FileOf(value) + ";Pooling=False");
            }
        }

        public ConnectionState State
        {
            get { return Sqlite.State; }
        }

        public void Open()
        {
            if (!File.Exists(JetSql.FileOf(connectionString)))
                throw new InvalidOperationException("Could not find file '" + JetSql.FileOf(connectionString) + "'.");
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }

        public void Dispose()
        {
            Sqlite.Dispose();
        }

        /// <summary>
        /// Schema and Restrictions are ignored here: every table is listed with only TABLE_NAME and
        /// TABLE_TYPE, where the real provider filters by the restrictions and returns more
        /// columns.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid Schema, object[] Restrictions)
        {
            DataTable Result = new DataTable("Tables");
            Result.Columns.Add("TABLE_NAME");
            Result.Columns.Add("TABLE_TYPE");
            using (SqliteCommand Command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", Sqlite))
            using (SqliteDataReader Reader = Command.ExecuteReader())
                while (Reader.Read())
                    Result.Rows.Add(Reader.GetString(0), "TABLE");
            return Result;
        }

        /// <summary>
        /// Collection is ignored and only Restrictions[2], the table name, is used; the real
        /// provider returns many more columns.
        /// </summary>
        public DataTable GetSchema(string Collection, string[] Restrictions)
        {
            DataTable Result = new DataTable("Columns");
            Result.Columns.Add("TABLE_NAME");
            Result.Columns.Add("COLUMN_NAME");
            using (SqliteCommand Command = new SqliteCommand("SELECT name FROM pragma_table_info(@table)", Sqlite))
            {
                Command.Parameters.AddWithValue("@table", Restrictions[2]);
                using (SqliteDataReader Reader = Command.ExecuteReader())
                    while (Reader.Read())
                        Result.Rows.Add(Restrictions[2], Reader.GetString(0));
            }
            return Result;
        }
    }

    public class OleDbParameter
    {
        public string ParameterName;
        public OleDbType OleDbType;
        public object Value;

        public OleDbParameter(string Name, OleDbType Type)
        {
            ParameterName = Name;
            OleDbType = Type;
        }
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter this[string Name]
        {
            // An unknown name gives null here, where the real collection throws
            // IndexOutOfRangeException.
            get { return Find(p => p.ParameterName == Name); }
        }

        public void AddRange(OleDbParameter[] Parameters)
        {
            base.AddRange(Parameters);
        }
    }

    public class OleDbCommand : IDisposable
    {
        private readonly string Sql;
        private readonly OleDbConnection Connection;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand(string CommandText, OleDbConnection Connection)
        {
            Sql = CommandText;
            this.Connection = Connection;
        }

        /// <summary>
        /// Jet binds parameters by position, whatever their names: so does this.
        /// </summary>
        internal SqliteCommand ToSqlite()
        {
            SqliteCommand Command = new SqliteCommand(JetSql.Translate(Sql), Connection.Sqlite);
            foreach (OleDbParameter Parameter in Parameters)
            {
                object Value = Parameter.Value ?? DBNull.Value;
                if (Value is DateTime)
                    Value = ((DateTime)Value).ToString("yyyy/MM/dd HH:mm:ss");
                Command.Parameters.Add(new SqliteParameter { Value = Value });
            }
            return Command;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand Command = ToSqlite())
                return Command.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(ToSqlite());
        }

        /// <summary>
        /// Does nothing here, unlike the real command; each execution creates and disposes its own
        /// SQLite command.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly SqliteCommand Command;
        private readonly SqliteDataReader Reader;

        internal OleDbDataReader(SqliteCommand Command)
        {
            this.Command = Command;
            Reader = Command.ExecuteReader();
        }

        public bool Read()
        {
            return Reader.Read();
        }

        public object this[int Index]
        {
            get { return Reader.GetValue(Index); }
        }

        public void Dispose()
        {
            Reader.Dispose();
            Command.Dispose();
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        private readonly OleDbCommand Command;

        public OleDbDataAdapter(string SelectText, OleDbConnection Connection)
        {
            Command = new OleDbCommand(SelectText, Connection);
        }

        /// <summary>
        /// Loads the rows as they come, into columns of type object.
        /// </summary>
        public int Fill(DataSet Data, string TableName)
        {
            DataTable Table = Data.Tables.Contains(TableName) ? Data.Tables[TableName] : Data.Tables.Add(TableName);
            int Count = 0;
            using (SqliteCommand Sqlite = Command.ToSqlite())
            using (SqliteDataReader Reader = Sqlite.ExecuteReader())
            {
                for (int i = Table.Columns.Count; i < Reader.FieldCount; i++)
                    Table.Columns.Add(Table.Columns.Contains(Reader.GetName(i)) ? null : Reader.GetName(i), typeof(object));
                while (Reader.Read())
                {
                    object[] Values = new object[Reader.FieldCount];
                    Reader.GetValues(Values);
                    Table.Rows.Add(Values);
                    Count++;
                }
            }
            return Count;
        }

        public void Dispose()
        {
        }
    }
}

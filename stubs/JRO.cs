// Stand-in for JRO (Jet Replication Objects, a Windows COM library): CompactDatabase compacts the
// Jet stand-in's file (see OleDb/) into a new file, as Jet does.
using System.Data.OleDb;
using Mono.Data.Sqlite;

namespace JRO
{
    public interface JetEngine
    {
        void CompactDatabase(string SourceConnection, string DestConnection);
    }

    public class JetEngineClass : JetEngine
    {
        public void CompactDatabase(string SourceConnection, string DestConnection)
        {
            using (SqliteConnection Source = new SqliteConnection("Data Source=" + JetSql.FileOf(SourceConnection) + ";Pooling=False"))
            {
                Source.Open();
                using (SqliteCommand Vacuum = new SqliteCommand("VACUUM INTO @file", Source))
                {
                    Vacuum.Parameters.AddWithValue("@file", JetSql.FileOf(DestConnection));
                    Vacuum.ExecuteNonQuery();
                }
            }
        }
    }
}

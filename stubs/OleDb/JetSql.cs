// Part of the Jet stand-in (see OleDb.cs): the Jet SQL dialect the engine sends, turned into
// SQLite SQL, and the Jet functions it calls (Format, datepart, int) as SQLite functions.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    static class JetSql
    {
        static JetSql()
        {
            SqliteFunction.RegisterFunction(typeof(FormatFunction));
            SqliteFunction.RegisterFunction(typeof(DatePartFunction));
            SqliteFunction.RegisterFunction(typeof(IntFunction));
        }

        /// <summary>
        /// The file named by Data Source, with |DataDirectory| resolved and backslashes as '/'.
        /// </summary>
        public static string FileOf(string ConnectionString)
        {
            Match Source = Regex.Match(ConnectionString, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
            string DataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
            string Name = Source.Groups[1].Value.Trim().Replace("|DataDirectory|", DataDirectory + "/");
            return Regex.Replace(Name.Replace('\\', '/'), "/+", "/");
        }

        /// <summary>
        /// Rewrites quoting, # date literals, &amp; joins, named parameters and SELECT ... INTO.
        /// </summary>
        public static string Translate(string Sql)
        {
            StringBuilder Out = new StringBuilder();
            for (int i = 0; i < Sql.Length; i++)
            {
                char c = Sql[i];
                if (c == '\'' || c == '"' || c == '#')
                {
                    int End = Sql.IndexOf(c, i + 1);
                    if (End < 0) End = Sql.Length;
                    Out.Append('\'').Append(Sql.Substring(i + 1, End - i - 1).Replace(c == '\'' ? "\0" : "'", "''")).Append('\'');
                    i = End;
                }
                else if (c == '[')
                {
                    int End = Sql.IndexOf(']', i);
                    if (End < 0) End = Sql.Length - 1;
                    Out.Append(Sql, i, End - i + 1);
                    i = End;
                }
                else if (c == '&')
                    Out.Append("||");
                else if (c == '@')
                {
                    while (i + 1 < Sql.Length && (char.IsLetterOrDigit(Sql[i + 1]) || Sql[i + 1] == '_')) i++;
                    Out.Append('?');
                }
                else
                    Out.Append(c);
            }
            return Regex.Replace(Out.ToString(), @"^\s*SELECT\s+(.*?)\s+INTO\s+(\[[^\]]*\]|\w+)\s+FROM\s", "CREATE TABLE $2 AS SELECT $1 FROM ",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public static DateTime? ToDate(object Value)
        {
            DateTime Date;
            if (Value is DateTime) return (DateTime)Value;
            if (Value != null && DateTime.TryParse(Convert.ToString(Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out Date))
                return Date;
            return null;
        }

        /// <summary>
        /// Access's Format: digit patterns for numbers; y, m, d, h, n, s for dates, letters in any
        /// case, where m right after an hour means minutes.
        /// </summary>
        public static object Format(object Value, string Pattern)
        {
            if (Value == null || Value is DBNull) return null;
            if (Regex.IsMatch(Pattern, @"^[0#.,]+$"))
                return Convert.ToDouble(Value, CultureInfo.InvariantCulture).ToString(Pattern, CultureInfo.InvariantCulture);
            DateTime? Date = ToDate(Value);
            if (Date == null) return Convert.ToString(Value, CultureInfo.InvariantCulture);
            StringBuilder Out = new StringBuilder();
            bool AfterHour = false;
            for (int i = 0; i < Pattern.Length; )
            {
                char c = char.ToLowerInvariant(Pattern[i]);
                int Run = 1;
                while (i + Run < Pattern.Length && char.ToLowerInvariant(Pattern[i + Run]) == c) Run++;
                if ("ymdhns".IndexOf(c) < 0)
                {
                    Out.Append(Pattern, i, Run);
                    i += Run;
                    continue;
                }
                int Part;
                // Unlike Access, where y alone gives the day of the year, a single y here gives
                // the year's last two digits unpadded: 2005 gives 5.
                if (c == 'y') Part = Run > 2 ? Date.Value.Year : Date.Value.Year % 100;
                else if (c == 'm' && !AfterHour) Part = Date.Value.Month;
                else if (c == 'm' || c == 'n') Part = Date.Value.Minute;
                else if (c == 'd') Part = Date.Value.Day;
                else if (c == 'h') Part = Date.Value.Hour;
                else Part = Date.Value.Second;
                // Runs of three or more letters still give numbers here, so mmm gives 03 for March
                // and dddd gives 09 for the ninth, where Access writes month and day names.
                Out.Append(Part.ToString(Run > 1 && c != 'y' ? "00" : "0"));
                AfterHour = c == 'h';
                i += Run;
            }
            return Out.ToString();
        }

        [SqliteFunction(Name = "Format", Arguments = 2, FuncType = FunctionType.Scalar)]
        class FormatFunction : SqliteFunction
        {
            public override object Invoke(object[] Args)
            {
                return JetSql.Format(Args[0], Convert.ToString(Args[1]));
            }
        }

        [SqliteFunction(Name = "datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
        class DatePartFunction : SqliteFunction
        {
            public override object Invoke(object[] Args)
            {
                DateTime? Date = ToDate(Args[1]);
                if (Date == null) return null;
                // Intervals other than yyyy, m, d, h and n all give seconds here, while Access has
                // its own results for q, y, w and ww.
                switch (Convert.ToString(Args[0]).ToLowerInvariant())
                {
                    case "yyyy": return Date.Value.Year;
                    case "m": return Date.Value.Month;
                    case "d": return Date.Value.Day;
                    case "h": return Date.Value.Hour;
                    case "n": return Date.Value.Minute;
                    default: return Date.Value.Second;
                }
            }
        }

        [SqliteFunction(Name = "int", Arguments = 1, FuncType = FunctionType.Scalar)]
        class IntFunction : SqliteFunction
        {
            public override object Invoke(object[] Args)
            {
                if (Args[0] == null || Args[0] is DBNull) return null;
                // Rounds down like Access's Int, so -2.5 gives -3, but returns a whole-number type
                // where Access keeps the argument's type.
                return (long)Math.Floor(Convert.ToDouble(Args[0], CultureInfo.InvariantCulture));
            }
        }
    }
}

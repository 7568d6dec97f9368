using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;

namespace QrDisplay
{
    /// <summary>
    /// The program's SQLite database, QrDisplay.db beside the exe: the QR settings (config),
    /// the payments, the cloud messages and the voice texts. Its tables are made from
    /// schema.sql on first use.
    /// </summary>
    public static class Database
    {
        public static string path = Path.Combine(Application.StartupPath, "QrDisplay.db");
        private static readonly object dbLock = new object();
        private static bool created;

        private static SQLiteConnection Open()
        {
            var connection = new SQLiteConnection("Data Source=" + path);
            connection.Open();
            if (!created)
            {
                using (var command = new SQLiteCommand(File.ReadAllText(Path.Combine(Application.StartupPath, "schema.sql")), connection))
                {
                    command.ExecuteNonQuery();
                }
                created = true;
            }
            return connection;
        }

        /// <summary>Runs the SQL with its values as the parameters @p0, @p1 ...</summary>
        private static T Run<T>(string sql, object[] values, Func<SQLiteCommand, T> run)
        {
            lock (dbLock)
            {
                using (var connection = Open())
                using (var command = new SQLiteCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    return run(command);
                }
            }
        }

        internal static DataTable Query(string sql, params object[] values)
        {
            return Run(sql, values, command =>
            {
                var table = new DataTable();
                new SQLiteDataAdapter(command).Fill(table);
                return table;
            });
        }

        public static int Execute(string sql, params object[] values)
        {
            return Run(sql, values, command => command.ExecuteNonQuery());
        }

        /// <summary>Runs a query, or gives all rows of a table named alone; null when it fails.</summary>
        public static DataTable Select(string sql)
        {
            try
            {
                return Query(sql.Trim().Contains(" ") ? sql : "select * from " + sql);
            }
            catch (Exception ex)
            {
                Class.Writer.Log("Database.Select: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs "Select * from TABLE " for the newest row whose order id or terminal id is the
        /// given key, in any case; null when it fails.
        /// </summary>
        public static DataTable Select(string sql, string key)
        {
            return SelectWhere(sql + "where lower(orderid) = @p0 or lower(terminalid) = @p0 order by rowid desc limit 1", key.ToLower());
        }

        private static DataTable SelectWhere(string sql, params object[] values)
        {
            try
            {
                return Query(sql, values);
            }
            catch (Exception ex)
            {
                Class.Writer.Log("Database.Select: " + ex.Message);
                return null;
            }
        }

        /// <summary>Stores a payment; gives the number of rows stored.</summary>
        public static int insertData(DateTime date, string vpa, string qrstring, string status, string amount, string fee, string orderid, string tax, string refid, string bankrrn, string response, string invoiceid, string mnoid, string terminalid, string posid, string remark, string configqrstring, string configinvoiceid, string configid)
        {
            return Execute("insert into Payment values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18)",
                date.ToString("yyyy-MM-dd HH:mm:ss"), vpa, qrstring, status, amount, fee, orderid, tax, refid, bankrrn, response, invoiceid, mnoid, terminalid, posid, remark, configqrstring, configinvoiceid, configid);
        }

        /// <summary>The given column of the newest payment; "" when there is none.</summary>
        public static string UpdateLast(string column)
        {
            DataTable table = SelectWhere("select " + column + " from Payment order by rowid desc limit 1");
            return table != null && table.Rows.Count > 0 ? table.Rows[0][0].ToString() : "";
        }

        /// <summary>Stores a message of the cloud feed.</summary>
        public static int insertDataCloud(string sender, string message, string type, string clientid)
        {
            return Execute("insert into cloud values (@p0, @p1, @p2, @p3, @p4)", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), sender, message, type, clientid);
        }

        /// <summary>Sets the status of the newest payment of the given amount.</summary>
        public static int UpdateDatawithAmount(string status, string amount)
        {
            return Execute("update Payment set status = @p0 where rowid = (select max(rowid) from Payment where Amount = @p1)", status, amount);
        }
    }
}

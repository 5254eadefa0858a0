/*
 * Runs one SQL text per call on a connection of its own. The connection is opened through
 * SQLConnection.Open and closed in a finally block, so it is released even when the command
 * throws. SQLDT fills a DataTable, SQLDV returns that table's DefaultView, and SQLCMD returns
 * ExecuteNonQuery's count.
 */
using System.Data;
using System.Data.SqlClient;

namespace Calleria.Tools.Common
{
    public static class SQLDT
    {
        public static DataTable dataTable(string sql, string sqlConnection, int timeout)
        {
            SqlConnection cn = SQLConnection.Open(sqlConnection);
            try
            {
                DataTable dt = new DataTable();
                // Fill leaves a connection that was already open as it found it, which is why the
                // finally block closes it; CommandTimeout is in seconds, and 0 means no limit.
                new SqlDataAdapter(new SqlCommand(sql, cn) { CommandTimeout = timeout }).Fill(dt);
                return dt;
            }
            finally
            {
                SQLConnection.Close(cn);
            }
        }
    }

    public static class SQLDV
    {
        public static DataView DataView(string sql, string sqlConnection, int timeout)
        {
            return SQLDT.dataTable(sql, sqlConnection, timeout).DefaultView;
        }
    }

    public static class SQLCMD
    {
        public static int executeNonQuery(string sql, string sqlConnection, int timeout)
        {
            SqlConnection cn = SQLConnection.Open(sqlConnection);
            try
            {
                // For INSERT, UPDATE and DELETE this is the number of rows affected; other
                // statements give -1.
                return new SqlCommand(sql, cn) { CommandTimeout = timeout }.ExecuteNonQuery();
            }
            finally
            {
                SQLConnection.Close(cn);
            }
        }
    }
}

/*
 * Opens and closes SqlConnection objects and builds SQL Server login connection strings from
 * server, database, user, password and timeout. These values come either from GlobalVariables or
 * from a named section read through SetupConfigIni. Open returns a connection that is already
 * open, which the caller must hand back to Close.
 */
using System.Data.SqlClient;

namespace Calleria.Tools.Common
{
    public static class SQLConnection
    {
        public static SqlConnection Open(string sqlConnection)
        {
            SqlConnection cn = new SqlConnection(sqlConnection);
            cn.Open();
            return cn;
        }

        public static void Close(SqlConnection cn)
        {
            if (cn != null)
            {
                cn.Close();
                // Close is followed by Dispose; a null connection is ignored, so Close can run
                // even when Open never succeeded.
                cn.Dispose();
            }
        }

        public static string getServerConnection(int timeout)
        {
            // These fields stay empty until GlobalVariables.ReadINI has run.
            return connectionString(GlobalVariables.SQLServerName, GlobalVariables.SQLDatabaseName, GlobalVariables.SQLUserName, GlobalVariables.SQLPassword, timeout);
        }

        public static string getWOServerConnection(int timeout, string sectionName)
        {
            // Each call reads the four keys from the given section again.
            return connectionString(SetupConfigIni.read("SQLServerName", sectionName), SetupConfigIni.read("SQLDatabaseName", sectionName),
                SetupConfigIni.read("SQLUserName", sectionName), SetupConfigIni.read("SQLPassword", sectionName), timeout);
        }

        private static string connectionString(string serverName, string databaseName, string userName, string password, int timeout)
        {
            // The builder quotes values as needed, so a password containing ';' cannot split the
            // string; ConnectTimeout is in seconds.
            return new SqlConnectionStringBuilder
            {
                DataSource = serverName,
                InitialCatalog = databaseName,
                UserID = userName,
                Password = password,
                ConnectTimeout = timeout
            }.ConnectionString;
        }
    }
}

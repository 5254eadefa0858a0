/*
 * Holds the SQL Server login settings in static fields, which stay empty until ReadINI copies them
 * from the InstallSettings section through SetupConfigIni. SQLConnection.getServerConnection
 * builds its connection string from these fields, so ReadINI must run first.
 */
namespace Calleria.Tools.Common
{
    public static class GlobalVariables
    {
        public static string SQLServerName = "";
        public static string SQLDatabaseName = "";
        public static string SQLUserName = "";
        public static string SQLPassword = "";

        public static void ReadINI()
        {
            SQLServerName = SetupConfigIni.read("SQLServerName", "InstallSettings");
            SQLDatabaseName = SetupConfigIni.read("SQLDatabaseName", "InstallSettings");
            SQLUserName = SetupConfigIni.read("SQLUserName", "InstallSettings");
            SQLPassword = SetupConfigIni.read("SQLPassword", "InstallSettings");
        }
    }
}

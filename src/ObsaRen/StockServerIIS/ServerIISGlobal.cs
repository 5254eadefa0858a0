/*
 * Process-wide static slots: an int and one object each for server information, registration,
 * online-order dashboard and online-order settings. All of them start at 0 or null.
 */
using Calleria.Tools.Common;

namespace ObsaRen
{
    public static class ServerIISGlobal
    {
        public static int ServerIISBGPStopped;
        public static objServerInformation objSI;
        public static objRegistrationMasterData objRMD;
        public static objOnlineOrderDashboard objOODB;
        public static objOnlineOrderSetting objOOS;
    }
}

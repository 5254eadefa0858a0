/*
 * Serializes a DataTable to JSON with Json.NET, then applies plain text replacements; also reports
 * whether the machine has a usable network connection.
 */
using System.Collections.Generic;
using System.Data;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace Calleria.DataSync
{
    public static class Convertion
    {
        public static string DataTableToJsonWithJsonNet(DataTable dt, List<string> replaceOldNew)
        {
            string json = JsonConvert.SerializeObject(dt);
            foreach (string oldNew in replaceOldNew)
            {
                // Each entry reads "old,new"; parts beyond the second are ignored. Replacements
                // apply in list order to the whole JSON text, including column names.
                string[] pair = oldNew.Split(',');
                json = json.Replace(pair[0], pair[1]);
            }
            return json;
        }
    }

    public static class InternetCommon
    {
        public static bool IsInternetAvailable()
        {
            // This is true when any interface is up and is neither loopback nor tunnel, which
            // shows a network, not reachable internet.
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}

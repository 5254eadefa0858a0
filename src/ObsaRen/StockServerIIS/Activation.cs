/*
 * Fetches activation data over HTTP. It builds a GET URL from the ActivationURL key in
 * InstallSettings, adds this machine's name as systemname, and maps the JSON reply to
 * objActivationResponce, which keeps only CustomerId.
 */
using System.Net;
using Calleria.Tools.Common;
using Newtonsoft.Json;

namespace Calleria.Activation
{
    public class objActivationResponce
    {
        public int CustomerId { get; set; }
    }

    public static class RegistrationLicenseData
    {
        public static objActivationResponce getData()
        {
            using (WebClient cl = new WebClient())
            {
                string url = SetupConfigIni.read("ActivationURL", "InstallSettings") + "?systemname=" + new common().getCurrentSystemName();
                // DownloadString throws WebException on failure, and nothing here catches it.
                return JsonConvert.DeserializeObject<objActivationResponce>(cl.DownloadString(url));
            }
        }
    }
}

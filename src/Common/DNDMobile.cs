/*
 * Drops blank entries, and every number also found in a second comma-separated list, comparing
 * trimmed text exactly; for example, "111, 222,,333" minus "222" gives "111,333".
 */
using System.Linq;

namespace Calleria.Tools.Common
{
    public static class DNDMobile
    {
        public static void remove(string mobileNumbers, string dndMobileNumbers, out string mobileNumbersWithoutDND)
        {
            string[] dnd = dndMobileNumbers.Split(',').Select(n => n.Trim()).ToArray();
            mobileNumbersWithoutDND = string.Join(",", mobileNumbers.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0 && !dnd.Contains(n)));
        }
    }
}

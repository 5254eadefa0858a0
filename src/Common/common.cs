/*
 * Small machine and validation helpers: the machine name, the install folder, writing bytes to a
 * file, and validation of mobile-number and mail lists. Both validators go through splitValid. It
 * splits on ',' or ';', trims each entry and drops blank ones, then returns the valid and invalid
 * entries as two comma-joined strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;

namespace Calleria.Tools.Common
{
    public class common
    {
        public string getCurrentSystemName()
        {
            return Environment.MachineName;
        }

        public string getInstallPath()
        {
            // BaseDirectory normally ends with a separator; trimming it gives "C:\App\" as
            // "C:\App" for callers that add subfolders.
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }

        public void isValidMobileNumber(string mobileNumbers, int length, out string inValidMobileNumbers, out string validMobileNumbers)
        {
            // An entry is valid only if it has exactly the given length and every character is a
            // digit; with length 10, "98765 43210" and "+919876543210" are both invalid.
            splitValid(mobileNumbers, mobile => mobile.Length.Equals(length) && mobile.All(char.IsDigit), out inValidMobileNumbers, out validMobileNumbers);
        }

        public void IsValidEmail(string mailAddresses, out string inValidMailAddresses, out string validMailAddresses)
        {
            splitValid(mailAddresses, isMailAddress, out inValidMailAddresses, out validMailAddresses);
        }

        public void ByteArrayToFile(byte[] fileBinary, string fileNameWithPath)
        {
            File.WriteAllBytes(fileNameWithPath, fileBinary);
        }

        private static bool isMailAddress(string mailAddress)
        {
            try
            {
                return new MailAddress(mailAddress).Address.Equals(mailAddress);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static void splitValid(string values, Func<string, bool> isValid, out string inValidValues, out string validValues)
        {
            List<string> inValid = new List<string>();
            List<string> valid = new List<string>();
            // Null input counts as empty, giving "" for both outputs; the outputs always use ','
            // even when the input used ';'.
            foreach (string value in (values ?? "").Split(',', ';').Select(v => v.Trim()).Where(v => v.Length > 0))
            {
                (isValid(value) ? valid : inValid).Add(value);
            }
            inValidValues = string.Join(",", inValid);
            validValues = string.Join(",", valid);
        }
    }
}

/*
 * Unit tests for INI storage, mobile number validation with DND filtering, and email address
 * splitting.
 */
using System.IO;
using Calleria.Tools.Common;
using Xunit;

namespace Calleria.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SetupConfigIniWritesAndReadsBothOverloads()
        {
            string installPath = Path.Combine(Path.GetTempPath(), "calleria-ini");
            Directory.CreateDirectory(installPath);
            // Deletes any earlier file, so the reads below see only this run's writes.
            File.Delete(installPath + "\\SetupConfig.ini");

            SetupConfigIni.write(installPath, "ServerIISBGinterval", "5000", "InstallSettings");
            SetupConfigIni.write(installPath, "SQLServerName", "one", "CalleriaIISServer");
            SetupConfigIni.write(installPath, "SQLServerName", "two", "CalleriaIISServer");
            // The overload without a path writes to a different file, so the path-based read below
            // finds nothing while the plain read returns 1.
            SetupConfigIni.write("ServerIISBGStopped", "1", "InstallSettings");

            // Key and section lookup ignore case.
            Assert.Equal("5000", SetupConfigIni.read(installPath, "serveriisbginterval", "installsettings"));
            // A second write replaces the first value.
            Assert.Equal("two", SetupConfigIni.read(installPath, "SQLServerName", "CalleriaIISServer"));
            Assert.Equal("", SetupConfigIni.read(installPath, "ServerIISBGStopped", "InstallSettings"));
            Assert.Equal("1", SetupConfigIni.read("ServerIISBGStopped", "InstallSettings"));
            // A missing key reads as an empty string.
            Assert.Equal("", SetupConfigIni.read("Missing", "InstallSettings"));
        }

        [Fact]
        public void MobileNumbersSplitIntoValidAndInvalidLessDND()
        {
            // With length 10, 12345 is too short and 98765x4321 contains a letter. Spaces after
            // commas are trimmed, and both results are comma-joined.
            new common().isValidMobileNumber("9876543210, 12345,98765x4321,9123456780", 10, out string invalid, out string valid);
            DNDMobile.remove(valid, "9123456780", out string recipients);

            Assert.Equal("12345,98765x4321", invalid);
            Assert.Equal("9876543210,9123456780", valid);
            Assert.Equal("9876543210", recipients);
        }

        [Fact]
        public void MailAddressesSplitIntoValidAndInvalid()
        {
            // Commas and semicolons both separate addresses.
            new common().IsValidEmail("a@example.com,not-a-mail; b@example.org", out string invalid, out string valid);

            Assert.Equal("not-a-mail", invalid);
            Assert.Equal("a@example.com,b@example.org", valid);
        }
    }
}

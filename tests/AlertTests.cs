/*
 * Integration tests that drive sendSMS_Mail against a test database, a local SMS gateway and an
 * SMTP server, whose traffic is read back from sms.log and smtp.log in the .run folder. The static
 * constructor seeds API, argument, mail and DND rows once. Each test then uses its own alert
 * setting id, so its alert_send_log row can be found by that id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Calleria.Tools.Common;
using Xunit;

namespace Calleria.Tests
{
    public class AlertTests
    {
        const string Connection = "Data Source=127.0.0.1,14330;Initial Catalog=AlertTest;User ID=sa;Password=stub";
        /// <summary>
        /// Three levels above the test output directory; the gateway and SMTP logs are read from
        /// here.
        /// </summary>
        static readonly string Run = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/../../../.run");
        /// <summary>
        /// Passed to the sender as its second argument; attachment and image paths are built inside
        /// it.
        /// </summary>
        static readonly string Files = Path.Combine(Path.GetTempPath(), "calleria-alert");

        static AlertTests()
        {
            Directory.CreateDirectory(Files);
            ConfigureGatewayAndMail(Connection);
            // API 2 differs from the gateway row in several flag columns and in the last column of
            // its message argument, and the hex test relies on that row.
            SQLCMD.executeNonQuery("insert into alert_sms_api values (2, 'Hexa', 'http://127.0.0.1:18082/send?', 1, 1, 'DS', 1, 0, 'SENT', '')", Connection, 30);
            SQLCMD.executeNonQuery("insert into alert_sms_api_argument_setting values (3, 2, 'Mobile', 'to', '@mobilenumber', 0, 0), (4, 2, 'Message', 'text', '@smscontent', 0, 1)", Connection, 30);
            // Puts 9123456780 on the DND list used by the first test.
            SQLCMD.executeNonQuery("insert into alert_dnd_number_list values ('9123456780')", Connection, 30);
        }

        /// <summary>
        /// Internal and takes a connection, so ServerIISTests can seed the same gateway and mail
        /// rows into the stock database.
        /// </summary>
        internal static void ConfigureGatewayAndMail(string connection)
        {
            SQLCMD.executeNonQuery("insert into alert_sms_api values (1, 'Gateway', 'http://127.0.0.1:18082/send', 0, 0, 'UV', 0, 0, 'SENT', '')", connection, 30);
            SQLCMD.executeNonQuery("insert into alert_sms_api_argument_setting values (1, 1, 'Mobile', 'to', '@mobilenumber', 0, 0), (2, 1, 'Message', 'text', '@smscontent', 0, 0)", connection, 30);
            SQLCMD.executeNonQuery("insert into mailconfig values (1, 1, '127.0.0.1', 10025, 0, 'alerts@calleria.test', 'secret', 1)", connection, 30);
        }

        static sendSMS_Mail Sender()
        {
            return new sendSMS_Mail(Connection, Files);
        }

        static System.Data.DataRow Logged(int alertSettingId)
        {
            // Takes the first log row for the id and throws if nothing was logged.
            return SQLDT.dataTable("select * from alert_send_log where asl_ash_id=" + alertSettingId, Connection, 30).Rows[0];
        }

        static string Smtp(string subject)
        {
            string log = File.ReadAllText(Path.Combine(Run, "smtp.log"));
            // Returns the log from the first message with this subject onward; Substring throws if
            // the subject never arrived.
            return log.Substring(log.IndexOf("Subject: " + subject));
        }

        [Fact]
        public void SmsReachesGatewayForNumbersNotOnDNDList()
        {
            // Both numbers are valid but the second is on the DND list, so only the first should
            // reach the gateway.
            Assert.True(Sender().smsMessageSend(11, 1, "9876543210,9123456780", "Stock low", "", false, false, 0, "", ""));

            // sms.log grows across tests, so the newest line carrying this text is taken.
            string sent = File.ReadAllLines(Path.Combine(Run, "sms.log")).Last(l => l.Contains("Stock low"));
            Assert.Equal("{\"to\": \"9876543210\", \"text\": \"Stock low\"}", sent);
            Assert.Equal(1, Logged(11)["asl_status"]);
            Assert.Equal("SENT 1 to 9876543210", Logged(11)["asl_status_log"]);
            Assert.Equal("9876543210", Logged(11)["asl_valid_mobile_email"]);
        }

        [Fact]
        public void SmsWithUnicodeToHexaSendsTheHexForm()
        {
            // Uses API 2; the assertion expects an @U-prefixed encoded form in the gateway log
            // instead of the plain text.
            Assert.True(Sender().smsMessageSend(12, 2, "9876543211", "Hi", "", false, false, 0, "", ""));

            Assert.Contains("\"text\": \"@U00480069\"", File.ReadAllText(Path.Combine(Run, "sms.log")));
        }

        [Fact]
        public void MailReachesSmtpServerWithAttachment()
        {
            FileBinayArray report = new FileBinayArray { FileNameWithPath = Path.Combine(Files, "report.txt"), FileBinary = Encoding.ASCII.GetBytes("closing stock 42") };

            Assert.True(Sender().mailSend(13, 1, "owner@calleria.test", "", "", "Stock report", "See attached", new List<FileBinayArray> { report }, false, false, 0, "", ""));

            string mail = Smtp("Stock report");
            Assert.Contains("report.txt", mail);
            // Attachments travel Base64-encoded in MIME, so the encoded bytes must appear.
            Assert.Contains(Convert.ToBase64String(report.FileBinary), mail);
            Assert.Equal(1, Logged(13)["asl_status"]);
            Assert.Equal("Mail", Logged(13)["asl_log_type"]);
        }

        [Fact]
        public void EmbeddedMailReachesSmtpServerAsHtmlWithLinkedImage()
        {
            FileBinayArray image = new FileBinayArray { FileNameWithPath = Path.Combine(Files, "chart.png") };
            // Only the path is set on the object, so the file itself is written to disk first.
            File.WriteAllBytes(image.FileNameWithPath, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            List<Tuple<string, string>> signature = new List<Tuple<string, string>> { Tuple.Create("Regards", ""), Tuple.Create("Web", "http://calleria.test") };

            Assert.True(Sender().mailSendEmbedded(14, 1, "owner@calleria.test", "", "", "Dashboard", "Today", new List<FileBinayArray> { image }, false, false, 0, "", "", false, signature));

            string mail = Smtp("Dashboard");
            Assert.Contains("text/html", mail);
            Assert.Contains("<tr>", mail);
            // The first embedded image is referenced by content id ImageID0.
            Assert.Contains("cid:ImageID0>", mail);
            // =3D is the quoted-printable form of '=', and the second signature entry renders as a
            // link.
            Assert.Contains("Web <a href=3D\"http://calleria.test\">http://calleria.test</a>", mail);
            Assert.Equal(1, Logged(14)["asl_status"]);
        }

        [Fact]
        public void ChecksAreLoggedWithTheirStatus()
        {
            // Whitespace-only content counts as empty, API 99 is not configured, and an empty To
            // address is rejected; each call returns false but still logs a row.
            Assert.False(Sender().smsMessageSend(15, 1, "9876543210", " ", "", false, false, 0, "", ""));
            Assert.False(Sender().smsMessageSend(16, 99, "9876543210", "Stock low", "", false, false, 0, "", ""));
            Assert.False(Sender().mailSend(17, 1, "", "", "", "Stock report", "Body", null, false, false, 0, "", ""));

            Assert.Equal("SMS Message is empty", Logged(15)["asl_status_log"]);
            Assert.Equal("Mobile API Not configured", Logged(16)["asl_status_log"]);
            Assert.Equal("Mail To Address is empty", Logged(17)["asl_status_log"]);
            // A rejected check is logged with status 0.
            Assert.Equal(0, Logged(17)["asl_status"]);
        }
    }
}

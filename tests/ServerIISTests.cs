/*
 * End-to-end tests that call the hosted service over HTTP with JSON, using the route names it
 * exposes. They check files, databases and INI settings under WebRoot, the folder the service
 * reports as its install path. Values filled by the background refresh are polled with WaitFor.
 * Several tests steer the service by writing its INI file and restore the values afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Calleria.Tools.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calleria.Tests
{
    public class ServerIISTests
    {
        /// <summary>
        /// Route names are appended to this base address.
        /// </summary>
        const string Service = "http://127.0.0.1:18080/ServerIIS.svc/";
        const string Stock = "Data Source=127.0.0.1,14330;Initial Catalog=CalleriaStock;User ID=sa;Password=stub";
        const string WebOrder = "Data Source=127.0.0.1,14330;Initial Catalog=CalleriaWebOrder;User ID=sa;Password=stub";
        static readonly string Run = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/../../../.run");
        static readonly string WebRoot = Path.Combine(Run, "StockServerIIS");

        /// <summary>
        /// A method that returns a string comes back as a JSON string token.
        /// </summary>
        static JToken Get(string endpoint)
        {
            return JToken.Parse(new WebClient().DownloadString(Service + endpoint));
        }

        static JToken Post(string endpoint, object request)
        {
            WebClient cl = new WebClient();
            cl.Headers[HttpRequestHeader.ContentType] = "application/json";
            return JToken.Parse(cl.UploadString(Service + endpoint, JsonConvert.SerializeObject(request)));
        }

        static JToken WaitFor(string endpoint, Func<JToken, bool> ready)
        {
            // Makes up to 120 attempts 500 ms apart, about a minute; the sleep runs only after a
            // failed attempt.
            for (int i = 0; i < 120; i++, Thread.Sleep(500))
            {
                JToken answer = Get(endpoint);
                // A null answer means the cached object is not filled yet, and it is never passed
                // to ready.
                if (answer.Type != JTokenType.Null && ready(answer))
                {
                    return answer;
                }
            }
            throw new TimeoutException(endpoint);
        }

        [Fact]
        public void BackgroundRefreshRunsEachIntervalAndStopsWhenSet()
        {
            WaitFor("ServerIISStatus", s => s.ToString().EndsWith("running"));
            // Each switch is written to the INI and then waited for, because the status changes
            // only once the service has reread the setting.
            SetupConfigIni.write(WebRoot, "ServerIISBGStopped", "1", "InstallSettings");
            WaitFor("ServerIISStatus", s => s.ToString().EndsWith("stopped"));
            SetupConfigIni.write(WebRoot, "ServerIISBGStopped", "0", "InstallSettings");
            WaitFor("ServerIISStatus", s => s.ToString().EndsWith("running"));

            // The timer log must show that the stopped value was seen.
            Assert.Contains("ServerIISBGStopped : 1", File.ReadAllText(Path.Combine(WebRoot, "Log", "ServerIISBGTimer.log")));
        }

        [Fact]
        public void ServerInfoAndDiskFreeSpaceAfterFirstRefresh()
        {
            // DatabaseInformation appears only after the first refresh.
            JToken info = WaitFor("ServerInfo", i => i["DatabaseInformation"] != null);
            JToken disk = Get("ServerDiskFreeSpaceCheck");

            Assert.Contains("\"Name\":\"CalleriaStock\"", (string)info["DatabaseInformation"]);
            Assert.Equal(WebRoot, (string)info["InstallPath"]);
            Assert.True((double)info["InstallPathDiskTotalSize"] > 0);
            // The disk check copies its numbers from the same cached server information.
            Assert.Equal((double)info["InstallPathDiskTotalAvailableSize"], (double)disk["AvailableSize"]);
            Assert.True((bool)disk["SpaceSufficient"]);
        }

        [Fact]
        public void OnlineOrderDashboardAndSettingWithTodaysOrders()
        {
            // Seeds settings, two stock orders, an adjustment for one of them, save-log entries
            // for W1 and W3, and two orders in the web order catalog; the expected counts below
            // follow from these rows.
            SQLCMD.executeNonQuery("insert into WebOrder_Server_Setting values (1)", Stock, 30);
            SQLCMD.executeNonQuery("insert into api_3Party_setting values (5, 'Shop', 1)", Stock, 30);
            SQLCMD.executeNonQuery("insert into salesorder_header values (1, 1, 2026, 5, 'W1', getdate(), 0), (2, 1, 2026, 5, 'W2', getdate(), 0)", Stock, 30);
            SQLCMD.executeNonQuery("insert into salesorder_adjdtl values (1, 2026, 1)", Stock, 30);
            SQLCMD.executeNonQuery("insert into online_order_save_log values (5, 'W1', getdate()), (5, 'W3', getdate())", Stock, 30);
            SQLCMD.executeNonQuery("insert into salesorder_header values (1, 1, 2026, 0, 'H1', getdate(), 0), (2, 1, 2026, 0, 'H2', getdate(), 0)", WebOrder, 30);

            // Waits for script 4, then for the web order database to be reported as connected.
            string data = (string)WaitFor("OODB", d => ((string)d["OODBData"]).Contains("\"scriptid\":4"))["OODBData"];
            JToken setting = WaitFor("OOS", s => (bool)s["CalleriaWODBConnected"]);

            Assert.Contains("{\"scriptid\":1,\"apiid\":5,\"datacount\":\"1/2\"", data);
            Assert.Contains("{\"scriptid\":3,\"apiid\":5,\"datacount\":\"1\"", data);
            Assert.Contains("{\"scriptid\":4,\"apiid\":0,\"datacount\":\"2\"", data);
            // After the refresh, W3 must be the first row left in the save log.
            Assert.Equal("W3", SQLDT.dataTable("select oosl_order_no from online_order_save_log", Stock, 30).Rows[0][0]);
            Assert.True((bool)setting["OnlineOrderActivated"] && (bool)setting["CalleriaWOActivated"] && (bool)setting["CalleriaWODBConnected"]);
            Assert.Contains("Calleria Host Server Today Order Count", (string)setting["DashboardDetail"]);

            // Deactivating the web order server must be reported as not activated and not
            // connected on the next refresh.
            SQLCMD.executeNonQuery("update WebOrder_Server_Setting set woss_active=0", Stock, 30);
            Assert.False((bool)WaitFor("OOS", s => !(bool)s["CalleriaWOActivated"])["CalleriaWODBConnected"]);
        }

        [Fact]
        public void LicenceServerRefusalIsReported()
        {
            // The licence server answers 403, and LicenseUpdate returns that message as text.
            Assert.Contains("(403) Forbidden", (string)Get("LicenseUpdate"));

            JToken licence = Get("ORMData");
            Assert.Contains("(403) Forbidden", (string)licence["ExceptionObj"]["Message"]);
            // The published registration data keeps the empty activation response, so CustomerId
            // is 0.
            Assert.Equal(0, (int)licence["OAR"]["CustomerId"]);
        }

        [Fact]
        public void AlertSendsSmsAndMail()
        {
            // The service's sender writes to the stock database, so the gateway and mail rows are
            // seeded there.
            AlertTests.ConfigureGatewayAndMail(Stock);

            // AlertType is sent as its numeric value.
            JToken sms = Post("Alert", new { AlertType = 1, AlertSettingID = 21, SmsAPIId_ConfigMailId = 1, MobileNumber = "9876500001", Content = "Web alert", RequestSystem = "", ScriptAargumentValue = "" });
            JToken mail = Post("Alert", new
            {
                AlertType = 2, AlertSettingID = 22, SmsAPIId_ConfigMailId = 1, ToAddress = "owner@calleria.test", Subject = "Web mail", Content = "Hello", RequestSystem = "", ScriptAargumentValue = "",
                AttachedFiles = new[] { new { FileNameWithPath = Path.Combine(Run, "web.txt"), FileBinary = new[] { 104, 105 } } }
            });

            Assert.True((bool)sms["Result"]);
            Assert.Contains("{\"to\": \"9876500001\", \"text\": \"Web alert\"}", File.ReadAllText(Path.Combine(Run, "sms.log")));
            Assert.True((bool)mail["Result"]);
            Assert.Contains("Subject: Web mail", File.ReadAllText(Path.Combine(Run, "smtp.log")));
            // Both sends must be logged as successful in the stock database.
            Assert.Equal(2, SQLDT.dataTable("select * from alert_send_log where asl_status=1 and asl_ash_id in (21, 22)", Stock, 30).Rows.Count);
        }

        [Fact]
        public void XMLDataToExcelWritesItsFile()
        {
            System.Data.DataTable dt = new System.Data.DataTable("Stock");
            dt.Columns.Add("Item");
            dt.Rows.Add("Rice");
            StringWriter xml = new StringWriter();
            // The schema is written because the service rebuilds the table with DataTable.ReadXml.
            dt.WriteXml(xml, System.Data.XmlWriteMode.WriteSchema);
            string fileName = Path.Combine(WebRoot, "Excel", "stock.xls");

            // The caller's folder is discarded: the file must appear under WebRoot's Excel folder
            // and not at the requested path.
            JToken answer = Post("XMLDataToExcel", new { XMLData = xml.ToString(), FileName = Path.Combine(Run, "stock.xls") });

            Assert.Equal(JTokenType.Null, answer["ExceptionObj"].Type);
            Assert.Equal(fileName, (string)answer["FileName"]);
            Assert.Equal(new[] { "Stock", "Item", "Rice" }, File.ReadAllLines(fileName));
            Assert.False(File.Exists(Path.Combine(Run, "stock.xls")));
            // Malformed XML comes back as an answer with ExceptionObj set, not as an HTTP error.
            Assert.NotEqual(JTokenType.Null, Post("XMLDataToExcel", new { XMLData = "<broken", FileName = fileName })["ExceptionObj"].Type);
        }

        [Fact]
        public void SQLServiceStatusWithServerUpAndUnreachable()
        {
            Assert.True((bool)Post("SQLServiceStatus", new { })["Running"]);

            // The refresh is stopped before SQLServerName points at an unreachable port. Both
            // settings are restored before asserting, so later tests see a working server.
            SetupConfigIni.write(WebRoot, "ServerIISBGStopped", "1", "InstallSettings");
            WaitFor("ServerIISStatus", s => s.ToString().EndsWith("stopped"));
            SetupConfigIni.write(WebRoot, "SQLServerName", "127.0.0.1,1", "InstallSettings");
            JToken down = Post("SQLServiceStatus", new { });
            SetupConfigIni.write(WebRoot, "SQLServerName", "127.0.0.1,14330", "InstallSettings");
            SetupConfigIni.write(WebRoot, "ServerIISBGStopped", "0", "InstallSettings");

            Assert.False((bool)down["Running"]);
            Assert.NotEqual(JTokenType.Null, down["ExceptionObj"].Type);
        }

        [Fact]
        public void BackupIsTakenListedDownloadedAndDeleted()
        {
            // TakeBackup returns the new file name, which stays pending until a download is
            // reported.
            string fileName = (string)Get("TakeBackup");
            Assert.EndsWith(".bak", fileName);
            Assert.Contains(fileName, Get("BackupPendingFile")["PendingFiles"].ToObject<string[]>());
            // The same file must be downloadable through the backupdb path.
            Assert.Equal(File.ReadAllBytes(Path.Combine(WebRoot, "Backup", fileName)), new WebClient().DownloadData("http://127.0.0.1:18080/backupdb/" + fileName));

            // Reporting the download marks the file, so nothing remains pending.
            Post("objDownloadBackupFileResponce", new { FileName = fileName });
            JToken status = Get("ClientBackupDownloadStatus");
            Assert.Equal(fileName, (string)status["LastDownloadFile"]);
            Assert.Equal(0, (int)status["PendingFileCount"]);
            Assert.Empty(Get("BackupPendingFile")["PendingFiles"]);

            File.WriteAllText(Path.Combine(Run, "keep.bak"), "");
            // Only the file name is used, so a same-named file outside the backup folder survives.
            Post("BackupFileAction", new { FileName = Path.Combine(Run, "keep.bak") });
            Assert.True(File.Exists(Path.Combine(Run, "keep.bak")));
            Assert.True((bool)Post("BackupFileAction", new { FileName = fileName })["Deleted"]);
            Assert.False(File.Exists(Path.Combine(WebRoot, "Backup", fileName)));
        }

        [Fact]
        public void ManualBackupRemainderWithAndWithoutTodaysBackup()
        {
            // A time from yesterday must prompt a reminder; one from today must not.
            SetupConfigIni.write(WebRoot, "LastBackupTime", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"), "Manual");
            Assert.True((bool)Get("ManualBackupRemainder")["Remind"]);

            SetupConfigIni.write(WebRoot, "LastBackupTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "Manual");
            Assert.False((bool)Get("ManualBackupRemainder")["Remind"]);
        }
    }
}

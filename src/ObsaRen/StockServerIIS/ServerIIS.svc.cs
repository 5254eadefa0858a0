/*
 * Implements a service for a stock server that reports status, refreshes licence data, exports XML
 * tables to Excel, sends SMS and mail alerts, probes SQL Server and manages database backup files.
 * Several calls only hand back objects cached in ServerIISGlobal. LicenseUpdate is the one call
 * here that replaces a cached object. Backups live in a Backup folder under the install path.
 * SetupConfigIni sections record the last backup per source, and the Download section stores each
 * file name a client has downloaded; .bak files without that entry count as pending. Most calls
 * catch failures and return them in ExceptionObj or as text instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Calleria.Activation;
using Calleria.DataSync;
using Calleria.Tools.Common;

namespace ObsaRen
{
    public class ServerIIS : IServerIIS
    {
        /// <summary>
        /// Used by recordBackup and the Download entries; its leading yyyy-MM-dd part is what
        /// ManualBackupRemainder compares with today's date.
        /// </summary>
        private const string timeFormat = "yyyy-MM-dd HH:mm:ss";

        public string ServerIISStatus()
        {
            // A ServerIISBGPStopped value of 0 reads as running and any other value as stopped;
            // callers match on the final word.
            return "ServerIIS is running, background refresh " + (ServerIISGlobal.ServerIISBGPStopped.Equals(0) ? "running" : "stopped");
        }

        public string LicenseUpdate()
        {
            // Starts with an empty activation response, so a failed fetch still publishes a
            // non-null OAR; a refused licence request therefore shows CustomerId 0.
            objRegistrationMasterData ormd = new objRegistrationMasterData { Internet = InternetCommon.IsInternetAvailable(), OAR = new objActivationResponce() };
            try
            {
                ormd.OAR = RegistrationLicenseData.getData();
                return "License updated";
            }
            catch (Exception ex)
            {
                // Only the message is kept, wrapped in a new Exception.
                ormd.ExceptionObj = new Exception(ex.Message);
                return ex.Message;
            }
            finally
            {
                // Runs on success and failure alike, so RegistrationMasterData returns the outcome
                // of the latest attempt.
                ServerIISGlobal.objRMD = ormd;
            }
        }

        public objXMLDataToExcel XMLDataToExcel(objXMLDataToExcel oxte)
        {
            try
            {
                DataTable dt = new DataTable();
                // DataTable.ReadXml needs an inline schema to build columns, so callers must
                // serialize with the schema included.
                dt.ReadXml(new StringReader(oxte.XMLData));
                // Keeps only the file name part of the caller's path. A request for any folder's
                // stock.xls is written to the Excel folder under the install path, and that
                // rewritten name is returned.
                oxte.FileName = Path.Combine(new common().getInstallPath(), "Excel", Path.GetFileName(oxte.FileName));
                Directory.CreateDirectory(Path.GetDirectoryName(oxte.FileName));
                new SqlToExcel_Interop.SqlToExcel().DataTableToExcel(dt, oxte.FileName);
            }
            catch (Exception ex)
            {
                // If parsing fails, FileName is still the caller's value; later failures return
                // the rewritten one.
                oxte.ExceptionObj = new Exception(ex.Message);
            }
            return oxte;
        }

        public objAlert AlertProcess(objAlert oa)
        {
            // Rereads the INI on every call, so edits to it apply on the next request.
            GlobalVariables.ReadINI();
            sendSMS_Mail sender = new sendSMS_Mail(SQLConnection.getServerConnection(500), new common().getInstallPath());
            // An AlertType not matched below leaves Result as the caller sent it; missing Cc, Bcc
            // and signature values are passed as empty.
            switch (oa.AlertType)
            {
                case AlertType.SMS:
                    oa.Result = sender.smsMessageSend(oa.AlertSettingID, oa.SmsAPIId_ConfigMailId, oa.MobileNumber, oa.Content, oa.DNDNumber, false,
                        oa.SkipLogTableInsert, oa.ResendLogId, oa.RequestSystem, oa.ScriptAargumentValue);
                    break;
                case AlertType.Mail:
                    oa.Result = sender.mailSend(oa.AlertSettingID, oa.SmsAPIId_ConfigMailId, oa.ToAddress, oa.CcAddress ?? "", oa.BccAddress ?? "", oa.Subject, oa.Content,
                        oa.AttachedFiles, false, oa.SkipLogTableInsert, oa.ResendLogId, oa.RequestSystem, oa.ScriptAargumentValue);
                    break;
                case AlertType.MailEmbedded:
                    oa.Result = sender.mailSendEmbedded(oa.AlertSettingID, oa.SmsAPIId_ConfigMailId, oa.ToAddress, oa.CcAddress ?? "", oa.BccAddress ?? "", oa.Subject, oa.Content,
                        oa.AttachedFiles, false, oa.SkipLogTableInsert, oa.ResendLogId, oa.RequestSystem, oa.ScriptAargumentValue, oa.MessageIsBliend,
                        oa.Signature ?? new List<Tuple<string, string>>());
                    break;
            }
            return oa;
        }

        public objSQLService SQLServiceStatus(objSQLService oss)
        {
            try
            {
                GlobalVariables.ReadINI();
                // Opening and immediately closing a connection is the whole probe; an unreachable
                // server ends in the catch.
                SQLConnection.Close(SQLConnection.Open(SQLConnection.getServerConnection(5)));
                oss.Running = true;
            }
            catch (Exception ex)
            {
                oss.Running = false;
                oss.ExceptionObj = new Exception(ex.Message);
            }
            return oss;
        }

        public string BackupRequest()
        {
            try
            {
                GlobalVariables.ReadINI();
                Directory.CreateDirectory(backupPath());
                // The name is the database name plus a local timestamp to the second, so names
                // sort chronologically; two requests in the same second produce the same name.
                string fileName = GlobalVariables.SQLDatabaseName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
                // Single quotes in the path are doubled so they stay inside the N'...' literal,
                // and the database name is bracketed as an identifier.
                SQLCMD.executeNonQuery("BACKUP DATABASE [" + GlobalVariables.SQLDatabaseName + "] TO DISK = N'" + Path.Combine(backupPath(), fileName).Replace("'", "''") + "'",
                    SQLConnection.getServerConnection(500), 500);
                // Recorded only after the backup statement returns, so a failed backup leaves the
                // IISServer section unchanged.
                recordBackup(BackupIniSectionName.IISServer, fileName);
                return fileName;
            }
            catch (Exception ex)
            {
                // Callers tell failure from success by this prefix rather than by a .bak name.
                return "Backup failed : " + ex.Message;
            }
        }

        public objBackupFileAction BackupFileAction(objBackupFileAction orcsbf)
        {
            try
            {
                // Stripping the directory limits deletion to the backup folder. File.Delete does
                // not throw for an absent file, so Deleted also becomes true in that case.
                File.Delete(Path.Combine(backupPath(), Path.GetFileName(orcsbf.FileName)));
                orcsbf.Deleted = true;
            }
            catch (Exception ex)
            {
                orcsbf.ExceptionObj = new Exception(ex.Message);
            }
            return orcsbf;
        }

        public objBackupPendingFile BackupPendingFile()
        {
            try
            {
                return new objBackupPendingFile { PendingFiles = pendingFiles() };
            }
            catch (Exception ex)
            {
                return new objBackupPendingFile { ExceptionObj = new Exception(ex.Message) };
            }
        }

        public objManualBackupRemainder ManualBackupRemainder()
        {
            string lastBackupTime = SetupConfigIni.read("LastBackupTime", BackupIniSectionName.Manual.ToString());
            // Remind stays true unless the stored time begins with today's date, so an empty entry
            // or one from yesterday asks for a backup.
            return new objManualBackupRemainder { LastBackupTime = lastBackupTime, Remind = !lastBackupTime.StartsWith(DateTime.Now.ToString("yyyy-MM-dd")) };
        }

        public objOnlineOrderDashboard OnlineOrderDashboardData()
        {
            // Returns the cached object as is, which is null until something fills it; the next
            // three calls work the same way.
            return ServerIISGlobal.objOODB;
        }

        public objOnlineOrderSetting OnlineOrderSetting()
        {
            return ServerIISGlobal.objOOS;
        }

        public objRegistrationMasterData RegistrationMasterData()
        {
            return ServerIISGlobal.objRMD;
        }

        public objServerInformation ServerInformation()
        {
            return ServerIISGlobal.objSI;
        }

        public objDownloadBackupFileResponce DownloadBackupFileResponce(objDownloadBackupFileResponce odbfr)
        {
            try
            {
                // Updates the Download section's last file and time, then stores the file name
                // itself as a key with the download time, which removes the file from
                // pendingFiles.
                recordBackup(BackupIniSectionName.Download, odbfr.FileName);
                SetupConfigIni.write(odbfr.FileName, DateTime.Now.ToString(timeFormat), BackupIniSectionName.Download.ToString());
            }
            catch (Exception ex)
            {
                odbfr.ExceptionObj = new Exception(ex.Message);
            }
            return odbfr;
        }

        public objServerDiskFreeSpaceCheck ServerDiskFreeSpaceCheck()
        {
            // Read once into a local, so every field below comes from the same snapshot.
            objServerInformation osi = ServerIISGlobal.objSI;
            if (osi == null)
            {
                return new objServerDiskFreeSpaceCheck { ExceptionObj = new Exception("Server information not yet refreshed") };
            }
            // SpaceSufficient means no extra space is required: a required size of 0 or less gives
            // true, and any positive value gives false.
            return new objServerDiskFreeSpaceCheck
            {
                InstallPathDrive = osi.InstallPathDrive,
                AvailableSize = osi.InstallPathDiskTotalAvailableSize,
                RequiredSize = osi.InstallPathDiskTotalRequierdSize,
                SpaceSufficient = osi.InstallPathDiskTotalRequierdSize <= 0,
                ExceptionObj = osi.ExceptionObj
            };
        }

        public objClientBackupDownloadStatus ClientBackupDownloadStatus()
        {
            try
            {
                string section = BackupIniSectionName.Download.ToString();
                return new objClientBackupDownloadStatus
                {
                    LastDownloadFile = SetupConfigIni.read("LastBackupFile", section),
                    LastDownloadTime = SetupConfigIni.read("LastBackupTime", section),
                    PendingFileCount = pendingFiles().Count
                };
            }
            catch (Exception ex)
            {
                return new objClientBackupDownloadStatus { ExceptionObj = new Exception(ex.Message) };
            }
        }

        private string backupPath()
        {
            return Path.Combine(new common().getInstallPath(), "Backup");
        }

        private List<string> pendingFiles()
        {
            string path = backupPath();
            // A missing folder yields an empty list. Otherwise the .bak names are sorted and kept
            // only while the Download section has no value under that name.
            return Directory.Exists(path) ? Directory.GetFiles(path, "*.bak").Select(f => Path.GetFileName(f)).OrderBy(f => f)
                .Where(f => SetupConfigIni.read(f, BackupIniSectionName.Download.ToString()).Length.Equals(0)).ToList() : new List<string>();
        }

        private void recordBackup(BackupIniSectionName sectionName, string fileName)
        {
            SetupConfigIni.write("LastBackupFile", fileName, sectionName.ToString());
            SetupConfigIni.write("LastBackupTime", DateTime.Now.ToString(timeFormat), sectionName.ToString());
        }
    }
}

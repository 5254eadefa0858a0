/*
 * Plain data objects that carry results and requests between parts of the program. They hold only
 * auto-properties, so every value starts as null, zero or false, and nothing is checked when a
 * value is assigned. Most classes pair their data with an ExceptionObj property, so a callee can
 * return a failure inside the object instead of throwing. objRegistrationMasterData wraps the
 * objActivationResponce read from the activation service. objAlert gathers what one SMS or mail
 * alert needs, including attachments as FileBinayArray entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Calleria.Activation;

namespace Calleria.Tools.Common
{
    public class objServerInformation
    {
        public string DatabaseInformation { get; set; }
        public Exception ExceptionObj { get; set; }
        /// <summary>
        /// The drive array is skipped by serializers that honour data-contract attributes, such as
        /// DataContractSerializer, so a serialized objServerInformation carries its other values
        /// but not the DriveInfo objects.
        /// </summary>
        [IgnoreDataMember]
        public System.IO.DriveInfo[] ServerDriveInfo { get; set; }
        public string InstallPath { get; set; }
        public string InstallPathDrive { get; set; }
        public double DatabaseSizeEachGBRequiredSize { get; set; }
        public double InstallPathDiskTotalAvailableSize { get; set; }
        public double InstallPathDiskTotalSize { get; set; }
        public double InstallPathDiskTotalUsedSize { get; set; }
        public double InstallPathDiskTotalRequierdSize { get; set; }
        public string ShutdownTime { get; set; }
    }

    public class objRegistrationMasterData
    {
        public Exception ExceptionObj { get; set; }
        public bool Internet { get; set; }
        public objActivationResponce OAR { get; set; }
    }

    public class objOnlineOrderDashboard
    {
        public int CRMCustomerID { get; set; }
        public bool Internet { get; set; }
        public string OODBData { get; set; }
        public Exception ExceptionObj { get; set; }
    }

    public class objOnlineOrderSetting
    {
        public int CRMCustomerID { get; set; }
        public bool Internet { get; set; }
        public bool OnlineOrderActivated { get; set; }
        public bool CalleriaWOActivated { get; set; }
        public bool CalleriaWODBConnected { get; set; }
        public string DashboardDetail { get; set; }
        public string SettingData { get; set; }
        public Exception ExceptionObj { get; set; }
    }

    public class objServerDiskFreeSpaceCheck
    {
        public string InstallPathDrive { get; set; }
        public double AvailableSize { get; set; }
        public double RequiredSize { get; set; }
        public bool SpaceSufficient { get; set; }
        public Exception ExceptionObj { get; set; }
    }

    /// <summary>
    /// Members are numbered from 1, so an objAlert whose AlertType was never set holds 0, which
    /// matches none of them.
    /// </summary>
    public enum AlertType : int
    {
        SMS = 1,
        Mail = 2,
        MailEmbedded = 3
    }

    public class objAlert
    {
        public AlertType AlertType { get; set; }
        public int AlertSettingID { get; set; }
        public int SmsAPIId_ConfigMailId { get; set; }
        public string MobileNumber { get; set; }
        public string DNDNumber { get; set; }
        public string ToAddress { get; set; }
        public string CcAddress { get; set; }
        public string BccAddress { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// Each attachment carries both a path and the file's bytes; common.ByteArrayToFile can
        /// write such bytes back to a path.
        /// </summary>
        public List<FileBinayArray> AttachedFiles { get; set; }
        public bool SkipLogTableInsert { get; set; }
        public int ResendLogId { get; set; }
        public string RequestSystem { get; set; }
        public string ScriptAargumentValue { get; set; }
        public bool MessageIsBliend { get; set; }
        /// <summary>
        /// Tuple items are read-only, so changing one signature entry means replacing that Tuple in
        /// the list.
        /// </summary>
        public List<Tuple<string, string>> Signature { get; set; }
        /// <summary>
        /// Result is the only outcome field here; unlike most classes in this namespace, objAlert
        /// has no ExceptionObj.
        /// </summary>
        public bool Result { get; set; }
    }

    public class objXMLDataToExcel
    {
        public string XMLData { get; set; }
        public string FileName { get; set; }
        public Exception ExceptionObj { get; set; }
    }

    public class objSQLService
    {
        public bool Running { get; set; }
        public Exception ExceptionObj { get; set; }
    }

    public class objBackupFileAction
    {
        public string FileName { get; set; }
        public bool Deleted { get; set; }
        public Exception ExceptionObj { get; set; }
    }

    public class objBackupPendingFile
    {
        public List<string> PendingFiles { get; set; }
        public Exception ExceptionObj { get; set; }
    }

    public class objManualBackupRemainder
    {
        public bool Remind { get; set; }
        public string LastBackupTime { get; set; }
    }

    public class objDownloadBackupFileResponce
    {
        public string FileName { get; set; }
        public Exception ExceptionObj { get; set; }
    }

    public class objClientBackupDownloadStatus
    {
        public string LastDownloadFile { get; set; }
        public string LastDownloadTime { get; set; }
        public int PendingFileCount { get; set; }
        public Exception ExceptionObj { get; set; }
    }
}

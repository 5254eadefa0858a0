/*
 * Declares a WCF web-HTTP contract of sixteen operations, each bound to a URL path by its
 * UriTemplate and replying in JSON, plus a separate int-backed enum valued 1 to 3. The eleven GET
 * operations take no arguments, so a request is identified by its path alone. The five POST
 * operations each read one JSON object from a bare body and return an object of the same type.
 * Behavior comes from an implementing class hosted on a web HTTP endpoint; these attributes only
 * shape routing and serialization.
 */
namespace ObsaRen
{
    using Calleria.Tools.Common;
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Web;

    /// <summary>
    /// Only members marked OperationContract are exposed, so removing that attribute drops a
    /// method's route even if its WebGet or WebInvoke stays.
    /// </summary>
    [ServiceContract]
    public interface IServerIIS
    {
        /// <summary>
        /// A GET has no request body, so RequestFormat has no effect here; the string result is
        /// written as a quoted JSON string, not raw text.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "ServerIISStatus", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string ServerIISStatus();

        [OperationContract]
        [WebGet(UriTemplate = "LicenseUpdate", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string LicenseUpdate();

        /// <summary>
        /// Bare body style means the client posts the object's fields at the top level of the JSON,
        /// not wrapped in a property named oxte, and the reply is unwrapped the same way.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "XMLDataToExcel", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        objXMLDataToExcel XMLDataToExcel(objXMLDataToExcel oxte);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Alert", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        objAlert AlertProcess(objAlert oa);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SQLServiceStatus", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        objSQLService SQLServiceStatus(objSQLService oss);

        /// <summary>
        /// The path comes from the template, not the method name, so clients call TakeBackup;
        /// renaming the method keeps the URL, while changing the template breaks callers.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "TakeBackup", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string BackupRequest();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "BackupFileAction", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        objBackupFileAction BackupFileAction(objBackupFileAction orcsbf);

        [OperationContract]
        [WebGet(UriTemplate = "BackupPendingFile", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        objBackupPendingFile BackupPendingFile();

        [OperationContract]
        [WebGet(UriTemplate = "ManualBackupRemainder", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        objManualBackupRemainder ManualBackupRemainder();

        /// <summary>
        /// OODB is a literal path segment matched as written; the method name plays no part in
        /// routing.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "OODB", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        objOnlineOrderDashboard OnlineOrderDashboardData();

        [OperationContract]
        [WebGet(UriTemplate = "OOS", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        objOnlineOrderSetting OnlineOrderSetting();

        [OperationContract]
        [WebGet(UriTemplate = "ORMData", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        objRegistrationMasterData RegistrationMasterData();

        [OperationContract]
        [WebGet(UriTemplate = "ServerInfo", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        objServerInformation ServerInformation();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "objDownloadBackupFileResponce", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        objDownloadBackupFileResponce DownloadBackupFileResponce(objDownloadBackupFileResponce odbfr);

        [OperationContract]
        [WebGet(UriTemplate = "ServerDiskFreeSpaceCheck", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        objServerDiskFreeSpaceCheck ServerDiskFreeSpaceCheck();

        [OperationContract]
        [WebGet(UriTemplate = "ClientBackupDownloadStatus", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        objClientBackupDownloadStatus ClientBackupDownloadStatus();
    }

    /// <summary>
    /// Values start at 1, so a default or uninitialized field of this type holds 0, which matches
    /// no member.
    /// </summary>
    public enum ServerIISURLType : int
    {
        service = 1,
        backupdb = 2,
        servicepack = 3
    }
}

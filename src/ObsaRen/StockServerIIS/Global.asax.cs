/*
 * Runs a repeating background job in an ASP.NET application. The job gathers server disk and
 * database sizes, license data, internet status and online-order counts, and stores them on
 * ServerIISGlobal. Application_Start builds the local order-count SQL, wires a BackgroundWorker
 * and a System.Timers.Timer, then calls the tick handler once by hand. Each tick reads the
 * interval and a stop flag from the INI settings and may start the worker. DoWork fills the
 * instance fields with results and error logs; RunWorkerCompleted copies those fields into
 * ServerIISGlobal objects and restarts the timer. The timer is stopped on every tick and is
 * restarted only after the worker completes or when a run is skipped, so a new run never begins
 * while one is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Calleria.DataSync;
using Calleria.Tools.Common;
using System.Data;
using Calleria.Activation;
using System.Text;
using System.ComponentModel;
using Newtonsoft.Json;
using CalleriaSoft.Common;

namespace ObsaRen
{
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Holds the three-part order-count query. Application_Start builds it once, and every
        /// worker run reuses it in the "get today order count" section.
        /// </summary>
        StringBuilder sb = new StringBuilder();

        #region variable initialize
        /// <summary>
        /// Does the periodic data collection. DoWork writes the bgw_ fields below, and
        /// RunWorkerCompleted reads them once the run has finished.
        /// </summary>
        BackgroundWorker bgw = new BackgroundWorker();
        /// <summary>
        /// Drives the cycle. Each tick stops it, and it is restarted only by RunWorkerCompleted or
        /// when a tick skips the worker.
        /// </summary>
        System.Timers.Timer timer_bgw;
        objServerInformation bgw_OSI;

        /// <summary>
        /// Result of the internet check and its exception trace. If the check throws,
        /// bgw_InternetFound keeps the value from the previous run.
        /// </summary>
        string bgw_InternetFound_Log = "";
        bool bgw_InternetFound;
        /// <summary>
        /// Set when any settings row is active, whether the web order row or a third-party API row.
        /// bgw_CalleriaWO_Activated covers only the row with id 0.
        /// </summary>
        bool bgw_onlineOrderActivated;
        bool bgw_CalleriaWO_Activated;
        /// <summary>
        /// Reset to false before each settings read. It becomes true only after a test open and
        /// close of the web order database succeeds.
        /// </summary>
        bool bgw_CalleriaWODBConnected;

        /// <summary>
        /// Error log and result table for the order-count dashboard. The table is null when online
        /// ordering is inactive or the local count query fails.
        /// </summary>
        string bgw_oodb_doWrokLog = "";
        DataTable dt_bgw_oodb_Data = new DataTable();

        /// <summary>
        /// Error log and table of settings rows (name, id, active). If the settings query throws,
        /// the table keeps the previous run's rows.
        /// </summary>
        string bgw_oos_doWrokLog = "";
        DataTable dt_bgw_oos_Data = new DataTable();

        /// <summary>
        /// Activation response and its error log. If RegistrationLicenseData.getData throws, the
        /// previous response object stays in place.
        /// </summary>
        string bgw_oar_doWrokLog = "";
        objActivationResponce bgw_oar = new objActivationResponce();
        #endregion

        protected void Application_Start(object sender, EventArgs e)
        {
            #region sql statement
            // Script 1 counts today's orders with soh_billmode 0 for each web API id. datacount is
            // "matched/total", where "matched" counts orders joined to salesorder_adjdtl rows, so
            // 3 matched out of 5 gives "3/5". Dates are compared as yyyy-mm-dd text produced by
            // style 20.
            sb.AppendLine("select 1 as scriptid, soh.soh_webapiid as apiid, cast(count(soa.soh_webapiid) as varchar) + '/' + cast(COUNT(soh.soh_webapiid) as varchar) as datacount, '' as previousedatacount ");
            sb.AppendLine("from salesorder_header as soh ");
            sb.AppendLine("left join (select soa_orderseqno, soa_ordertranyear, soa_ordercmpid, soh_webapiid from  salesorder_adjdtl as _soa with(nolock) ");
            sb.AppendLine("inner join salesorder_header as _soh with(nolock) on _soh.soh_seqno=_soa.soa_orderseqno and ");
            sb.AppendLine("_soh.soh_companyid=_soa.soa_ordercmpid and _soh.soh_tranyear = _soa.soa_ordertranyear and ");
            sb.AppendLine("convert(varchar(10), _soh.soh_billdate,20)=convert(varchar(10), getdate(),20)) as soa on ");
            sb.AppendLine("soa.soa_orderseqno=soh.soh_seqno and soa.soa_ordertranyear=soh.soh_tranyear and soa.soa_ordercmpid=soh.soh_companyid and soa.soh_webapiid=soh.soh_webapiid ");
            sb.AppendLine("where soh.soh_billmode=0 and convert(varchar(10), soh.soh_billdate,20)=convert(varchar(10), getdate(),20)");
            sb.AppendLine("group by soh.soh_webapiid ");

            // Script 2 repeats script 1 for the whole current month. It compares the first six
            // characters of style 112 (yyyymm), which match every day of that month.
            sb.AppendLine("union all (select 2 as scriptid, soh.soh_webapiid as apiid, cast(count(soa.soh_webapiid) as varchar) + '/' + cast(COUNT(soh.soh_webapiid) as varchar) as datacount, '' as previousedatacount ");
            sb.AppendLine("from salesorder_header  as soh ");
            sb.AppendLine("left join (select soa_orderseqno, soa_ordertranyear, soa_ordercmpid, soh_webapiid from  salesorder_adjdtl as _soa with(nolock) ");
            sb.AppendLine("inner join salesorder_header as _soh with(nolock) on _soh.soh_seqno=_soa.soa_orderseqno and ");
            sb.AppendLine("_soh.soh_companyid=_soa.soa_ordercmpid and _soh.soh_tranyear = _soa.soa_ordertranyear and ");
            sb.AppendLine("convert(varchar(6), _soh.soh_billdate,112)=convert(varchar(6), getdate(),112)) as soa on ");
            sb.AppendLine("soa.soa_orderseqno=soh.soh_seqno and soa.soa_ordertranyear=soh.soh_tranyear and soa.soa_ordercmpid=soh.soh_companyid and soa.soh_webapiid=soh.soh_webapiid ");
            sb.AppendLine("where soh.soh_billmode=0 and convert(varchar(6), soh.soh_billdate,112)=convert(varchar(6), getdate(),112) ");
            sb.AppendLine("group by soh.soh_webapiid)");

            // Script 3 counts, for each API id, save-log entries modified today whose
            // "apiid-orderno" key has no sales order billed today. All three parts return the same
            // four columns so that the union all is valid.
            sb.AppendLine("union all (select 3 as scriptid, oosl_api_id as apiid, cast(count(*) as varchar) as datacount, '' as previousedatacount ");
            sb.AppendLine("from online_order_save_log where (cast(oosl_api_id as varchar) + '-' + oosl_order_no) not in (select (cast(soh_webapiid as varchar) + '-' + soh_weborderno) from salesorder_header where convert(varchar(10), soh_billdate,20)=convert(varchar(10), getdate(),20)) and convert(varchar(10), oosl_modified_date,20)= convert(varchar(10), getdate(),20) group by oosl_api_id)");
            #endregion

            #region backgroundworker
            // Removing the handler before adding it keeps a single subscription, so one
            // RunWorkerAsync runs DoWork only once.
            bgw.DoWork -= new DoWorkEventHandler(bgw_DoWork);
            bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
            bgw.WorkerReportsProgress = false;
            bgw.WorkerSupportsCancellation = true;

            bgw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
            #endregion

            #region timer
            timer_bgw = new System.Timers.Timer();
            timer_bgw.Elapsed -= new System.Timers.ElapsedEventHandler(timer_bgw_Tick);
            timer_bgw.Elapsed += new System.Timers.ElapsedEventHandler(timer_bgw_Tick);
            // The starting value matters because the tick runs the worker only when this interval
            // already equals the configured one. With the default 10000 ms, the first run happens
            // at once.
            timer_bgw.Interval = 10000;
            timer_bgw.Enabled = false;
            timer_bgw.Stop();

            // Called directly so the first check happens at startup instead of after an interval.
            // The timer is still stopped here, and the tick decides whether to run the worker or
            // start the timer.
            timer_bgw_Tick(timer_bgw, new EventArgs());
            #endregion
        }

        void timer_bgw_Tick(object sender, EventArgs e)
        {
            // Stopping first prevents further Elapsed events while the decision and any worker run
            // are pending.
            timer_bgw.Stop();
            timer_bgw.Enabled = false;

            double Interval = 0;
            int Stopped = 0;

            // The interval is read from the InstallSettings section. A missing or non-numeric
            // value leaves 0, and the next line turns 0 into 10000 ms.
            try { double.TryParse(SetupConfigIni.read("ServerIISBGinterval", "InstallSettings"), out Interval); }
            catch (Exception ex) { new Log().WriteErrorLog(Log.LogFileName.ServerIISBGTimer, ex.Message); }
            Interval = Interval.Equals(0) ? 10000 : Interval;

            // A value of 0 lets the worker run, and any other value pauses it while the timer
            // keeps ticking. An unparsable value leaves 0, so the worker runs.
            try { int.TryParse(SetupConfigIni.read("ServerIISBGStopped", "InstallSettings"), out Stopped); }
            catch (Exception ex) { new Log().WriteErrorLog(Log.LogFileName.ServerIISBGTimer, ex.Message); }

            new Log().WriteInformationLog(Log.LogFileName.ServerIISBGTimer, "ServerIISBGStopped : " + Stopped.ToString());
            new Log().WriteInformationLog(Log.LogFileName.ServerIISBGTimer, "ServerIISBGinterval : " + Interval.ToString() + ", Timer Interval : " + timer_bgw.Interval.ToString());

            // When the configured interval has changed, this tick only applies the new interval
            // and restarts the timer. For example, a setting of 30000 with the timer at 10000 sets
            // 30000 and waits 30 s before the first run.
            if (timer_bgw.Interval.Equals(Interval))
            {
                ServerIISGlobal.ServerIISBGPStopped = Stopped;
                // GlobalVariables.ReadINI runs before each worker start so the run sees current
                // settings. The timer is not restarted here but in bgw_RunWorkerCompleted.
                if (Stopped.Equals(0)) { GlobalVariables.ReadINI(); bgw.RunWorkerAsync(); }
                else { timer_bgw.Start(); timer_bgw.Enabled = true; }
            }
            else { timer_bgw.Interval = Interval; timer_bgw.Start(); timer_bgw.Enabled = true; }
        }

        /// <summary>
        /// Runs on the worker thread and only fills fields. Each section catches its own
        /// exceptions, so a failure in one does not stop the later ones; only the
        /// inactive-online-order case ends the method early.
        /// </summary>
        void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            //Server Information
            #region server information

            bgw_OSI = new objServerInformation
            {
                DatabaseInformation = null,
                ExceptionObj = null,
                ServerDriveInfo = null,
                InstallPath = "",
                InstallPathDrive = "",
                DatabaseSizeEachGBRequiredSize = 2,
                InstallPathDiskTotalAvailableSize = 0,
                InstallPathDiskTotalSize = 0,
                InstallPathDiskTotalUsedSize = 0,
                InstallPathDiskTotalRequierdSize = 0,
                ShutdownTime = ""
            };
            // Any field this block does not reach keeps the default set above. A
            // DatabaseSizeEachGBRequiredSize of 2 means twice the database size is counted as
            // needed disk space.
            try
            {
                bgw_OSI.InstallPath = new common().getInstallPath();

                // Sizes only databases whose row or log files lie under InstallPath\Database. The
                // summed size is multiplied by 8096 for bytes, then divided by 1024 per step for
                // KB, MB and GB, each rounded to two places, and rows are sorted largest first.
                // Single quotes in the path are doubled so the path stays one SQL string literal.
                DataTable serverDatabaseInfo = SQLDT.dataTable("select sd.name as [Name], " +
                                                            "round((cast(sum(smf.size) as float) * 8096),2) as [Bytes], " +
                                                            "round((cast(sum(smf.size) as float) * 8096) / (1024),2) as [KB], " +
                                                            "round((cast(sum(smf.size) as float) * 8096) / (1024 * 1024),2) as [MB], " +
                                                            "round((cast(sum(smf.size) as float) * 8096) / (1024 * 1024 * 1024),2) as [GB] " +
                                                            "from sys.databases sd " +
                                                            "inner join sys.master_files smf on sd.database_id = smf.database_id " +
                                                            "and  smf.type_desc in('rows','log') and smf.physical_name like ('" + (bgw_OSI.InstallPath ?? "").Replace("'", "''") + "\\Database\\%') " +
                                                            "group by sd.name order by [GB] desc",
                                                             SQLConnection.getServerConnection(500), 500);
                // The table is turned into a JSON string with the same replacement list used for
                // every table this class publishes.
                bgw_OSI.DatabaseInformation = Convertion.DataTableToJsonWithJsonNet(serverDatabaseInfo, new List<string>() { "[,(", "],)" });

                // GetPathRoot returns a root such as C:\, which is the same form as the
                // DriveInfo.Name compared below.
                bgw_OSI.InstallPathDrive = System.IO.Path.GetPathRoot(bgw_OSI.InstallPath);
                bgw_OSI.ServerDriveInfo = System.IO.DriveInfo.GetDrives();
                foreach (System.IO.DriveInfo driveInfo in bgw_OSI.ServerDriveInfo)
                {
                    if (driveInfo.Name.Equals(bgw_OSI.InstallPathDrive))
                    {
                        // A drive that is not ready leaves every disk size at 0.
                        if (!driveInfo.IsReady) { break; }
                        // Integer division by 2^30 truncates to whole gigabytes: 500,000,000,000
                        // bytes gives 465.
                        bgw_OSI.InstallPathDiskTotalSize = driveInfo.TotalSize / 1073741824;
                        bgw_OSI.InstallPathDiskTotalAvailableSize = driveInfo.TotalFreeSpace / 1073741824;
                        bgw_OSI.InstallPathDiskTotalUsedSize = bgw_OSI.InstallPathDiskTotalSize - bgw_OSI.InstallPathDiskTotalAvailableSize;
                        double totalSizeInGB = 0;
                        // Sums the GB column over all rows. With no rows, Compute yields DBNull,
                        // whose empty string fails to parse and leaves 0.
                        double.TryParse(serverDatabaseInfo.Compute("sum(gb)", "").ToString(), out totalSizeInGB);
                        // Required space is twice the database total minus the free space, with a
                        // floor of 0. With 40 GB of databases and 50 GB free this gives 80 - 50 =
                        // 30; with 100 GB free it gives -20, which is clamped to 0.
                        bgw_OSI.InstallPathDiskTotalRequierdSize = (bgw_OSI.DatabaseSizeEachGBRequiredSize * totalSizeInGB) - bgw_OSI.InstallPathDiskTotalAvailableSize;
                        bgw_OSI.InstallPathDiskTotalRequierdSize = bgw_OSI.InstallPathDiskTotalRequierdSize < 0 ? 0 : bgw_OSI.InstallPathDiskTotalRequierdSize;
                        break;
                    }
                }
                // The shutdown time is optional, and a failure here is ignored so it cannot
                // replace the collected sizes with an exception.
                try { bgw_OSI.ShutdownTime = new systemCommon().GetLastSystemShutdown().ToString(); }
                catch { }
            }
            catch (Exception ex)
            {
                // An earlier failure is kept on the object instead of being thrown, so
                // RunWorkerCompleted still publishes it along with any partial values.
                bgw_OSI.ExceptionObj = ex;
            }
            #endregion

            //Internet Found
            #region Internet found
            try
            {
                bgw_InternetFound_Log = "";
                bgw_InternetFound = InternetCommon.IsInternetAvailable();
            }
            catch (Exception ex) { bgw_InternetFound_Log = ExceptionTrace.Trace(ex); }
            #endregion

            //customer Activation Details
            #region customer activation detail

            bgw_oar_doWrokLog = "";
            try
            {
                bgw_oar = RegistrationLicenseData.getData();
            }
            catch (Exception ex)
            {
                // The log was just cleared, so the trace is stored with no leading newline.
                bgw_oar_doWrokLog = (bgw_oar_doWrokLog.Trim().Length > 0 ? Environment.NewLine : "") +
                    ExceptionTrace.Trace(ex);
            }
            #endregion

            //Online Order Setting
            #region online order setting

            #region get setting
            try
            {
                bgw_oos_doWrokLog = "";
                bgw_CalleriaWODBConnected = false;

                // Builds one settings table from two sources. It holds a fixed-name row with id 0
                // from WebOrder_Server_Setting, plus each third-party API setting whose id is
                // below 9000.
                dt_bgw_oos_Data = SQLDT.dataTable("select 'Calleria Web Order' as name, 0 as id, woss_active as active from WebOrder_Server_Setting " +
                                                    "union all(select a3s_name as name, a3s_id as id, " +
                                                    "a3s_active as active from api_3Party_setting where a3s_id<9000)",
                                                    SQLConnection.getServerConnection(500), 500);

                // Any active row sets the online-order flag, while the web order flag below needs
                // the id 0 row itself to be active.
                DataRow[] dr_Activated = dt_bgw_oos_Data.Select("active=1");
                bgw_onlineOrderActivated = dr_Activated.Length > 0 ? true : false;

                dr_Activated = dt_bgw_oos_Data.Select("active=1 and id=0");
                bgw_CalleriaWO_Activated = dr_Activated.Length > 0 ? true : false;
            }
            catch (Exception ex)
            {
                bgw_oos_doWrokLog = (bgw_oos_doWrokLog.Trim().Length > 0 ? Environment.NewLine : "") +
                    ExceptionTrace.Trace(ex);
            }

            #endregion

            #region get online order information
            bgw_oodb_doWrokLog = "";
            // When no source is active the method returns here. The save-log cleanup, the local
            // counts and the web order check are all skipped, and the dashboard table is null.
            if (!bgw_onlineOrderActivated)
            {
                dt_bgw_oodb_Data = null;
                bgw_oodb_doWrokLog = (bgw_oodb_doWrokLog.Trim().Length > 0 ? Environment.NewLine : " ") +
                    "Online order not activate.";
                return;
            }
            #endregion

            #region delete success insert to database
            try
            {
                // Deletes save-log entries whose "apiid-orderno" key matches a sales order header
                // of any date. A failure here is logged and the count query still runs.
                SQLCMD.executeNonQuery("delete from online_order_save_log where (cast(oosl_api_id as varchar) + '-' + oosl_order_no) in " +
                                        "(select  (cast(soh_webapiid as varchar) + '-' + soh_weborderno) from salesorder_header)"
                                    , SQLConnection.getServerConnection(500), 500);
            }
            catch (Exception ex)
            {
                bgw_oodb_doWrokLog = (bgw_oodb_doWrokLog.Trim().Length > 0 ? Environment.NewLine : " ") +
                    "Success Order Number Record Delete In online_order_save_log Table Exception is " + ExceptionTrace.Trace(ex);
            }
            #endregion

            #region get today order count
            try
            {
                // Cleared first, so a failed query leaves null instead of the previous run's rows.
                dt_bgw_oodb_Data = null;

                dt_bgw_oodb_Data = SQLDT.dataTable(sb.ToString(), SQLConnection.getServerConnection(500), 500);
            }
            catch (Exception ex)
            {
                bgw_oodb_doWrokLog = (bgw_oodb_doWrokLog.Trim().Length > 0 ? Environment.NewLine : " ") +
                    " Get Order Recived Status Data Exception is " + ExceptionTrace.Trace(ex);
            }
            #endregion

            #region gettting calleria weborder database order
            string sqlConnection = "";
            // The web order database is tried only when the internet check passed and the id 0
            // setting is active.
            if (bgw_InternetFound && bgw_CalleriaWO_Activated)
            {
                #region checking calleria weborder server connection
                try
                {
                    // Opening and closing a connection tests reachability before any query. On an
                    // exception the flag stays false and the trace goes to the settings log.
                    sqlConnection = SQLConnection.getWOServerConnection(500, "CalleriaIISServer");
                    SQLConnection.Close(SQLConnection.Open(sqlConnection));
                    bgw_CalleriaWODBConnected = true;
                }
                catch (Exception ex)
                {
                    bgw_oos_doWrokLog = (bgw_oos_doWrokLog.Trim().Length > 0 ? Environment.NewLine : " ") +
                    "Connection Checking to Weborder Database Exception is " + ExceptionTrace.Trace(ex);
                }
                #endregion

                if (bgw_CalleriaWODBConnected)
                {
                    #region gettting today count exception handling for no proper internet connection available
                    try
                    {
                        // Script 4 counts today's orders with soh_billmode 0 on the web order
                        // database as one value with apiid 0. If the local count failed, the table
                        // is null and the resulting exception goes to the settings log.
                        DataTable dt_queryData = SQLDT.dataTable("select 4 as scriptid, 0 as apiid, cast(count(*) as varchar) as datacount, '' as previousedatacount from salesorder_header with(nolock) where soh_billmode=0 and convert(varchar(10), soh_billdate,20)=convert(varchar(10), getdate(),20)"
                                                , sqlConnection, 500);
                        // The row is added to the local dashboard table, so that table then holds
                        // scripts 1 to 4 together. This needs the four columns created by the
                        // local query, and the values are copied as strings.
                        DataRow dr = dt_bgw_oodb_Data.NewRow();
                        dr["scriptid"] = dt_queryData.Rows[0]["scriptid"].ToString();
                        dr["apiid"] = dt_queryData.Rows[0]["apiid"].ToString();
                        dr["datacount"] = dt_queryData.Rows[0]["datacount"].ToString();
                        dr["previousedatacount"] = dt_queryData.Rows[0]["previousedatacount"].ToString();
                        dt_bgw_oodb_Data.Rows.Add(dr);
                    }
                    catch (Exception ex)
                    {
                        bgw_oos_doWrokLog = (bgw_oos_doWrokLog.Trim().Length > 0 ? Environment.NewLine : " ") +
                            "Geting Today Order Count Exception is " + ExceptionTrace.Trace(ex);
                    }
                    #endregion
                }
            }
            #endregion
            #endregion
        }

        /// <summary>
        /// Publishes the worker's fields to ServerIISGlobal in four independent blocks, each
        /// catching and logging its own error, then restarts the timer. It runs both after a full
        /// pass and after the early return in DoWork.
        /// </summary>
        void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            #region server information
            try
            {
                // Published even when ExceptionObj is set, so readers of objSI must check that
                // property.
                ServerIISGlobal.objSI = bgw_OSI;
            }
            catch (Exception ex)
            {
                new Log().WriteErrorLog(Log.LogFileName.LicenseData, ExceptionTrace.Trace(ex));
            }
            #endregion

            #region license master data
            try
            {
                // ExceptionObj is always a new Exception here; its message is empty when both logs
                // are empty. The internet log is appended after a comma only when it has content.
                ServerIISGlobal.objRMD = new objRegistrationMasterData
                {
                    ExceptionObj = new Exception(bgw_oar_doWrokLog +
                        (bgw_InternetFound_Log.Trim().Length > 0 ?
                        ", Internet check log :" + bgw_InternetFound_Log : "")),
                    Internet = bgw_InternetFound,
                    OAR = bgw_oar
                };
            }
            catch (Exception ex)
            {
                new Log().WriteErrorLog(Log.LogFileName.LicenseData, ExceptionTrace.Trace(ex));
            }
            #endregion

            #region order status for billed/recived
            try
            {
                // Unlike the license object, ExceptionObj is null when the dashboard log is empty.
                // CRMCustomerID comes from bgw_oar, which may be the previous run's response.
                ServerIISGlobal.objOODB = new objOnlineOrderDashboard
                {
                    CRMCustomerID = bgw_oar.CustomerId,
                    Internet = bgw_InternetFound,
                    OODBData = Convertion.DataTableToJsonWithJsonNet(dt_bgw_oodb_Data, new List<string>() { "[,(", "],)" }),
                    ExceptionObj = bgw_oodb_doWrokLog.Trim().Length > 0 ?
                                    new Exception(bgw_oodb_doWrokLog + (bgw_InternetFound_Log.Trim().Length > 0 ?
                                    ", Internet check log :" + bgw_InternetFound_Log : "")) : null
                };
            }
            catch (Exception ex)
            {
                new Log().WriteErrorLog(Log.LogFileName.OnlineOrderDashboard, ExceptionTrace.Trace(ex));
            }
            #endregion

            #region online order setting
            try
            {
                //any changes in Online Order details gridview please change the scipt below
                string queryForSynced = "select soh.soh_generatedby as $#Order By#$, cm.cus_code as $#Customer Code#$, cm.cus_name as $#Customer Name#$, convert(varchar(10),soh_weborderdate,103) as $#Online Date#$, soh_weborderno as $#Online Order Number#$, convert(varchar(10),soh_billdate,103) as $#Order Recived Date#$, soh_billno as $#Local Order Number#$, convert(varchar(10), sh.sh_billdate ,103) as $#Bill Date#$, (sh.sh_billserial + cast(sh.sh_billno as varchar)) as $#Bill Number#$ from salesorder_header as soh inner join customer_master as cm with(nolock) on cm.cus_code=soh.soh_customercode left join salesorder_adjdtl as soa with(nolock) on soa.soa_orderseqno=soh.soh_seqno and soa.soa_ordercmpid=soh.soh_companyid and soa.soa_ordertranyear=soh.soh_tranyear left join sales_header as sh with(nolock) on sh.sh_seqno=soa.soa_billseqno and sh.sh_companyid=soa.soa_billcmpid and sh.sh_tranyear=soa.soa_billtranyear";
                // Both report queries write their column captions between $#...#$ markers. The
                // queries are only stored as text and are not run here.
                string queryForExcpetion = "select oosl_order_no as $#Online Order Number#$, oosl_created_date as $#Create Date#$, oosl_write_count as $#Recived Count#$, oosl_modified_date as $#Updated Date#$, oosl_order_json as $#Recived Data#$, oosl_exception_json as $#Exception Data#$ from online_order_save_log";
                // Builds four description rows with script ids 1 to 4, matching the scriptid
                // values of the count queries. Each row holds a caption, a report query, a where
                // clause with an @apiid placeholder and the customer id, which is concatenated
                // into the SQL as a bare literal. The report queries and where clauses contain no
                // single quotes, so they fit inside the quoted literals unchanged.
                DataTable dt_detail = SQLDT.dataTable("select 'Today Order Status For Billed/Recived' as caption, 1 as scriptid, '' as supportapiids, '" +
                    queryForSynced + "' as reportscript, 'where soh.soh_webapiid=@apiid and soh.soh_billmode=0 and convert(varchar(10), soh.soh_billdate,20)=convert(varchar(10), getdate(),20)' as wherecondition, " +
                    bgw_oar.CustomerId + " as crmcustomerid " +
                    "union all(select 'Current Month Order Status For Billed/Recived' as caption, 2 as scriptid, '' as supportapiids, '" +
                    queryForSynced + "' as reportscript, 'where soh.soh_webapiid=@apiid and soh.soh_billmode=0 and convert(varchar(6), soh.soh_billdate,112)=convert(varchar(6), getdate(),112)' as wherecondition, " +
                    bgw_oar.CustomerId + " as crmcustomerid) " +
                    "union all(select 'Today Error For Reciving Order' as caption, 3 as scriptid, '' as supportapiids, '" +
                    queryForExcpetion + "' as reportscript, 'where oosl_api_id=@apiid and convert(varchar(10), oosl_modified_date,20)=convert(varchar(10), getdate(),20)' as wherecondition, " +
                    bgw_oar.CustomerId + " as crmcustomerid) " +
                    "union all(select 'Calleria Host Server Today Order Count' as caption, 4 as scriptid, '0' as supportapiids, '' as reportscript, '' as wherecondition, " +
                    bgw_oar.CustomerId + " as crmcustomerid)"
                    , SQLConnection.getServerConnection(500), 500);
                // Publishes the activation flags, the description table and the settings table.
                // The exception is created only when the settings log has content.
                ServerIISGlobal.objOOS = new objOnlineOrderSetting
                {
                    CRMCustomerID = bgw_oar.CustomerId,
                    Internet = bgw_InternetFound,
                    OnlineOrderActivated = bgw_onlineOrderActivated,
                    CalleriaWOActivated = bgw_CalleriaWO_Activated,
                    CalleriaWODBConnected = bgw_CalleriaWODBConnected,
                    DashboardDetail = Convertion.DataTableToJsonWithJsonNet(dt_detail, new List<string>() { "[,(", "],)" }),
                    SettingData = Convertion.DataTableToJsonWithJsonNet(dt_bgw_oos_Data, new List<string>() { "[,(", "],)" }),
                    ExceptionObj = bgw_oos_doWrokLog.Trim().Length > 0 ?
                        new Exception(bgw_oos_doWrokLog + (bgw_InternetFound_Log.Trim().Length > 0 ?
                        ", Internet check log :" + bgw_InternetFound_Log : "")) : null
                };

            }
            catch (Exception ex)
            {
                new Log().WriteErrorLog(Log.LogFileName.OnlineOrderDashboard, ExceptionTrace.Trace(ex));
            }
            #endregion

            // Restarting here, after everything is published, makes the next tick fire one
            // interval after this run finished rather than after it started.
            timer_bgw.Enabled = true;
            timer_bgw.Start();
        }

        /// <summary>
        /// The session and request hooks below have empty bodies; all the work starts from
        /// Application_Start.
        /// </summary>
        protected void Session_Start(object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }

    }
}

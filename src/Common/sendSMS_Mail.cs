/*
 * Sends SMS through a configurable HTTP gateway and e-mail through SMTP, and records each attempt
 * in the alert_send_log table. smsMessageSend loads the gateway row and its argument rows from the
 * database. It then drops numbers on the caller's DND list and on the shared DND list, encodes the
 * text, calls the gateway, and matches the reply against a configured success string. mailSend and
 * mailSendEmbedded get SMTP settings from mailSettingProperties, split the addresses into valid
 * and invalid ones, and send either a plain body or an HTML body with inline images. Apart from a
 * mail-config load error, every outcome passes through writeSendLog, which inserts a log row or
 * updates the row being resent and can show a message box. SetupConfigIni reads and writes keys in
 * a SetupConfig.ini file under an install folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Collections.Specialized;
using System.Web;
using Calleria.Tools.Config.UI;

namespace Calleria.Tools.Common
{
    /// <summary>
    /// Keeps the connection string and application path given at construction. Every database read
    /// and log write in the send methods uses _sqlConnection, and mailSend creates its attachment
    /// folder under _appPath.
    /// </summary>
    public class sendSMS_Mail
    {
        /// <summary>
        /// Only chooses the text "SMS" or "Mail" written to asl_log_type; the numeric values are
        /// never stored.
        /// </summary>
        private enum SendLogType { sms = 1, email = 2 }

        /// <summary>
        /// Helper for splitting mobile numbers and e-mail addresses into valid and invalid lists,
        /// getting the current system name, and writing attachment bytes to disk.
        /// </summary>
        private common pv_Common = new common();
        private string _sqlConnection = string.Empty;
        private string _appPath = string.Empty;
        public sendSMS_Mail(string sqlConnection, string appPath)
        {
            _sqlConnection = sqlConnection;
            _appPath = appPath;
        }

        /// <summary>
        /// Writes one row per send attempt and optionally reports it to the user. A positive
        /// resendLogId updates that existing row; otherwise a new row is inserted. An empty catch
        /// at the end swallows any failure here, whether from the database or the message box, so
        /// logging never turns a send result into an exception for the caller.
        /// </summary>
        private void writeSendLog(SendLogType logType,int alertSettingId, string senderId, int SmsMailConfigId, string validMobile_eMail,
            string inValidMobile_eMail, string dndMobileEmail, string eMailSubject, string mobile_eMail_Content,
            string statusLog, bool isSuccess,bool showMessageBox, Exception exception, bool skipLogTableInsert,int resendLogId, string requestSystem,
            string ScriptAargumentValue)
        {

            try
            {

                // A null or empty requestSystem is replaced by the current system name, so the
                // stored column is filled even when callers pass nothing.
                if (requestSystem == null)
                {
                    requestSystem = "";
                }

                if (requestSystem.Equals(""))
                {
                    requestSystem = pv_Common.getCurrentSystemName();
                }

                // Stored in asl_status as 1 for success and 0 for failure.
                int status = 0;
                if (isSuccess)
                {
                    status = 1;
                }

                string _logType = "SMS";
                if (logType.Equals(SendLogType.email))
                {
                    _logType = "Mail";
                }

                // The skip flag only suppresses failure rows. A success is always written, so a
                // resend with skipLogTableInsert true that fails leaves the old row untouched,
                // while one that succeeds updates it.
                if (isSuccess)
                {
                    skipLogTableInsert = false;
                }

                if (skipLogTableInsert == false)
                {
                    // The full exception text goes after a separator line. Callers' catch blocks
                    // pass an empty statusLog, so their rows contain only the separator and the
                    // exception.
                    if (exception != null)
                    {
                        if (statusLog.Length > 0)
                        {
                            statusLog = statusLog + Environment.NewLine + "***************Exception*********************" + Environment.NewLine + exception.ToString();
                        }
                        else
                        {
                            statusLog = "***************Exception*********************" + Environment.NewLine + exception.ToString();
                        }
                    }

                    string _sql = "";
                    // A resend only rewrites the recipient lists, status, log text and request
                    // system. Subject, content, sender and config id keep their first values. Both
                    // statements get the same full parameter set, and the update uses only the
                    // part it names.
                    if (resendLogId > 0)
                    {
                        _sql = "update alert_send_log set asl_valid_mobile_email=@validMobileEmail, asl_invalid_mobile_email=@invalidMobileEmail, asl_dnd_mobile_email=@dndMobileEmail, asl_status=" +
                        "@status, asl_status_log=@statusLog, asl_request_system=@requestSystem where asl_id=@resendLogId";
                    }
                    else
                    {
                        _sql = "insert into alert_send_log(asl_ash_id, asl_log_type, asl_sender, asl_valid_mobile_email, asl_invalid_mobile_email, asl_dnd_mobile_email," +
                        "asl_email_subject, asl_mobile_email_content, asl_status, asl_status_log, asl_sms_mail_config_id, asl_request_system, asl_script_argument_value) values(" +
                        "@alertSettingId, @logType, @sender, @validMobileEmail, @invalidMobileEmail, @dndMobileEmail, @emailSubject, @content, @status, @statusLog, @smsMailConfigId, @requestSystem, @scriptArgumentValue)";
                    }


                    // The single statement runs in its own transaction. If it fails, the
                    // transaction is rolled back and the error is dropped; the connection is
                    // closed in every case.
                    SqlConnection cn = SQLConnection.Open(_sqlConnection);
                    SqlTransaction tr = cn.BeginTransaction();
                    try
                    {
                        SqlCommand cmd = new SqlCommand(_sql, cn, tr);
                        cmd.Parameters.AddWithValue("@alertSettingId", alertSettingId);
                        cmd.Parameters.AddWithValue("@logType", _logType);
                        cmd.Parameters.AddWithValue("@sender", senderId);
                        cmd.Parameters.AddWithValue("@validMobileEmail", validMobile_eMail);
                        cmd.Parameters.AddWithValue("@invalidMobileEmail", inValidMobile_eMail);
                        cmd.Parameters.AddWithValue("@dndMobileEmail", dndMobileEmail);
                        cmd.Parameters.AddWithValue("@emailSubject", eMailSubject);
                        cmd.Parameters.AddWithValue("@content", mobile_eMail_Content);
                        cmd.Parameters.AddWithValue("@status", status);
                        cmd.Parameters.AddWithValue("@statusLog", statusLog);
                        cmd.Parameters.AddWithValue("@smsMailConfigId", SmsMailConfigId);
                        cmd.Parameters.AddWithValue("@requestSystem", requestSystem);
                        cmd.Parameters.AddWithValue("@scriptArgumentValue", ScriptAargumentValue);
                        cmd.Parameters.AddWithValue("@resendLogId", resendLogId);
                        cmd.ExecuteNonQuery();
                        tr.Commit();
                        cmd.Dispose();
                    }
                    catch (Exception)
                    {
                        tr.Rollback();
                    }
                    finally
                    {
                        SQLConnection.Close(cn);
                    }
                }

                // The message box comes after the database write, so shortening statusLog below
                // changes only what is shown, not what was stored.
                if (showMessageBox)
                {
                    if (isSuccess)
                    {
                        MessageBox.Show(_logType + " send successfully.", "Calleria Soft", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        // When there is an exception, only its Message is shown, not the full
                        // trace stored in the log.
                        if (exception != null)
                        {
                            MessageBox.Show("Sending Failed. Check below the content." + Environment.NewLine + exception.Message,
                                "Calleria Soft", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            // A long gateway reply is cut for display. For example, a
                            // 200-character reply becomes its first 140 characters plus "......",
                            // 146 in all.
                            if (statusLog.Length > 150)
                            {
                                statusLog = statusLog.Substring(0, 140) + "......";
                            }
                            MessageBox.Show("Sending Failed. Check below the content." + Environment.NewLine + statusLog,
                                "Calleria Soft", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns true only when the gateway reply contains the configured success text. Every
        /// early exit returns false after logging a status text that names the failing check.
        /// Exceptions are caught, logged with skipLogTableInsert forced to false, and turned into
        /// false.
        /// </summary>
        public bool smsMessageSend(int AlertSettingID, int smsAPIId, string mobileNumber, string smsContent, string dndNumber,bool showMessageBox, bool skipLogTableInsert, int resendLogId, string requestSystem
            , string ScriptAargumentValue)
        {
            string smsAPIName = "";
            string smsAPI_URL = "";
            Boolean isUnicodeSupport = false;
            Boolean isMessage_Unicode_To_Hexa = false;
            string webClientMethod = "";
            Boolean isInsert_unicode_represent_text = false;
            Boolean is_convertUrlEncode = false;
            string responseSuccessStatus = "";
            int _asa_id = 0;
            // Keeps the caller's text so the success log stores the readable message rather than
            // the version with the signature, hex or URL encoding.
            string _existing_smsContent = smsContent;
            string _asa_signature = "";


            try
            {
                Boolean unicodecharacter = ContainsUnicodeCharacter(smsContent);

                string dnd_shareNumbers = "";
                // The shared DND numbers are joined into one comma-separated string. A null table
                // leaves the string empty.
                DataTable dnd_shareNumbersTable = SQLDT.dataTable(AlertUICommon.select_alert_dnd_number_list(), _sqlConnection, 5000);
                if (dnd_shareNumbersTable != null)
                {
                    string[] numbers = dnd_shareNumbersTable.Rows.Cast<DataRow>().Select(row => row["adnl_number"].ToString()).ToArray();
                    dnd_shareNumbers = string.Join(",", numbers);
                }

                // The id is appended as an integer to the select. If several rows came back, the
                // loop keeps the last one. Flag columns go through Convert.ToBoolean on their
                // text, so a DBNull (empty text) throws FormatException, which the outer catch
                // logs.
                DataTable smsAPITable = SQLDT.dataTable(AlertUICommon.select_alert_sms_api() + " where asa_id =" + smsAPIId, _sqlConnection, 5000);
                if (smsAPITable.Rows.Count.Equals(0))
                {
                    writeSendLog(SendLogType.sms, AlertSettingID, "", smsAPIId, mobileNumber, "", "", "", smsContent,
                            "Mobile API Not configured", false, showMessageBox, null, skipLogTableInsert, resendLogId, requestSystem, ScriptAargumentValue);
                    return false;
                }
                else
                {
                    foreach (DataRow r in smsAPITable.Rows)
                    {
                        smsAPIName = r["asa_name"].ToString();
                        smsAPI_URL = r["asa_URL"].ToString();
                        isUnicodeSupport = Convert.ToBoolean(r["asa_unicode_support"].ToString());
                        isMessage_Unicode_To_Hexa = Convert.ToBoolean(r["asa_msg_uicode_to_hexa"].ToString());
                        webClientMethod = r["asa_webclient_method"].ToString();
                        isInsert_unicode_represent_text = Convert.ToBoolean(r["asa_unicode_add_represent_text"].ToString());
                        is_convertUrlEncode = Convert.ToBoolean(r["asa_convert_urlencode"].ToString());
                        responseSuccessStatus = r["asa_responce_sucess_status"].ToString();
                        _asa_id = Convert.ToInt32(r["asa_id"].ToString());
                        _asa_signature = r["asa_signature"].ToString();
                    }
                    smsAPITable.Dispose();
                }

                string recipients = "";
                string inValidMobile = "";
                // Splits the requested numbers into valid recipients and invalid numbers. The DND
                // lists below are split the same way, and only their valid part is removed from
                // recipients.
                pv_Common.isValidMobileNumber(mobileNumber, 10, out inValidMobile, out recipients);

                string dndRemoveIndMobileNumber = "";
                string dndInValidMobileNumber = "";
                pv_Common.isValidMobileNumber(dndNumber, 10, out dndInValidMobileNumber, out dndRemoveIndMobileNumber);

                if (!dndRemoveIndMobileNumber.Trim().Equals(""))
                {
                    // Removes the caller's DND numbers from recipients before the shared list is
                    // applied; both removals write back into recipients.
                    DNDMobile.remove(recipients, dndRemoveIndMobileNumber, out recipients);
                }

                string _dndShareRemoveMobileNumber = "";
                string _dndShareInValidMobileNumber = "";
                pv_Common.isValidMobileNumber(dnd_shareNumbers, 10, out _dndShareInValidMobileNumber, out _dndShareRemoveMobileNumber);

                if (!_dndShareRemoveMobileNumber.Trim().Equals(""))
                {
                    DNDMobile.remove(recipients, _dndShareRemoveMobileNumber, out recipients);
                }

                // The log keeps both raw DND inputs, invalid entries included. An empty dndNumber
                // makes the combined text start with a comma.
                string dndNumberListCombined = dndNumber + "," + dnd_shareNumbers;

                // Reached when every number was invalid or filtered out by a DND list, for example
                // a single requested number that is also on the shared DND list.
                if (recipients.Length.Equals(0))
                {
                    writeSendLog(SendLogType.sms, AlertSettingID, smsAPIName, smsAPIId, recipients, inValidMobile,
                            dndNumberListCombined, "", smsContent,
                            "Mobile Number is empty", false, showMessageBox, null, skipLogTableInsert, resendLogId, requestSystem, ScriptAargumentValue);
                    return false;
                }



                if (smsAPIName.Equals(""))
                {
                    writeSendLog(SendLogType.sms, AlertSettingID, smsAPIName, smsAPIId, mobileNumber, "", dndNumberListCombined, "", smsContent,
                            "SMS API Name is empty", false, showMessageBox, null, skipLogTableInsert, resendLogId, requestSystem, ScriptAargumentValue);
                    return false;
                }

                if (smsAPI_URL.Equals(""))
                {
                    writeSendLog(SendLogType.sms, AlertSettingID, smsAPIName, smsAPIId, mobileNumber, "", dndNumberListCombined, "", smsContent,
                            "SMS API URL is empty", false, showMessageBox, null, skipLogTableInsert, resendLogId, requestSystem, ScriptAargumentValue);
                    return false;
                }

                if (smsContent.Trim().Length.Equals(0))
                {
                    writeSendLog(SendLogType.sms, AlertSettingID, smsAPIName, smsAPIId, mobileNumber, "", dndNumberListCombined, "", smsContent,
                            "SMS Message is empty", false, showMessageBox, null, skipLogTableInsert, resendLogId, requestSystem, ScriptAargumentValue);
                    return false;
                }

                // The signature is added before encoding, so it is hex- and URL-encoded together
                // with the message.
                if (_asa_signature.Trim().Length > 0)
                {
                    smsContent = smsContent + Environment.NewLine + _asa_signature;
                }


                // Hex conversion happens only when the gateway supports Unicode and asks for hex.
                // It uses UTF-16 big-endian bytes with the dashes removed: "A" gives bytes 00 41,
                // then "0041", or "@U0041" when the marker text is on.
                if (isUnicodeSupport)
                {
                    if (isMessage_Unicode_To_Hexa)
                    {
                        Byte[] _unicode_smsContent = Encoding.BigEndianUnicode.GetBytes(smsContent);
                        string unicode_smsContent = BitConverter.ToString(_unicode_smsContent).Replace("-", "");
                        if (isInsert_unicode_represent_text)
                        {
                            unicode_smsContent = "@U" + unicode_smsContent;
                        }
                        smsContent = unicode_smsContent;
                    }
                }

                // URL encoding runs after any hex step, so it applies to whichever form the
                // message has by then.
                if (is_convertUrlEncode)
                {
                    smsContent = HttpUtility.UrlEncode(smsContent);
                }


                NameValueCollection nvc = new NameValueCollection();


                // Argument rows are looked up by the asa_id read from the gateway row. A gateway
                // without arguments fails here, after encoding, so this failure log holds the
                // encoded text.
                DataTable smsAPIArgumentTable = SQLDT.dataTable(AlertUICommon.select_alert_sms_api_argument_setting() + " where asaas_asa_id=" + _asa_id, _sqlConnection, 5000);
                if (smsAPIArgumentTable.Rows.Count.Equals(0))
                {
                    writeSendLog(SendLogType.sms, AlertSettingID, smsAPIName, smsAPIId, mobileNumber, "", dndNumberListCombined, "", smsContent,
                            "Mobile API Argument Key not configured", false, showMessageBox, null, skipLogTableInsert, resendLogId, requestSystem, ScriptAargumentValue);
                    return false;
                }

                string _key = "";
                string _value = "";
                Boolean _argumentAvoidUnicode_notAddMessage = false;
                Boolean _argumentIsUnicode = false;
                string urlArgument = "";

                foreach (DataRow r in smsAPIArgumentTable.Rows)
                {
                    string _argumentKey = r["asaas_api_caption"].ToString();
                    _key = r["asaas_api_key"].ToString();
                    _value = r["asaas_api_key_value"].ToString();
                    _argumentAvoidUnicode_notAddMessage = Convert.ToBoolean(r["asaas_api_ignore_unicode_message"].ToString());
                    _argumentIsUnicode = Convert.ToBoolean(r["asaas_is_unicode_key"].ToString());
                    int _asaas_id = Convert.ToInt32(r["asaas_id"].ToString());
                    int _asaas_asa_id = Convert.ToInt32(r["asaas_asa_id"].ToString());
                    // A value containing a placeholder is replaced as a whole, not substituted in
                    // place. If a value held both placeholders, the message text would win because
                    // it is checked second.
                    if (_value.Contains("@mobilenumber"))
                    {
                        _value = recipients;
                    }
                    if (_value.Contains("@smscontent"))
                    {
                        _value = smsContent;
                    }


                    // Sets which rows become POST form fields. With Unicode support, a row is
                    // added if it is a Unicode key or is not marked to ignore the message. Without
                    // support, it is added only when not marked. The GET URL built below takes
                    // every row regardless.
                    if (_argumentIsUnicode && isUnicodeSupport != false)
                    {
                        nvc.Add(_key, _value);
                    }
                    else if (!_argumentAvoidUnicode_notAddMessage && isUnicodeSupport != false)
                    {
                        nvc.Add(_key, _value);
                    }
                    else if (!_argumentAvoidUnicode_notAddMessage && isUnicodeSupport == false)
                    {
                        nvc.Add(_key, _value);
                    }


                    // Adds "&" only between pairs: rows key1=a and key2=b give "key1=a&key2=b".
                    // The gateway URL is prefixed unchanged, so any "?" has to be part of asa_URL
                    // itself.
                    urlArgument += (urlArgument.Trim().Length > 0) ? "&" : "";
                    urlArgument += _key + "=" + _value;
                }
                smsAPIArgumentTable.Dispose();

                urlArgument = smsAPI_URL + urlArgument;



                WebClient cl = new WebClient();

                string resultString = "";
                // "DS" in any case sends a GET to the built URL. Any other method posts the form
                // fields to the bare URL and decodes the reply as UTF-8.
                if (webClientMethod.ToUpper().Equals("DS"))
                {
                    resultString = cl.DownloadString(urlArgument);
                }
                else
                {
                    Byte[] resultByte = cl.UploadValues(smsAPI_URL, nvc);
                    resultString = Encoding.UTF8.GetString(resultByte);
                }
                cl.Dispose();

                Boolean messageSendStatus = false;
                // Case-insensitive substring match, so the reply only has to contain the
                // configured text somewhere.
                if (resultString.ToLower().Contains(responseSuccessStatus.ToLower()))
                {
                    messageSendStatus = true;
                }

                // The success or failure row stores the filtered recipients, the invalid numbers
                // and the gateway's raw reply as the status log.
                writeSendLog(SendLogType.sms, AlertSettingID, smsAPIName, smsAPIId, recipients, inValidMobile,
                            dndNumberListCombined, "", _existing_smsContent,
                            resultString, messageSendStatus, showMessageBox, null, skipLogTableInsert, resendLogId, requestSystem, ScriptAargumentValue);

                return messageSendStatus;
            }
            catch (WebException ex)
            {
                // Gateway and other failures are logged the same way. The raw mobile number list
                // is used, and the content may already be encoded if the failure came after
                // encoding.
                writeSendLog(SendLogType.sms, AlertSettingID, smsAPIName, smsAPIId, mobileNumber, "", "", "", smsContent,
                        "", false, showMessageBox, ex, false, resendLogId, requestSystem, ScriptAargumentValue);
                return false;
            }
            catch (Exception ex)
            {
                writeSendLog(SendLogType.sms, AlertSettingID, smsAPIName, smsAPIId, mobileNumber, "", "", "", smsContent,
                       "", false, showMessageBox, ex, false, resendLogId, requestSystem, ScriptAargumentValue);
                return false;
            }

        }

        /// <summary>
        /// True when any character code is above 255, that is outside Latin-1. "é" (233) gives
        /// false, "€" (8364) gives true, and an empty string gives false.
        /// </summary>
        public Boolean ContainsUnicodeCharacter(string input)
        {
            return input.Any(c => c > 255);
        }

        /// <summary>
        /// Sends a plain-text mail with optional file attachments and logs the result. A config
        /// load error returns false with no log and no message box. Validation and send failures
        /// are logged, and exceptions force a log row even when skipLogTableInsert is set.
        /// </summary>
        public bool mailSend(int alertSettingId,int configMailId,  string toAddress, string ccAddress, string bccAddress, string mailSubject, string mailContent, List<FileBinayArray> attachedFiles, bool showMessageBox, bool skipLogTableInsert, int resendLogId, string requestSystem
            , string ScriptAargumentValue)
        {
            string strTo = "";
            string strInValid = "";
            bool configError = false;

            // If no mailconfig row matches, this still reports no error and leaves the host empty,
            // so that case shows up below as the host-name check.
            mailSettingProperties mconfig = new mailSettingProperties(_sqlConnection, configMailId, out configError);
            if (configError)
                return false;

            try
            {
                string _mailValidateError = "";
                // Only the first failing check is reported; later fields are not examined once one
                // fails.
                if (mconfig.hostName.Trim().Equals(""))
                {
                    _mailValidateError = "Mail SMPT host name is empty";
                }
                else if (mconfig.port.Equals(0))
                {
                    _mailValidateError = "Mail port is zero";
                }
                else if (mconfig.fromMail.Trim().Equals(""))
                {
                    _mailValidateError = "Mail From address is empty";
                }
                else if (mconfig.passWord.Trim().Equals(""))
                {
                    _mailValidateError = "Mail passowrd is empty";
                }
                else if (toAddress.Trim().Equals(""))
                {
                    _mailValidateError = "Mail To Address is empty";
                }
                else if (mailSubject.Trim().Equals(""))
                {
                    _mailValidateError = "Mail subject is empty";
                }
                else if (mailContent.Trim().Equals(""))
                {
                    _mailValidateError = "Mail content is empty";
                }


                if (_mailValidateError.Length > 0)
                {
                    // Logs the raw addresses, each wrapped in «», for example "«a@x»,«b@y»" for To
                    // plus CC. The Replace collapses a doubled comma.
                    strTo = "«" + toAddress + "»";
                    if (ccAddress.Trim().Length > 0)
                    {
                        strTo = strTo + ",«" + ccAddress + "»";
                    }

                    if (bccAddress.Trim().Length > 0)
                    {
                        strTo = strTo + ",«" + bccAddress + "»";
                    }
                    strTo = strTo.Replace(",,", ",");
                    writeSendLog(SendLogType.email, alertSettingId, mconfig.fromMail, configMailId, strTo, strInValid, "", mailSubject, mailContent,
                    _mailValidateError, false, showMessageBox, null, skipLogTableInsert, resendLogId, requestSystem, ScriptAargumentValue);
                    return false;
                }

                MailMessage msg = new MailMessage();


                string validmail = "";
                string inValidMailAddress = "";
                // Only the valid part of each field goes on the message, and the invalid part goes
                // to the log. If nothing in To is valid, MailAddress gets an empty string and
                // throws, and the general catch logs it.
                pv_Common.IsValidEmail(toAddress, out inValidMailAddress, out validmail);
                msg.To.Add(new MailAddress(validmail));
                // strInValid always starts with the To field's invalid part, so with nothing
                // invalid it is just "«»". CC and BCC parts are added only when non-empty.
                strInValid = "«" + inValidMailAddress + "»";
                strTo = "«" + validmail + "»";

                if (!ccAddress.Trim().Equals(""))
                {
                    inValidMailAddress = "";
                    validmail = "";
                    pv_Common.IsValidEmail(ccAddress, out inValidMailAddress, out validmail);
                    msg.CC.Add(new MailAddress(validmail));
                    if (inValidMailAddress.Length > 0)
                    {
                        strInValid = strInValid + ",«" + inValidMailAddress + "»";
                    }
                    if (validmail.Length > 0)
                    {
                        strTo = strTo + ",«" + validmail + "»";
                    }
                }

                if (!bccAddress.Trim().Equals(""))
                {
                    inValidMailAddress = "";
                    validmail = "";
                    pv_Common.IsValidEmail(bccAddress, out inValidMailAddress, out validmail);
                    msg.Bcc.Add(new MailAddress(validmail));
                    if (inValidMailAddress.Length > 0)
                    {
                        strInValid = strInValid + ",«" + inValidMailAddress + "»";
                    }
                    if (validmail.Length > 0)
                    {
                        strTo = strTo + ",«" + validmail + "»";
                    }
                }

                // The configured from address is also the SMTP user name in the credentials below.
                msg.From = new MailAddress(mconfig.fromMail);
                msg.Subject = mailSubject;

                // binary attachments are written to files first, then attached

                string overallPath = "";

                // An entry with bytes has them written to its own FileNameWithPath first. An entry
                // without bytes relies on a file already at that path. A path with no file is
                // skipped without error.
                if (attachedFiles != null)
                {
                    overallPath = _appPath + "\\mailFileAttach";
                    if (!Directory.Exists(overallPath))
                    {
                        Directory.CreateDirectory(overallPath);
                    }

                    for (int j = 0; j < attachedFiles.Count; j++)
                    {
                        string fileNameWithPath = attachedFiles[j].FileNameWithPath == null ? "" : attachedFiles[j].FileNameWithPath;
                        byte[] fileBinary = attachedFiles[j].FileBinary;
                        if (!(fileBinary == null))
                        {
                            pv_Common.ByteArrayToFile(fileBinary, fileNameWithPath);
                        }

                        if (File.Exists(fileNameWithPath))
                        {
                            Attachment atch = new Attachment(fileNameWithPath);
                            msg.Attachments.Add(atch);
                        }
                    }
                }

                // IsBodyHtml is left at its default, so the content is sent as plain text.
                msg.Body = mailContent;


                SmtpClient cl = new SmtpClient(mconfig.hostName, mconfig.port);
                cl.DeliveryMethod = SmtpDeliveryMethod.Network;

                // SSL follows the config row. Default credentials are turned off so the explicit
                // user and password are used.
                cl.EnableSsl = mconfig.ssl;

                cl.UseDefaultCredentials = false;
                NetworkCredential basicAuthenticationInfo = new NetworkCredential(mconfig.fromMail, mconfig.passWord);
                cl.Credentials = basicAuthenticationInfo;
                cl.Send(msg);

                msg.Dispose();
                cl.Dispose();

                // The success row stores the split valid and invalid address lists built above.
                writeSendLog(SendLogType.email, alertSettingId, mconfig.fromMail, configMailId, strTo, strInValid, "", mailSubject, mailContent,
                "Mail Send", true, showMessageBox, null, skipLogTableInsert, resendLogId, requestSystem, ScriptAargumentValue);

                return true;

            }
            catch (System.Net.Mail.SmtpException ex)
            {
                // The failure log rebuilds the recipient text from the raw input. strInValid keeps
                // whatever had been computed before the exception.
                strTo = "«" + toAddress + "»";
                if (ccAddress.Trim().Length > 0)
                {
                    strTo = strTo + ",«" + ccAddress + "»";
                }

                if (bccAddress.Trim().Length > 0)
                {
                    strTo = strTo + ",«" + bccAddress + "»";
                }
                strTo = strTo.Replace(",,", ",");
                writeSendLog(SendLogType.email, alertSettingId, mconfig.fromMail, configMailId, strTo, strInValid, "", mailSubject, mailContent,
                               "", false, showMessageBox, ex, false, resendLogId, requestSystem, ScriptAargumentValue);
                return false;
            }
            catch (Exception ex)
            {
                strTo = "«" + toAddress + "»";
                if (ccAddress.Trim().Length > 0)
                {
                    strTo = strTo + ",«" + ccAddress + "»";
                }

                if (bccAddress.Trim().Length > 0)
                {
                    strTo = strTo + ",«" + bccAddress + "»";
                }
                strTo = strTo.Replace(",,", ",");
                writeSendLog(SendLogType.email, alertSettingId, mconfig.fromMail, configMailId, strTo, strInValid, "", mailSubject, mailContent,
                               "", false, showMessageBox, ex, false, resendLogId, requestSystem, ScriptAargumentValue);
                return false;
            }


        }


        /// <summary>
        /// Same flow as mailSend, but the body is HTML. Each attachment is embedded as an inline
        /// image and the signature lines are rendered as labels or links. When messageIsBliend is
        /// true, empty content is allowed, so a mail can consist only of images and signature.
        /// </summary>
        public bool mailSendEmbedded(int alertSettingId, int configMailId, string toAddress, string ccAddress, string bccAddress, string mailSubject, string mailContent, List<FileBinayArray> attachedFiles, bool showMessageBox, bool skipLogTableInsert, int resendLogId, string requestSystem
            , string ScriptAargumentValue
            , bool messageIsBliend
            , List<Tuple<string, string>> Signature)
        {
            string strTo = "";
            string strInValid = "";

            bool configError = false;
            mailSettingProperties mconfig = new mailSettingProperties(_sqlConnection, configMailId, out configError);
            if (configError)
                return false;

            try
            {
                string _mailValidateError = "";
                if (mconfig.hostName.Trim().Equals(""))
                {
                    _mailValidateError = "Mail SMPT host name is empty";
                }
                else if (mconfig.port.Equals(0))
                {
                    _mailValidateError = "Mail port is zero";
                }
                else if (mconfig.fromMail.Trim().Equals(""))
                {
                    _mailValidateError = "Mail From address is empty";
                }
                else if (mconfig.passWord.Trim().Equals(""))
                {
                    _mailValidateError = "Mail passowrd is empty";
                }
                else if (toAddress.Trim().Equals(""))
                {
                    _mailValidateError = "Mail To Address is empty";
                }
                else if (mailSubject.Trim().Equals(""))
                {
                    _mailValidateError = "Mail subject is empty";
                }
                else if (mailContent.Trim().Equals("") && messageIsBliend == false)
                {
                    _mailValidateError = "Mail content is empty";
                }


                if (_mailValidateError.Length > 0)
                {
                    strTo = "«" + toAddress + "»";
                    if (ccAddress.Trim().Length > 0)
                    {
                        strTo = strTo + ",«" + ccAddress + "»";
                    }

                    if (bccAddress.Trim().Length > 0)
                    {
                        strTo = strTo + ",«" + bccAddress + "»";
                    }
                    strTo = strTo.Replace(",,", ",");
                    writeSendLog(SendLogType.email, alertSettingId, mconfig.fromMail, configMailId, strTo, strInValid, "", mailSubject, mailContent,
                    _mailValidateError, false, showMessageBox, null, skipLogTableInsert, resendLogId, requestSystem, ScriptAargumentValue);
                    return false;
                }


                MailMessage msg = new MailMessage();


                string validmail = "";
                string inValidMailAddress = "";
                pv_Common.IsValidEmail(toAddress, out inValidMailAddress, out validmail);
                msg.To.Add(new MailAddress(validmail));
                strInValid = "«" + inValidMailAddress + "»";
                strTo = "«" + validmail + "»";

                if (!ccAddress.Trim().Equals(""))
                {
                    inValidMailAddress = "";
                    validmail = "";
                    pv_Common.IsValidEmail(ccAddress, out inValidMailAddress, out validmail);
                    msg.CC.Add(new MailAddress(validmail));
                    if (inValidMailAddress.Length > 0)
                    {
                        strInValid = strInValid + ",«" + inValidMailAddress + "»";
                    }
                    if (validmail.Length > 0)
                    {
                        strTo = strTo + ",«" + validmail + "»";
                    }
                }

                if (!bccAddress.Trim().Equals(""))
                {
                    inValidMailAddress = "";
                    validmail = "";
                    pv_Common.IsValidEmail(bccAddress, out inValidMailAddress, out validmail);
                    msg.Bcc.Add(new MailAddress(validmail));
                    if (inValidMailAddress.Length > 0)
                    {
                        strInValid = strInValid + ",«" + inValidMailAddress + "»";
                    }
                    if (validmail.Length > 0)
                    {
                        strTo = strTo + ",«" + validmail + "»";
                    }
                }

                msg.From = new MailAddress(mconfig.fromMail);
                msg.Subject = mailSubject;
                msg.IsBodyHtml = true;

                string overallPath = "";

                // Builds the HTML by hand. mailContent is inserted as given inside one table cell,
                // and then one img tag per attachment refers to cid ImageID0, ImageID1 and so on,
                // in list order.
                string body = "<html>" + Environment.NewLine;
                body = body + "<body>" + Environment.NewLine;
                body = body + "<table width=\"100%\">" + Environment.NewLine;
                body = body + "<tr>" + Environment.NewLine;
                body = body + "<td style=\"font-style:arial; color:maroon; font-weight:bold\">" + Environment.NewLine;
                body = body + mailContent + "<br>" + Environment.NewLine;
                if (attachedFiles != null)
                {
                    overallPath = _appPath + "\\mailFileAttach";
                    if (!Directory.Exists(overallPath))
                    {
                        Directory.CreateDirectory(overallPath);
                    }

                    for (int j = 0; j < attachedFiles.Count; j++)
                    {
                        // These content ids must match the LinkedResource ids set below with the
                        // same index j; two attachments give ImageID0 and ImageID1 in both places.
                        body = body + "<img src=cid:ImageID" + j + ">" + Environment.NewLine;
                    }
                }

                body = body + "</td>" + Environment.NewLine;
                body = body + "</tr>" + Environment.NewLine;
                body = body + "</table>" + Environment.NewLine;
                body = body + "<br>" + Environment.NewLine;

                // Each tuple is a label and an optional link. A non-blank Item2 becomes an anchor
                // whose visible text is the link itself; a blank one gives just the label.
                if (Signature.Count > 0)
                {
                    foreach (Tuple<string, string> li in Signature)
                    {
                        if (!li.Item2.Trim().Equals(""))
                        {
                            body = body + li.Item1 + " <a href=\"" + li.Item2 + "\">" + li.Item2 + "</a> <br>" + Environment.NewLine;
                        }
                        else
                        {
                            body = body + li.Item1 + "<br>" + Environment.NewLine;
                        }
                    }
                }

                body = body + "</body>" + Environment.NewLine;
                body = body + "</html>" + Environment.NewLine;

                // The HTML is carried only as an alternate view with the inline images attached;
                // msg.Body itself is not set here.
                AlternateView av = AlternateView.CreateAlternateViewFromString(body, null, "text/html");


                if (attachedFiles != null)
                {
                    for (int j = 0; j < attachedFiles.Count; j++)
                    {
                        string fileNameWithPath = attachedFiles[j].FileNameWithPath == null ? "" : attachedFiles[j].FileNameWithPath;


                        // FileBinary is not written to disk in this method, so each
                        // FileNameWithPath has to point to an existing file when the resource
                        // opens it. A missing or empty path throws and is logged by the general
                        // catch.
                        LinkedResource imageResource = new LinkedResource(fileNameWithPath);
                        imageResource.ContentId = "ImageID" + j;
                        av.LinkedResources.Add(imageResource);
                    }
                }


                msg.AlternateViews.Add(av);


                SmtpClient cl = new SmtpClient(mconfig.hostName, mconfig.port);
                cl.DeliveryMethod = SmtpDeliveryMethod.Network;

                cl.EnableSsl = mconfig.ssl;

                cl.UseDefaultCredentials = false;
                NetworkCredential basicAuthenticationInfo = new NetworkCredential(mconfig.fromMail, mconfig.passWord);
                cl.Credentials = basicAuthenticationInfo;
                cl.Send(msg);

                msg.Dispose();
                cl.Dispose();

                // The log stores the caller's mailContent, not the generated HTML.
                writeSendLog(SendLogType.email, alertSettingId, mconfig.fromMail, configMailId, strTo, strInValid, "", mailSubject, mailContent,
                "Mail Send", true, showMessageBox, null, skipLogTableInsert, resendLogId, requestSystem, ScriptAargumentValue);

                return true;

            }
            catch (System.Net.Mail.SmtpException ex)
            {
                strTo = "«" + toAddress + "»";
                if (ccAddress.Trim().Length > 0)
                {
                    strTo = strTo + ",«" + ccAddress + "»";
                }

                if (bccAddress.Trim().Length > 0)
                {
                    strTo = strTo + ",«" + bccAddress + "»";
                }
                strTo = strTo.Replace(",,", ",");
                writeSendLog(SendLogType.email, alertSettingId, mconfig.fromMail, configMailId, strTo, strInValid, "", mailSubject, mailContent,
                               "", false, showMessageBox, ex, false, resendLogId, requestSystem, ScriptAargumentValue);
                return false;
            }
            catch (Exception ex)
            {
                strTo = "«" + toAddress + "»";
                if (ccAddress.Trim().Length > 0)
                {
                    strTo = strTo + ",«" + ccAddress + "»";
                }

                if (bccAddress.Trim().Length > 0)
                {
                    strTo = strTo + ",«" + bccAddress + "»";
                }
                strTo = strTo.Replace(",,", ",");
                writeSendLog(SendLogType.email, alertSettingId, mconfig.fromMail, configMailId, strTo, strInValid, "", mailSubject, mailContent,
                               "", false, showMessageBox, ex, false, resendLogId, requestSystem, ScriptAargumentValue);
                return false;
            }


        }


        /// <summary>
        /// Builds a one-image HTML view. A fresh GUID serves as the content id, so several such
        /// views never share a cid.
        /// </summary>
        private AlternateView getEmbeddedImage(string filePath)
        {
            LinkedResource res = new LinkedResource(filePath);
            res.ContentId = Guid.NewGuid().ToString();
            string htmlBody = @"<img src='cid:" + res.ContentId + @"'/>";
            AlternateView alternateView = AlternateView.CreateAlternateViewFromString(htmlBody, null, "text/html");
            alternateView.LinkedResources.Add(res);
            return alternateView;
        }

    }


    /// <summary>
    /// Loads one SMTP configuration row into public fields. With no matching row the fields keep
    /// their defaults: empty strings, port 0 and no SSL.
    /// </summary>
    public class mailSettingProperties
    {
        public string hostName = "";
        public int port = 0;
        public string fromMail = "";
        public string passWord = "";
        public bool ssl = false;
        private common pv_Common = new common();
        private string _sqlConnection = string.Empty;

        public mailSettingProperties(string sqlConnection, int configMailId, out bool isError)
        {
            try
            {
                _sqlConnection = sqlConnection;
                // All config rows are read and then filtered in memory. An id of 0 selects the row
                // marked mail_default=1; any other id selects that mail_id. If several rows match,
                // the first is used.
                DataView mailConfigView = SQLDV.DataView("select mail_serverid,mail_smtp,mail_port,mail_Enablessl,mail_fromemail,mail_password,mail_default,mail_id from mailconfig", _sqlConnection, 5000);

                if (configMailId.Equals(0))
                {
                    mailConfigView.RowFilter = "mail_default=1";
                }
                else
                {
                    mailConfigView.RowFilter = "mail_id=" + configMailId;
                }
                if (mailConfigView.Count > 0)
                {
                    hostName = mailConfigView[0]["mail_smtp"].ToString();
                    // A port value that is not numeric throws here and is reported through
                    // isError.
                    port = Convert.ToInt32(mailConfigView[0]["mail_port"].ToString());
                    fromMail = mailConfigView[0]["mail_fromemail"].ToString();
                    passWord = mailConfigView[0]["mail_password"].ToString();
                    ssl = false;
                    // SSL is enabled only when the column's text is exactly "1".
                    if (mailConfigView[0]["mail_Enablessl"].ToString().Equals("1"))
                    {
                        ssl = true;
                    }
                }

                mailConfigView.Dispose();
                // No matching row still counts as success here; the caller's empty-host check is
                // what catches that case.
                isError = false;
            }
            catch (Exception)
            {
                // Any failure, from the query or a conversion, sets isError. Fields filled before
                // the failure keep their values.
                isError = true;

            }
        }
    }

    /// <summary>
    /// Reads and writes keys in SetupConfig.ini. One pair of overloads finds the folder from the
    /// install path; the other takes the folder explicitly. In both, the folder is joined with a
    /// backslash and no trailing separator is expected.
    /// </summary>
    public static class SetupConfigIni
    {
        public static string read(string keyName, string sectionName)
        {
            common _commmon = new common();
            string iniFileName = _commmon.getInstallPath() + "\\SetupConfig.ini";
            IniFile ini = new IniFile(iniFileName);

            string retVal = ini.Read(keyName, sectionName);
            // A null from the ini reader becomes an empty string, so callers get "" for a missing
            // key.
            if (retVal == null)
            {
                retVal = "";
            }

            return retVal;
        }

        public static void write(string keyName, string keyValue, string sectionName)
        {
            common _commmon = new common();
            string iniFileName = _commmon.getInstallPath() + "\\SetupConfig.ini";

            IniFile ini = new IniFile(iniFileName);
            ini.Write(keyName, keyValue, sectionName);
        }

        /// <summary>
        /// Shares its three-string shape with write(keyName, keyValue, sectionName). The parameter
        /// meanings differ, so argument order needs care.
        /// </summary>
        public static string read(string installpath, string keyName, string sectionName)
        {
            string iniFileName = installpath + "\\SetupConfig.ini";
            IniFile ini = new IniFile(iniFileName);

            string retVal = ini.Read(keyName, sectionName);
            if (retVal == null)
            {
                retVal = "";
            }

            return retVal;
        }

        public static void write(string installpath, string keyName, string keyValue, string sectionName)
        {
            string iniFileName = installpath + "\\SetupConfig.ini";

            IniFile ini = new IniFile(iniFileName);
            ini.Write(keyName, keyValue, sectionName);
        }
    }
}

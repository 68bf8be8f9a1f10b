/*
 * Creates contact folders, calendar groups, calendars, contacts and events in the target mailbox,
 * and finds a calendar by name, using two clients held in ConstantsDll: clientTar (calls that use
 * Aspose CalendarInfo types) and graphServiceClientTar (the Microsoft Graph SDK client). Every
 * method follows one shape: make the call once and sort any exception into network trouble,
 * authentication trouble or another failure. On authentication trouble it calls RefreshOTar and
 * tries exactly once more. Network trouble sets the shared flag ConstantsDll.NetNotAvl and returns
 * at once. Callers must therefore check that flag as well as the empty string or null that signals
 * failure, and all failures are logged through LogDll.WriteErrorLog.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;
using Aspose.Email.Mapi;
using System.Net.Http.Headers;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using Google.Apis.Gmail.v1.Data;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph;
using Aspose.Email.Clients.Graph;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {

        #region Helper Functions Related To Calendar Event Importing

        /// <summary>
        /// Returns the ItemId of the first calendar whose Name equals name under C# string ==,
        /// which is ordinal and case-sensitive. It returns an empty string when nothing matches,
        /// when listing fails or when the refresh fails. For example, with calendars "Work" and
        /// "work", asking for "Work" returns the first one's ItemId and asking for "WORK" returns
        /// an empty string.
        /// </summary>
        public string FindCalendarFolderAspose(string name)
        {
            // Set by any catch that judges the failure to be an authentication problem, and it is
            // the only way into the refresh-and-retry block below. A catch that neither sets it
            // nor returns falls through to the name search with myFolders still null, which ends
            // in an empty string.
            bool auth_err = false;
            CalendarInfoCollection myFolders = null;
            try
            {
                myFolders = ConstantsDll.clientTar.ListCalendars();

            }
            catch (ODataError myODataError)
            {

                // Error, or its Code or Message, may be absent, so both fall back to empty strings
                // before they are logged and classified.
                string errorcode = myODataError.Error?.Code ?? "";
                string errormessage = myODataError.Error?.Message ?? "";
                LogDll.WriteErrorLog("Error Header  FindCalendarFolderAspose (calendars)"+errorcode+"  =  Inner Message "+ errormessage +"  authError");

                // IsAuthODataError decides from the code alone. Any OData error it does not accept
                // ends the method with an empty result and no retry.
                if (IsAuthODataError(errorcode))
                {
                    auth_err = true;

                }
                else
                {
                    return "";
                }
            }
            catch (Microsoft.Graph.ServiceException svcEx) 
            {
                // ResponseStatusCode is the HTTP status the service returned, and it is logged
                // before classification so every failure leaves a trace.
                LogDll.WriteErrorLog($"GraphServiceException ({svcEx.ResponseStatusCode}): {svcEx.Message}");

                // The network check comes before the status check, so an exception judged
                // network-related is never retried even if it carries 401 or 403. A
                // ServiceException that is neither network-related nor 401/403 falls through with
                // myFolders null and gives an empty result.
                if (IsNetworkRelated(svcEx))
                {
                    // NetNotAvl lives in ConstantsDll and is shared by every method here, and this
                    // file only ever sets it to true.
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }

                if (svcEx.ResponseStatusCode == 401 || svcEx.ResponseStatusCode ==403) 
                {
                    auth_err = true;
                }
            }
            catch (System.Net.Http.HttpRequestException httpEx) 
            {
                LogDll.WriteErrorLog($"{httpEx.Message}  HTTP request failed (should issue case)");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (TaskCanceledException tce) 
            {
                // TaskCanceledException derives from OperationCanceledException, so this catch
                // must stay ahead of the next one. Both are handled like an HTTP failure, as
                // network unavailability.
                LogDll.WriteErrorLog($"Task canceled/timeout: {tce.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (OperationCanceledException ocEx) 
            {
                bool result = LogDll.WriteErrorLog($"Operation canceled: {ocEx.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (AggregateException ae) 
            {
                // Flatten merges nested AggregateExceptions so the checks below see every leaf
                // exception. A transport or timeout leaf takes priority over an
                // authentication-looking message, and if neither matches nothing is set and the
                // search ends empty.
                var flattened = ae.Flatten();
                LogDll.WriteErrorLog($"Aggregate: {flattened.Message}  maybe time out should issue case");
                if (flattened.InnerExceptions.Any(e => e is System.Net.Http.HttpRequestException || e is TimeoutException || e is TaskCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    auth_err = true;
                }
            }
            catch (MsalClientException msalEx) 
            {
                LogDll.WriteErrorLog("Msal Error  FindCalendarFolderAspose (calendars)" + msalEx.ErrorCode + "  =  Inner Message " + msalEx.Message + "  authError");
                // These two MSAL error codes are handled like a network outage: NetNotAvl is set
                // and no refresh is attempted. Every other MsalClientException leads to the
                // refresh and retry.
                if (msalEx.ErrorCode == "origin_required" || msalEx.ErrorCode == "platform_not_supported")
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }

                auth_err = true;
            }
            catch (Exception ex)
            {
                // Any exception not matched above is logged and ends the method without setting
                // NetNotAvl and without a retry.
                bool result = LogDll.WriteErrorLog($"{ex.Message}   Check For network connectivity");
                return "";
            }

            if (auth_err)
            {
                // Credentials must be refreshed before the single retry, and if RefreshOTar
                // reports failure the listing is not attempted again.
                if (!RefreshOTar())
                {
                    bool result = LogDll.WriteErrorLog("No Success after RefreshOTar");
                    return "";

                }
                try
                {
                    // Second and last attempt. A failure here is only logged, which leaves
                    // myFolders null so the search below returns an empty string.
                    myFolders = ConstantsDll.clientTar.ListCalendars();

                }
                catch (Exception ex3)
                {
                    // ConstantsDll.TWELVE serves as a format string that receives the whole
                    // exception as its single argument.
                    string errormessage = string.Format(ConstantsDll.TWELVE, ex3);
                    bool result = LogDll.WriteErrorLog(ConstantsDll.ERRORTHIRTEEN + errormessage + ". Message: Check For network connectivity");
                }
            }

            try
            {
                // The search runs on whichever attempt produced a collection, and its own try
                // catches failures raised while enumerating.
                if (myFolders != null)
                {
                    foreach (CalendarInfo f in myFolders)
                    {
                        if (f.Name == name)
                            return f.ItemId;
                    }

                }
            }
            catch (Exception ex)
            {
                string errormessage = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.ERRORTHIRTEEN + errormessage + ". Message: Check For network connectivity");
            }
            // Reached when no calendar name matched, or when neither attempt produced a
            // collection.
            return "";

        }

        /// <summary>
        /// Creates a contact folder named name for the signed-in user of the target mailbox and
        /// returns its Id, or an empty string on any failure. A folder that already exists is
        /// reported by the service as ErrorFolderExists, which is logged and also gives an empty
        /// string. Callers therefore cannot tell a duplicate from other failures by the return
        /// value alone.
        /// </summary>
        public async Task<string> CreateContactFolder(string name)
        {
            // Stays empty; it is returned only when the calls end without an exception but give
            // back no folder.
            var result = "";
            bool auth_err = false;
            ContactFolder myFolder = null;
            try
            {
                var folder = new ContactFolder
                {
                    DisplayName = name
                };

                // Only DisplayName is set on the posted folder. A null reply is logged and, with
                // auth_err false, the method returns the empty result.
                myFolder = await ConstantsDll.graphServiceClientTar.Me.ContactFolders.PostAsync(folder);
                if (myFolder != null)
                {
                    return myFolder.Id;
                }
                LogDll.WriteErrorLog("myFolder is Null");
            }
            catch (ODataError myODataError)
            {
                string errorcode = myODataError.Error?.Code ?? "";
                string errormessage = myODataError.Error?.Message ?? "";
                LogDll.WriteErrorLog("Error Header  CreateContactFolder  =" + errorcode + "  =  Inner Message " + errormessage + "  authError");
                // An authentication code schedules the retry. Every other OData error returns at
                // once, with an extra log line when the code is ErrorFolderExists.
                if (IsAuthODataError(errorcode))
                {
                    auth_err = true;

                }
                else
                {
                    if (myODataError.Error != null)
                    {
                        // A duplicate folder is logged with the ERRORFOFCONTAC text appended to
                        // the name, and the method still returns empty.
                        if (myODataError.Error.Code.Equals("ErrorFolderExists"))
                        {
                            bool resultf = LogDll.WriteErrorLog($"{name}{ConstantsDll.ERRORFOFCONTAC}");
                        }
                    }
                    return "";
                }
            }
            catch (Microsoft.Graph.ServiceException svcEx)
            {
                LogDll.WriteErrorLog($"GraphServiceException ({svcEx.ResponseStatusCode}): {svcEx.Message}");

                // Network-related failures take priority over the 401/403 check. Other status
                // codes fall through without a retry and return the empty result.
                if (IsNetworkRelated(svcEx))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else if (svcEx.ResponseStatusCode == 401 || svcEx.ResponseStatusCode == 403)
                {
                    auth_err = true;
                }

            }
            catch (HttpRequestException httpEx)
            {
                LogDll.WriteErrorLog($"{httpEx.Message}  HTTP request failed (should issue case)");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (TaskCanceledException tce)
            {
                LogDll.WriteErrorLog($"Task canceled/timeout: {tce.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (OperationCanceledException ocEx)
            {
                bool results = LogDll.WriteErrorLog($"Operation canceled: {ocEx.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (AggregateException ae)
            {
                var flattened = ae.Flatten();
                LogDll.WriteErrorLog($"Aggregate: {flattened.Message}  maybe time out should issue case");
                // A transport or timeout leaf anywhere inside the aggregate marks the network
                // unavailable. Otherwise an authentication-looking message on any leaf leads to
                // the retry, and if neither applies the method returns empty.
                if (flattened.InnerExceptions.Any(e => e is HttpRequestException || e is TimeoutException || e is TaskCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    auth_err = true;
                }

            }
            catch (MsalClientException msalEx)
            {
                LogDll.WriteErrorLog("Msal Error  CreateContactFolder  =" + msalEx.ErrorCode + "  =  Inner Message " + msalEx.Message + "  authError");

                // The same two MSAL codes as in FindCalendarFolderAspose count as network
                // unavailability here.
                if (msalEx.ErrorCode.Equals("origin_required") || msalEx.ErrorCode.Equals("platform_not_supported"))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else
                {
                    auth_err = true;
                }
            }
            catch (Exception ex)
            {
                // Unclassified failures are logged and return empty without marking the network
                // unavailable.
                bool results = LogDll.WriteErrorLog($"{ex.Message}   CreateContactFolder");
                return "";
            }
            if (auth_err)
            {
                // The refresh must succeed before the folder is posted again, and the retry builds
                // a fresh ContactFolder with the same DisplayName.
                if (!RefreshOTar())
                {

                    bool results = LogDll.WriteErrorLog("No Success after RefreshOTar");
                    return "";

                }
                try
                {
                    var folder = new ContactFolder
                    {
                        DisplayName = name
                    };

                    myFolder = await ConstantsDll.graphServiceClientTar.Me.ContactFolders.PostAsync(folder);
                    if (myFolder != null)
                    {
                        return myFolder.Id;
                    }
                    LogDll.WriteErrorLog("myFolder is Null");
                }
                catch (ODataError ex)
                {
                    // On the retry every OData error, whether about authentication or not, returns
                    // empty, because there is no second refresh.
                    bool results = LogDll.WriteErrorLog("Odata Error = " + ex.Error?.Message);
                    if (ex.Error != null)
                    {
                        if (ex.Error.Code.Equals("ErrorFolderExists"))
                        {
                            bool resultf = LogDll.WriteErrorLog(name + ConstantsDll.ERRORFOFCONTAC);
                        }
                    }
                    return "";
                }
                catch (Exception av)
                {
                    // Any other failure on the retry, network errors included, is logged with the
                    // full exception but does not set NetNotAvl.
                    bool results = LogDll.WriteErrorLog($"{ConstantsDll.ERROROTHERS}{av}     CreateContactFolder");
                    return "";
                }
            }

            return result;
        }
        /// <summary>
        /// Creates a Graph calendar group named name in the target mailbox and returns the group's
        /// Id, or an empty string on failure. Its error handling and its single refresh-and-retry
        /// follow the same rules as CreateContactFolder.
        /// </summary>
        public async Task<string> CreateCandendarFolder(string name)
        {
            var result = "";
            bool auth_err = false;
            try
            {
                var folder = new CalendarGroup
                {
                    Name = name
                };

                // Only Name is set on the new group, and a null reply is logged and falls through
                // to the empty result.
                CalendarGroup myFolder = await ConstantsDll.graphServiceClientTar.Me.CalendarGroups.PostAsync(folder);
                if (myFolder != null)
                {
                    return myFolder.Id;
                }
                LogDll.WriteErrorLog("myFolder is Null");
            }
            catch (ODataError ex)
            {
                string errorcode = ex.Error?.Code ?? "";
                string errormessage = ex.Error?.Message ?? "";
                LogDll.WriteErrorLog("Error Hwader  CreateCandendarFolder  =" + errorcode + "  =  Inner Message " + errormessage + "  authError");
                // An authentication code leads to the retry. Other codes return empty, and
                // ErrorFolderExists additionally logs the name with "Folder Exists".
                if (IsAuthODataError(errorcode))
                {
                    auth_err = true;

                }
                else
                {
                    if (ex.Error != null)
                    {
                        if (ex.Error.Code.Equals("ErrorFolderExists"))
                        {
                            bool results = LogDll.WriteErrorLog(name + "  Folder Exists");
                        }
                    }
                    return "";
                }


            }
            catch (Microsoft.Graph.ServiceException svcEx)
            {
                LogDll.WriteErrorLog($"GraphServiceException ({svcEx.ResponseStatusCode}): {svcEx.Message}");

                // Checked before the status code, so a network-classified failure returns at once
                // even when it carries 401 or 403.
                if (IsNetworkRelated(svcEx))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else if (svcEx.ResponseStatusCode == 401 || svcEx.ResponseStatusCode == 403)
                {
                    auth_err = true;
                }

            }
            catch (HttpRequestException httpEx)
            {
                LogDll.WriteErrorLog($"{httpEx.Message}  HTTP request failed (should issue case)");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (TaskCanceledException tce)
            {
                LogDll.WriteErrorLog($"Task canceled/timeout: {tce.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (OperationCanceledException ocEx)
            {
                bool resu = LogDll.WriteErrorLog($"Operation canceled: {ocEx.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (AggregateException ae)
            {
                var flattened = ae.Flatten();
                LogDll.WriteErrorLog($"Aggregate: {flattened.Message}  maybe time out should issue case");
                if (flattened.InnerExceptions.Any(e => e is HttpRequestException || e is TimeoutException || e is TaskCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    auth_err = true;
                }

            }
            catch (MsalClientException msalEx)
            {
                LogDll.WriteErrorLog("Msal Error  CreateCandendarFolder  =" + msalEx.ErrorCode + "  =  Inner Message " + msalEx.Message + "  authError");

                if (msalEx.ErrorCode.Equals("origin_required") || msalEx.ErrorCode.Equals("platform_not_supported"))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else
                {
                    auth_err = true;
                }
            }
            catch (Exception ex)
            {
                bool results = LogDll.WriteErrorLog($"{ex.Message}   CreateCandendarFolder");
                return "";
            }

            if (auth_err)
            {
                // Without a successful refresh the group is not posted a second time.
                if (!RefreshOTar())
                {
                    bool results = LogDll.WriteErrorLog("No Success after RefreshOTar");
                    return "";

                }
                try
                {
                    var folder = new CalendarGroup
                    {
                        Name = name
                    };

                    // Second and last post of a newly built group with the same name; errors below
                    // return empty without setting NetNotAvl.
                    CalendarGroup myFolder = await ConstantsDll.graphServiceClientTar.Me.CalendarGroups.PostAsync(folder);
                    if (myFolder != null)
                    {
                        return myFolder.Id;
                    }
                    LogDll.WriteErrorLog("myFolder is Null");
                }
                catch (ODataError ex)
                {
                    bool results = LogDll.WriteErrorLog("Odata Error = " + ex.Error?.Message);
                    if (ex.Error != null)
                    {
                        if (ex.Error.Code.Equals("ErrorFolderExists"))
                        {
                            bool resu = LogDll.WriteErrorLog(name + "  Folder Exists");
                        }
                    }
                    return "";
                }
                catch (Exception av)
                {
                    bool results = LogDll.WriteErrorLog($"{ConstantsDll.ERROROTHERS}{av}     CreateCandendarFolder");
                    return "";
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a calendar, not a calendar group, named name through clientTar and returns its
        /// ItemId, or an empty string on failure. CreateCalendar is not awaited, so the method runs
        /// synchronously and returns a task that has already completed.
        /// </summary>
        public async Task<string> CreateCandendarFolderAspose(string name)
        {
            var result = "";
            bool auth_err = false;
            CalendarInfo myFolder = null;
            try
            {
                // Only Name is set on the new CalendarInfo, and a null reply is logged and falls
                // through to the empty result.
                myFolder = ConstantsDll.clientTar.CreateCalendar(new CalendarInfo { Name = name });

                if (myFolder == null)
                {
                    LogDll.WriteErrorLog("myFolder is Null");
                }
                else
                {
                    return myFolder.ItemId;
                }
            }
            catch (ODataError  myODataError)
            {
                string errorcode = myODataError.Error?.Code ?? "";
                string errormessage = myODataError.Error?.Message ?? "";
                LogDll.WriteErrorLog("Error Header  CreateCandendarFolder  =" + errorcode.ToString() + "  =  Inner Message " + errormessage + "  authError");
                // The authentication codes are listed inline here instead of going through
                // IsAuthODataError, and any of these six codes leads to the retry. Anything else
                // returns empty, with ErrorFolderExists logged separately.
                if (errorcode == "ErrorAccessDenied" || errorcode == "InvalidAuthenticationToken" || errorcode == "ErrorInvalidUser" || errorcode == "ClientAuthenticationError" || errorcode == "Authorization_RequestDenied" || errorcode == "Unauthenticated")
                {
                    auth_err = true;

                }
                else
                {
                    if (myODataError.Error != null)
                    {
                        if (myODataError.Error.Code.Equals("ErrorFolderExists"))
                        {
                            bool results = LogDll.WriteErrorLog(name + "  Folder Exists");
                        }
                    }
                    return "";
                }


            }
            catch (Microsoft.Graph.ServiceException svcEx)
            {
                LogDll.WriteErrorLog($"GraphServiceException ({svcEx.ResponseStatusCode}): {svcEx.Message}");

                // A network-related failure sets NetNotAvl and returns before the 401/403 check;
                // other status codes return the empty result without a retry.
                if (IsNetworkRelated(svcEx))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else if (svcEx.ResponseStatusCode == 401 || svcEx.ResponseStatusCode == 403)
                {
                    auth_err = true;
                }

            }
            catch (HttpRequestException httpEx)
            {
                LogDll.WriteErrorLog($"{httpEx.Message}  HTTP request failed (should issue case)");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (TaskCanceledException tce)
            {
                LogDll.WriteErrorLog($"Task canceled/timeout: {tce.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (OperationCanceledException ocEx)
            {
                bool results = LogDll.WriteErrorLog($"Operation canceled: {ocEx.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (AggregateException ae)
            {
                var flattened = ae.Flatten();
                LogDll.WriteErrorLog($"Aggregate: {flattened.Message}  maybe time out should issue case");
                // A transport or timeout leaf inside the aggregate marks the network unavailable,
                // and an authentication-looking message leads to the retry.
                if (flattened.InnerExceptions.Any(e => e is HttpRequestException || e is TimeoutException || e is TaskCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    auth_err = true;
                }

            }
            catch (MsalClientException msalEx)
            {
                LogDll.WriteErrorLog("Msal Error  CreateCandendarFolder  =" + msalEx.ErrorCode + "  =  Inner Message " + msalEx.Message + "  authError");

                // These two MSAL codes mean network unavailability and no refresh; all others lead
                // to the retry.
                if (msalEx.ErrorCode.Equals("origin_required") || msalEx.ErrorCode.Equals("platform_not_supported"))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                else
                {
                    auth_err = true;
                }
            }
            catch (Exception ex)
            {
                bool results = LogDll.WriteErrorLog($"{ex.Message}   CreateCandendarFolder");
                return "";
            }

            if (auth_err)
            {
                // Refresh first; if it fails, the calendar is not created a second time.
                if (!RefreshOTar())
                {
                    bool results = LogDll.WriteErrorLog("No Success after RefreshOTar");
                    return "";

                }
                try
                {
                    // Retry with a newly built CalendarInfo. A null reply is logged and the method
                    // returns the empty result.
                    myFolder = ConstantsDll.clientTar.CreateCalendar(new CalendarInfo { Name = name });

                    if (myFolder == null)
                    {
                        LogDll.WriteErrorLog("myFolder is Null");
                    }
                    else
                    {
                        return myFolder.ItemId;
                    }
                }
                catch (ODataError ex)
                {
                    // Retry failures of any kind return empty, and ErrorFolderExists is logged
                    // with the name as before.
                    bool results = LogDll.WriteErrorLog("Odata Error = " + ex.Error?.Message);
                    if (ex.Error != null)
                    {
                        if (ex.Error.Code.Equals("ErrorFolderExists"))
                        {
                            bool resu = LogDll.WriteErrorLog(name + "  Folder Exists");
                        }
                    }
                    return "";
                }
                catch (Exception av)
                {
                    bool results = LogDll.WriteErrorLog($"{ConstantsDll.ERROROTHERS}{av}     CreateCandendarFolder");
                    return "";
                }
            }
            return result;
        }
        /// <summary>
        /// Converts a MAPI contact into a Graph Contact, posts it to the target user's Contacts
        /// collection and, when the MAPI item carries image bytes, uploads them as the contact
        /// photo. It returns the created contact, or null when creation fails. The contact is
        /// posted before the photo, so a failure during the photo upload still returns the created
        /// contact. Whichever way isRoot goes, the address list holds the same three entries;
        /// isRoot only decides whether BusinessHomePage is copied.
        /// </summary>
        public async Task<Microsoft.Graph.Models.Contact> CreateSingleContact(MapiContact mapiContact, string folderID, bool isRoot)
        {
            // Holds the created contact once PostAsync succeeds. Every exit returns it, so it is
            // also the partial-success value when only the photo step fails.
            Microsoft.Graph.Models.Contact result = null;
            bool auth_err = false;
            try
            {

                // Each entry keeps the MAPI address only when that slot's address type is exactly
                // "SMTP". Any other type, or a null type, is replaced by a fixed fallback address,
                // so every created contact carries three entries. The first entry takes its name
                // from ConvertibleName, and the second and third both take theirs from
                // ConvertibleName3.
                var emailAddress1 = new EmailAddress
                {
                    Name = mapiContact.ConvertibleName,
                    Address = mapiContact.Email1AddressType == "SMTP" ? mapiContact.Email1Address : "unknown@mail.example"
                };


                var emailAddress2 = new EmailAddress
                {
                    Name = mapiContact.ConvertibleName3,
                    Address = mapiContact.Email2AddressType == "SMTP" ? mapiContact.Email2Address : "unknown@mail.example"
                };

                var emailAddress3 = new EmailAddress
                {
                    Name = mapiContact.ConvertibleName3,
                    Address = mapiContact.Email3AddressType == "SMTP" ? mapiContact.Email3Address : "unknown@mail.example"
                };


                // BusinessPhones always gets exactly one element, the business number as stored,
                // even when that value is null or empty.
                var newViaContacts = new Microsoft.Graph.Models.Contact
                {
                    CompanyName = mapiContact.CompanyName,
                    GivenName = mapiContact.GivenName,
                    BusinessPhones = new List<string>()
					{
						mapiContact.BusinessTelephoneNumber
					},
                    MobilePhone = mapiContact.MobileTelephoneNumber,
                    MiddleName = mapiContact.MiddleName,
                    Surname = mapiContact.Surname,
                    EmailAddresses = isRoot ? new List<EmailAddress>
					{
						emailAddress1,emailAddress2,emailAddress3
					} : (isRoot == false ? new List<EmailAddress>
					{
						new EmailAddress
						{
							Name = mapiContact.ConvertibleName,
							Address = mapiContact.Email1AddressType == "SMTP" ?  mapiContact.Email1Address : "unknown@mail.example"
						},

						new EmailAddress
						{
							Name = mapiContact.ConvertibleName3,
							Address = mapiContact.Email2AddressType == "SMTP" ?  mapiContact.Email2Address : "unknown@mail.example"
						},

						new EmailAddress
						{
							Name = mapiContact.ConvertibleName3,
							Address = mapiContact.Email3AddressType == "SMTP" ?  mapiContact.Email3Address : "unknown@mail.example"
						}
					} : null)

                };
                // The MAPI personal home page is copied into BusinessHomePage only for non-root
                // imports.
                if (isRoot == false)
                {
                    newViaContacts.BusinessHomePage = mapiContact.PersonalHomePage;
                }


                List<Byte> imgdata = null;
                byte[] array = null;
                // BodyContent is preferred as the photo source, and ThumbnailPhoto is used only
                // when BodyContent is null. When the chosen source is null no photo is uploaded.
                if (mapiContact.BodyContent != null)
                {

                    imgdata = mapiContact.BodyContent;
                }
                else
                {
                    imgdata = mapiContact.ThumbnailPhoto;
                }

                // The contact must exist before its photo can be set, because the photo request
                // below is addressed by result.Id.
                result = await ConstantsDll.graphServiceClientTar.Me.Contacts.PostAsync(newViaContacts);

                if (imgdata != null && result != null)
                {
                    // The byte list is copied into an array and read back through a BinaryReader
                    // for the same length, which yields the same bytes. For a 2,048-byte
                    // thumbnail, d and array both hold 2,048 bytes, and those are streamed as the
                    // photo content.
                    var d = new byte[imgdata.Count];
                    imgdata.CopyTo(d);
                    using (BinaryReader br = new BinaryReader(new MemoryStream(d.ToArray())))
                    {
                        array = br.ReadBytes(d.Length);
                        if (array != null)
                        {
                            await ConstantsDll.graphServiceClientTar.Me.Contacts[result.Id].Photo.Content.PutAsync(new MemoryStream(array));
                        }
                    }
                }


            }
            catch (ODataError myODataError)
            {
                string errorcode = myODataError.Error?.Code ?? "";
                string errormessage = myODataError.Error?.Message ?? "";
                LogDll.WriteErrorLog("Error Header  CreateSingleContact with photo = " + errorcode + "  =  Inner Message " + errormessage + "  authError");
                // Only authentication codes lead to the retry. Other OData errors return result as
                // it stands: null if the contact post failed, or the created contact if the photo
                // upload failed.
                if (IsAuthODataError(errorcode))
                {
                    auth_err = true;
                }
                else
                {
                    return result;
                }
            }
            catch (Microsoft.Graph.ServiceException svcEx)
            {
                LogDll.WriteErrorLog($"GraphServiceException ({svcEx.ResponseStatusCode}): {svcEx.Message}");

                // A network failure returns result as it stands, so a contact already created
                // before the photo step is still handed back.
                if (IsNetworkRelated(svcEx))
                {
                    ConstantsDll.NetNotAvl = true;
                    return result;
                }
                else if (svcEx.ResponseStatusCode == 401 || svcEx.ResponseStatusCode == 403)
                {
                    auth_err = true;
                }

            }
            catch (HttpRequestException httpEx)
            {
                LogDll.WriteErrorLog($"{httpEx.Message}  HTTP request failed (should issue case)");
                ConstantsDll.NetNotAvl = true;
                return result;
            }
            catch (TaskCanceledException tce)
            {
                LogDll.WriteErrorLog($"Task canceled/timeout: {tce.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return result;
            }
            catch (OperationCanceledException ocEx)
            {
                bool results = LogDll.WriteErrorLog($"Operation canceled: {ocEx.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return result;
            }
            catch (AggregateException ae)
            {
                var flattened = ae.Flatten();
                LogDll.WriteErrorLog($"Aggregate: {flattened.Message}  maybe time out should issue case");
                // A transport or timeout leaf marks the network unavailable and returns result. An
                // authentication-looking message leads to the retry, where an existing contact is
                // reused.
                if (flattened.InnerExceptions.Any(e => e is HttpRequestException || e is TimeoutException || e is TaskCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return result;
                }
                else if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    auth_err = true;
                }

            }
            catch (MsalClientException msalEx)
            {
                LogDll.WriteErrorLog("Msal Error  CreateCandendarFolder  =" + msalEx.ErrorCode + "  =  Inner Message " + msalEx.Message + "  authError");

                if (msalEx.ErrorCode.Equals("origin_required") || msalEx.ErrorCode.Equals("platform_not_supported"))
                {
                    ConstantsDll.NetNotAvl = true;
                    return result;
                }
                else
                {
                    // Any MSAL code other than the two network-style ones leads to the refresh and
                    // retry.
                    auth_err = true;
                }
            }
            catch (Exception ex)
            {
                bool results = LogDll.WriteErrorLog($"{ex.Message}   CreateSingleContact with photo");
                return result;
            }

            if (auth_err)
            {
                // After a successful refresh the whole contact is rebuilt from mapiContact with
                // the same SMTP, address-name and isRoot rules as the first attempt.
                if (!RefreshOTar())
                {
                    bool results = LogDll.WriteErrorLog("No Success after RefreshOTar");
                    return result;

                }
                try
                {

                    var emailAddress1 = new EmailAddress
                    {
                        Name = mapiContact.ConvertibleName,
                        Address = mapiContact.Email1AddressType == "SMTP" ? mapiContact.Email1Address : "unknown@mail.example"
                    };


                    var emailAddress2 = new EmailAddress
                    {
                        Name = mapiContact.ConvertibleName3,
                        Address = mapiContact.Email2AddressType == "SMTP" ? mapiContact.Email2Address : "unknown@mail.example"
                    };

                    var emailAddress3 = new EmailAddress
                    {
                        Name = mapiContact.ConvertibleName3,
                        Address = mapiContact.Email3AddressType == "SMTP" ? mapiContact.Email3Address : "unknown@mail.example"
                    };


                    var newViaContacts = new Microsoft.Graph.Models.Contact
                    {
                        CompanyName = mapiContact.CompanyName,
                        GivenName = mapiContact.GivenName,
                        BusinessPhones = new List<string>()
					{
						mapiContact.BusinessTelephoneNumber
					},
                        MobilePhone = mapiContact.MobileTelephoneNumber,
                        MiddleName = mapiContact.MiddleName,
                        Surname = mapiContact.Surname,
                        EmailAddresses = isRoot ? new List<EmailAddress>
					{
						emailAddress1,emailAddress2,emailAddress3
					} : (isRoot == false ? new List<EmailAddress>
					{
						new EmailAddress
						{
							Name = mapiContact.ConvertibleName,
							Address = mapiContact.Email1AddressType == "SMTP" ?  mapiContact.Email1Address : "unknown@mail.example"
						},

						new EmailAddress
						{
							Name = mapiContact.ConvertibleName3,
							Address = mapiContact.Email2AddressType == "SMTP" ?  mapiContact.Email2Address : "unknown@mail.example"
						},

						new EmailAddress
						{
							Name = mapiContact.ConvertibleName3,
							Address = mapiContact.Email3AddressType == "SMTP" ?  mapiContact.Email3Address : "unknown@mail.example"
						}
					} : null)

                    };
                    if (isRoot == false)
                    {
                        newViaContacts.BusinessHomePage = mapiContact.PersonalHomePage;
                    }


                    List<Byte> imgdata = null;
                    byte[] array = null;
                    if (mapiContact.BodyContent != null)
                    {

                        imgdata = mapiContact.BodyContent;
                    }
                    else
                    {
                        imgdata = mapiContact.ThumbnailPhoto;
                    }

                    // The null-coalescing assignment posts the contact only if the first attempt
                    // did not create it. When creation succeeded but the photo upload hit an
                    // authentication error, the existing contact is kept and only the photo is
                    // sent again, so no second contact is created.
                    result ??= await ConstantsDll.graphServiceClientTar.Me.Contacts.PostAsync(newViaContacts);

                    // The photo is sent only when there are image bytes and a contact exists,
                    // whether that contact came from the first attempt or from this one.
                    if (imgdata != null && result != null)
                    {
                        var d = new byte[imgdata.Count];
                        imgdata.CopyTo(d);
                        using (BinaryReader br = new BinaryReader(new MemoryStream(d.ToArray())))
                        {
                            array = br.ReadBytes(d.Length);
                            if (array != null)
                            {
                                await ConstantsDll.graphServiceClientTar.Me.Contacts[result.Id].Photo.Content.PutAsync(new MemoryStream(array));
                            }
                        }
                    }

                }
                catch (ODataError ex)
                {
                    bool results = LogDll.WriteErrorLog("Odata Error, CreateSingleContact" + ex.Error?.Message);
                    // Retry failures return result as it stands, so a contact created on either
                    // attempt is still handed back.
                    return result;
                }
                catch (Exception av)
                {
                    bool results = LogDll.WriteErrorLog($"CreateSingleContact with photo{ConstantsDll.ERROROTHERS}{av}    ");
                    return result;
                }
            }
            return result;
        }
        /// <summary>
        /// Posts event1 into the calendar whose id is folderID in the target mailbox and returns
        /// the event the service sends back, or null on failure. Unlike the other methods, the
        /// final catch-all of the first attempt also sets NetNotAvl, so any unclassified failure is
        /// reported to callers as network unavailability.
        /// </summary>
        public async Task<Microsoft.Graph.Models.Event> CreateEventInTarget(Microsoft.Graph.Models.Event event1, string folderID)
        {
            Microsoft.Graph.Models.Event result = null;
            bool auth_err = false;
            try
            {
                // folderID is used as the key into the user's calendars collection, so it must be
                // the id of a calendar in the target mailbox.
                result = await ConstantsDll.graphServiceClientTar.Me.Calendars[folderID].Events.PostAsync(event1);

            }
            catch (ODataError myODataError)
            {
                string errorcode = myODataError.Error?.Code ?? "";
                string errormessage = myODataError.Error?.Message ?? "";
                LogDll.WriteErrorLog("Error Hwader  CreateEventInTarget =" + errorcode + "  =  Inner Message " + errormessage + "  authError");
                // Only authentication codes lead to the retry. Every other OData error returns
                // null without setting NetNotAvl.
                if (IsAuthODataError(errorcode))
                {
                    auth_err = true;

                }
                else
                {
                    return null;
                }

            }
            catch (Microsoft.Graph.ServiceException svcEx)
            {
                LogDll.WriteErrorLog($"GraphServiceException ({svcEx.ResponseStatusCode}): {svcEx.Message}");

                // Network-related failures return null with NetNotAvl set. 401 and 403 lead to the
                // retry, and any other status returns the null result without a retry.
                if (IsNetworkRelated(svcEx))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else if (svcEx.ResponseStatusCode == 401 || svcEx.ResponseStatusCode == 403)
                {
                    auth_err = true;
                }

            }
            catch (HttpRequestException httpEx)
            {
                LogDll.WriteErrorLog($"{httpEx.Message}  HTTP request failed (should issue case)");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (TaskCanceledException tce)
            {
                LogDll.WriteErrorLog($"Task canceled/timeout: {tce.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (OperationCanceledException ocEx)
            {
                bool results = LogDll.WriteErrorLog($"Operation canceled: {ocEx.Message}  maybe time out should issue case");
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            catch (AggregateException ae)
            {
                var flattened = ae.Flatten();
                LogDll.WriteErrorLog($"Aggregate: {flattened.Message}  maybe time out should issue case");
                // A transport or timeout leaf marks the network unavailable and returns null. An
                // authentication-looking message leads to one more post after the refresh.
                if (flattened.InnerExceptions.Any(e => e is HttpRequestException || e is TimeoutException || e is TaskCanceledException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else if (flattened.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                {
                    auth_err = true;
                }

            }
            catch (MsalClientException msalEx)
            {
                LogDll.WriteErrorLog("Msal Error  CreateEventInTarget  =" + msalEx.ErrorCode + "  =  Inner Message " + msalEx.Message + "  authError");
                // These two MSAL codes count as network unavailability, and every other code leads
                // to the refresh and retry.
                if (msalEx.ErrorCode.Equals("origin_required") || msalEx.ErrorCode.Equals("platform_not_supported"))
                {
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                else
                {
                    auth_err = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception not caught above also sets NetNotAvl here, which differs from the
                // folder and contact methods.
                LogDll.WriteErrorLog($"{ex.Message}    CreateEventInTarget");
                ConstantsDll.NetNotAvl = true;
                return null;
            }


            if (auth_err)
            {
                // The event is posted a second time only after RefreshOTar reports success.
                if (!RefreshOTar())
                {

                    bool results = LogDll.WriteErrorLog("No Success after RefreshOTar");
                    return null;

                }
                try
                {
                    // The retry sends the same event1 object unchanged. A failure of any kind here
                    // returns null without setting NetNotAvl.
                    result = await ConstantsDll.graphServiceClientTar.Me.Calendars[folderID].Events.PostAsync(event1);

                }
                catch (ODataError ex)
                {
                    bool results = LogDll.WriteErrorLog("Odata Error= " + ex.Error?.Message);
                    return null;
                }
                catch (Exception av)
                {
                    bool results = LogDll.WriteErrorLog($"{av.Message}");
                    return null;
                }

            }
            // Holds the posted event, and is null only if PostAsync itself returned null without
            // throwing.
            return result;
        }


        #endregion
    }
}

/*
 * Copies a calendar event and a mail message into the target mailbox through
 * ConstantsDll.graphClientTar, using two Graph calls for each item. A POST creates the item in the
 * given folder, and a PATCH then adds sent-representing extended properties taken from the source
 * sender. The PATCH addresses the created item by its Id, so it runs only after the POST returns
 * an item; for messages it also runs only when the caller's flag is true. Every call uses one
 * error policy: auth-looking failures trigger RefreshOTar and one repeat, network failures set the
 * shared ConstantsDll.NetNotAvl flag and return null, and other failures are logged through LogDll
 * and return null. Callers get the patched item or null, and null can follow a successful create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
		/// <summary>
		/// Posts event1 into calendar folderID, then patches the created event with the organizer's
		/// name and address as sent-representing properties, and returns the PATCH result. Any
		/// failure in either step returns null, so a null can come back even though the event was
		/// created. event1.Organizer and its EmailAddress must be set; otherwise building the PATCH
		/// body throws and the general catch returns null.
		/// </summary>
		public async Task<Microsoft.Graph.Models.Event> Calendar365CreateSharedEventAsMime(string folderID , Microsoft.Graph.Models.Event event1)
        {
            // flag is never cleared, but every pass ends in break or return, so the loop body runs
            // once and the POST is tried at most twice: the first call plus one repeat after a
            // refresh.
            Boolean flag = true;
            // Set only by the catch blocks below, when a failure looks auth-related and a token
            // refresh plus one repeat of the POST is wanted.
            Boolean flag2 = false;
            Microsoft.Graph.Models.Event event2 = null;

            while (flag)
            {
                try
                {
                    // On success no catch runs and flag2 stays false, so the check after the
                    // catches breaks out of the loop with event2 set.
                    event2 = await ConstantsDll.graphClientTar.Me.Calendars[folderID].Events.PostAsync(event1);
                }
                catch (Microsoft.Graph.Models.ODataErrors.ODataError ex)
                {
                    // Missing error details become empty strings, so the log line and
                    // IsAuthODataError always receive non-null text.
                    String code = ex.Error?.Code ?? "";
                    String text = ex.Error?.Message ?? "";
                    Boolean flag3 = LogDll.WriteErrorLog("ODataError: " + code + ", message: " + text + ".  \r\n");

                    // Only codes that IsAuthODataError accepts lead to a refresh; any other OData
                    // error means nothing was created, and the method returns null at once.
                    if (IsAuthODataError(code))
                    {
                        flag2 = true;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Microsoft.Graph.ServiceException ex2)
                {
                    var writeRes = LogDll.WriteErrorLog(string.Format("Microsoft Graph call failed with status: {0}, error: {1}", ex2.ResponseStatusCode, ex2.Message));

                    // A network-related service failure sets the shared NetNotAvl flag for the
                    // rest of the program and stops without a refresh or repeat.
                    if (IsNetworkRelated(ex2))
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }

                    var status = ex2.ResponseStatusCode;
                    // A 401 or 403 status asks for a refresh. Any other status leaves flag2 false,
                    // so the loop breaks with event2 still null, the PATCH stage is skipped and
                    // the method returns null.
                    if (status == 401 || status == 403)
                    {
                        flag2 = true;
                        // fall through to refresh/retry logic below
                    }
                }
                catch (HttpRequestException ex3)
                {
                    // Transport failures, timeouts and cancellations are all treated as lost
                    // connectivity: they set the flag and return with no repeat.
                    Boolean flag5 = LogDll.WriteErrorLog(ex3.Message + "  \r\n");
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (TaskCanceledException ex4)
                {
                    // TaskCanceledException derives from OperationCanceledException, so it has to
                    // be caught first. Both end the same way and differ only in their log text.
                    Boolean flag6 = LogDll.WriteErrorLog("Task Cancelled: " + ex4.Message + "  \r\n");
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (OperationCanceledException ex5)
                {
                    Boolean flag7 = LogDll.WriteErrorLog("Connection refused: " + ex5.Message + "  \r\n");
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (AggregateException ex6)
                {
                    // Flatten unwraps nested AggregateExceptions, so the two checks below look at
                    // every leaf exception.
                    AggregateException ex7 = ex6.Flatten();
                    Boolean flag9 = LogDll.WriteErrorLog("AggregateException: " + ex7.Message + "  \r\n");

                    // A cancelled inner task takes precedence and returns before the auth check
                    // runs. If neither check matches, flag2 stays false and the method ends with
                    // null.
                    if (ex7.InnerExceptions.Any(e => e is TaskCanceledException || e is OperationCanceledException))
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null; // transient network condition; give up now
                    }

                    if (ex7.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                    {
                        flag2 = true;
                    }
                }
                catch (MsalClientException ex8)
                {
                    Boolean flag12 = LogDll.WriteErrorLog("MsalClientException: ErrorCode - " + ex8.ErrorCode + ", message: " + ex8.Message + "  \r\n");
                    String errorCode = ex8.ErrorCode;

                    // invalid_grant and interaction_required are not retried and are reported as
                    // lost connectivity; every other MSAL client error code asks for a refresh.
                    Boolean flag4 = (errorCode == "invalid_grant" || errorCode == "interaction_required") ? true : false;

                    if (flag4)
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null; // interaction needed; give up now
                    }
                    flag2 = true;
                }
                catch (Exception ex9)
                {
                    // Any exception not matched above is logged by its message only and ends the
                    // method with null.
                    Boolean flag15 = LogDll.WriteErrorLog(ex9.Message + "  \r\n");
                    return null;
                }

                if (!flag2)
                {
                    // no refresh requested
                    break;
                }

                // refresh tokens and retry once
                if (!RefreshOTar())
                {
                    // A failed RefreshOTar ends the method before a second POST is sent.
                    Boolean flag16 = LogDll.WriteErrorLog("Error refreshing tokens. \r\n");
                    return null; // give up now
                }

                // retry the create (single retry)
                try
                {
                    // The repeat sends the same event1 to the same folder. If it throws, event2
                    // stays null from the first failure, so the PATCH stage below does not run.
                    event2 = await ConstantsDll.graphClientTar.Me.Calendars[folderID].Events.PostAsync(event1);
                }
                catch (Exception ex2)
                {
                    // The exception is formatted through the ConstantsDll.TWELVE format string,
                    // and that same string also prefixes the log line.
                    String str2 = string.Format(ConstantsDll.TWELVE, ex2);
                    Boolean flag17 = LogDll.WriteErrorLog(ConstantsDll.TWELVE + str2 + " \r\n");
                }

                // after retry, exit loop regardless of success to avoid infinite loops
                break;
            }

            Microsoft.Graph.Models.Event event3 = null;
            // startDownload gates the second stage: the PATCH needs event2.Id, so it runs only
            // when the create returned an event.
            Boolean startDownload = event2 != null;
            // Reset so that a refresh request left over from the create stage cannot start a
            // refresh in the PATCH stage.
            flag2 = false;

            // preserves the organizer as the sent-representing sender
            while (startDownload)
            {
                try{
                    // event3 is a fresh Event that carries only the extended properties, so the
                    // PATCH body names nothing else about the event.
                    event3 = new Microsoft.Graph.Models.Event();

                    // The name and address values come straight from event1.Organizer.EmailAddress
                    // without null checks. A null there throws inside this try, and the general
                    // catch returns null even though event2 already exists.
                    event3.SingleValueExtendedProperties = new List<SingleValueLegacyExtendedProperty>
                    {
                        //SentRepresentingName
                        new SingleValueLegacyExtendedProperty { Id = "String {00020329-0000-0000-C000-000000000046} Name SentRepresentingName", Value = event1.Organizer.EmailAddress.Name },
                        //SentRepresentingEntryId
                        new SingleValueLegacyExtendedProperty { Id = "Binary {00020329-0000-0000-C000-000000000046} Id 0x0042", Value = Convert.ToBase64String(new byte[21]) },
                        //SendRepresentingEmailAddress
                        new SingleValueLegacyExtendedProperty { Id = "String {00020329-0000-0000-C000-000000000046} Name SentRepresentingEmailAddress", Value = event1.Organizer.EmailAddress.Address },
                    }; 

                    // On success the PATCH response is returned directly, so the caller receives
                    // the server's patched event rather than event2.
                    return await ConstantsDll.graphClientTar.Me.Calendars[folderID].Events[event2.Id].PatchAsync(event3);
                }
                catch (Microsoft.Graph.Models.ODataErrors.ODataError ex)
                {
                    String code = ex.Error?.Code ?? "";
                    String text = ex.Error?.Message ?? "";
                    Boolean flag3 = LogDll.WriteErrorLog("ODataError: " + code + ", message: " + text + ".  \r\n");

                    // The PATCH stage repeats the create stage's policy, but here a non-auth OData
                    // error returns null while the created event remains in the calendar without
                    // these properties.
                    if (IsAuthODataError(code))
                    {
                        flag2 = true;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Microsoft.Graph.ServiceException ex2)
                {
                    var writeRes = LogDll.WriteErrorLog(string.Format("Microsoft Graph call failed with status: {0}, error: {1}", ex2.ResponseStatusCode, ex2.Message));

                    if (IsNetworkRelated(ex2))
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }

                    var status = ex2.ResponseStatusCode;
                    // Any other status leaves flag2 false, so the loop breaks and the method
                    // reaches the final return null.
                    if (status == 401 || status == 403)
                    {
                        flag2 = true;
                        // fall through to refresh/retry logic below
                    }
                }
                catch (HttpRequestException ex3)
                {
                    Boolean flag5 = LogDll.WriteErrorLog(ex3.Message + "  \r\n");
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (TaskCanceledException ex4)
                {
                    Boolean flag6 = LogDll.WriteErrorLog("Task Cancelled: " + ex4.Message + "  \r\n");
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (OperationCanceledException ex5)
                {
                    Boolean flag7 = LogDll.WriteErrorLog("Connection refused: " + ex5.Message + "  \r\n");
                    ConstantsDll.NetNotAvl = true;
                    return null;
                }
                catch (AggregateException ex6)
                {
                    AggregateException ex7 = ex6.Flatten();
                    Boolean flag9 = LogDll.WriteErrorLog("AggregateException: " + ex7.Message + "  \r\n");

                    // A cancelled inner task returns before the auth-message check, exactly as in
                    // the create stage.
                    if (ex7.InnerExceptions.Any(e => e is TaskCanceledException || e is OperationCanceledException))
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null; // transient network condition; give up now
                    }

                    if (ex7.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                    {
                        flag2 = true;
                    }
                }
                catch (MsalClientException ex8)
                {
                    Boolean flag12 = LogDll.WriteErrorLog("MsalClientException: ErrorCode - " + ex8.ErrorCode + ", message: " + ex8.Message + "  \r\n");
                    String errorCode = ex8.ErrorCode;

                    Boolean flag4 = (errorCode == "invalid_grant" || errorCode == "interaction_required") ? true : false;

                    // These two codes end the PATCH stage without a refresh; the event stays
                    // created but unpatched.
                    if (flag4)
                    {
                        ConstantsDll.NetNotAvl = true;
                        return null; // interaction needed; give up now
                    }
                    flag2 = true;
                }
                catch (Exception ex9)
                {
                    Boolean flag15 = LogDll.WriteErrorLog(ex9.Message + "  \r\n");
                    return null;
                }
                
                if (!flag2)
                {
                    // no refresh requested
                    break;
                }

                // refresh tokens and retry once
                if (!RefreshOTar())
                {
                    // Refresh failure returns null; the event created above is left without the
                    // sent-representing properties.
                    Boolean flag16 = LogDll.WriteErrorLog("Error refreshing tokens. \r\n");
                    return null; // give up now
                }

                // retry the patch (single retry)
                try
                {
                    // The single repeat resends the same event3 to the same event Id. If it
                    // throws, the exception is logged and the loop breaks to the null return.
                    return await ConstantsDll.graphClientTar.Me.Calendars[folderID].Events[event2.Id].PatchAsync(event3);
                }
                catch (Exception ex2)
                {
                    String str2 = string.Format(ConstantsDll.TWELVE, ex2);
                    Boolean flag17 = LogDll.WriteErrorLog(ConstantsDll.TWELVE + str2 + " \r\n");
                }

                // after retry, exit loop regardless of success to avoid infinite loops
                break;
            }

            // Reached when the create gave no event, when a PATCH failure asked for no refresh, or
            // when the repeated PATCH failed.
            return null;
        }
        
		/// <summary>
		/// Builds a Graph Message from the Aspose MailMessage, posts it into mail folder folderID
		/// and, only when flag is true, patches it with sent-representing properties from the
		/// source sender. It returns the patched message, so with flag false the result is always
		/// null, even after a successful create.
		/// </summary>
		public async Task<Message> CreateMessageAsMime(string folderID, Aspose.Email.MailMessage mailMessage, bool flag)
        {
		    // retry is never cleared; every pass ends in break or return, so the POST is tried at
		    // most twice.
		    Boolean retry = true;
		    Boolean refreshReq = false;
		    Message message = null;  

		    // The body uses HtmlBody as Html when IsBodyHtml is set and Body as Text otherwise.
		    // From uses null-conditional access, so a missing sender gives a recipient with null
		    // address and name rather than an exception. A filter drops extended properties whose
		    // Value is null, so if ToGraphSystemTime returns null for mailMessage.Date, both time
		    // properties are left out instead of being sent empty.
		    Message newMessage = new Message
		    {
		        Subject = mailMessage.Subject,
		        Body = new ItemBody
		        {
		            ContentType = mailMessage.IsBodyHtml ? BodyType.Html : BodyType.Text,
		            Content = mailMessage.IsBodyHtml ? mailMessage.HtmlBody : mailMessage.Body
		        },
		        From = new Recipient
		        {
		            EmailAddress = new EmailAddress { Address = mailMessage.From?.Address, Name = mailMessage.From?.DisplayName }
		        },
		        ToRecipients = ToGraphRecipients(mailMessage.To),
		        CcRecipients = ToGraphRecipients(mailMessage.CC),
		        BccRecipients = ToGraphRecipients(mailMessage.Bcc),
		        Attachments = new List<Attachment>(BuildFileAttachments(mailMessage, "CreateMessageAsMime:")),
		        // not a draft, with the message's own sent and received times
		        SingleValueExtendedProperties = new List<SingleValueLegacyExtendedProperty>
		        {
		            new SingleValueLegacyExtendedProperty { Id = "Integer 0xE07", Value = "1" },
		            new SingleValueLegacyExtendedProperty { Id = "SystemTime 0x39", Value = ToGraphSystemTime(mailMessage.Date) },
		            new SingleValueLegacyExtendedProperty { Id = "SystemTime 0xE06", Value = ToGraphSystemTime(mailMessage.Date) }
		        }.Where(p => p.Value != null).ToList()
		    };

		    while (retry)
		    {
		        try
		        {
		            // newMessage is built once before the loop, and the repeat after a refresh
		            // resends it unchanged.
		            message = await ConstantsDll.graphClientTar.Me.MailFolders[folderID].Messages.PostAsync(newMessage);
		        }
		        catch (ODataError odataEx)
		        {
		            String code = odataEx.Error?.Code ?? "";
		            String text = odataEx.Error?.Message ?? "";

		            Boolean odErrLog = LogDll.WriteErrorLog("ODataError: " + code + ", message: " + text + ".  \r\n");

		            // Only auth codes lead to a refresh; any other OData error means no message
		            // was created, and the method returns null.
		            if (IsAuthODataError(code))
		            {
		                refreshReq = true;
		            }
		            else
		            {
		                return null;
		            }
		        }
		        catch (Microsoft.Graph.ServiceException mgsEx)
		        {
		            var logRes = LogDll.WriteErrorLog(string.Format("Microsoft Graph call failed with status: {0}, error: {1}", mgsEx.ResponseStatusCode, mgsEx.Message));

		            // A network-related failure sets NetNotAvl and stops; the PATCH stage is never
		            // reached.
		            if (IsNetworkRelated(mgsEx))
		            {
		                ConstantsDll.NetNotAvl = true;
		                return null;
		            }

		            var status = mgsEx.ResponseStatusCode;
		            // Any other status leaves refreshReq false, so the loop breaks with message
		            // null, the PATCH stage is skipped and the method returns null.
		            if (status == 401 || status == 403)
		            {
		                refreshReq = true;
		                // fall through to refresh/retry logic below
		            }
		        }
		        catch (HttpRequestException httpReqEx)
		        {
		            Boolean htpErrLog = LogDll.WriteErrorLog(httpReqEx.Message + "  \r\n");
		            ConstantsDll.NetNotAvl = true;
		            return null;
		        }
		        catch (TaskCanceledException tceEx)
		        {
		            // TaskCanceledException is caught before its base OperationCanceledException;
		            // both mark lost connectivity and return.
		            Boolean tceLog = LogDll.WriteErrorLog("Task Cancelled: " + tceEx.Message + "  \r\n");
		            ConstantsDll.NetNotAvl = true;
		            return null;
		        }
		        catch (OperationCanceledException ocEx)
		        {
		            LogDll.WriteErrorLog("Connection refused: " + ocEx.Message + "  \r\n");
		            ConstantsDll.NetNotAvl = true;
		            return null;
		        }
		        catch (AggregateException aggEx)
		        {
		            // Flattening exposes every nested inner exception to the cancellation and auth
		            // checks below.
		            AggregateException flatEx = aggEx.Flatten();
		            Boolean aggErrLog = LogDll.WriteErrorLog("AggregateException: " + flatEx.Message + "  \r\n");

		            if (flatEx.InnerExceptions.Any(e =>
		                    e is TaskCanceledException || e is OperationCanceledException))
		            {
		                ConstantsDll.NetNotAvl = true;
		                return null; // transient network condition; give up now
		            }

		            if (flatEx.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
		            {
		                refreshReq = true;
		            }
		        }
		        catch (MsalClientException msalCEx)
		        {
		            Boolean msalErrLog = LogDll.WriteErrorLog("MsalClientException: ErrorCode - " + msalCEx.ErrorCode +
		                                                      ", message: " + msalCEx.Message + "  \r\n");
		            String errorCode = msalCEx.ErrorCode;

		            Boolean ersCode;
		            // The if/else computes the same test as the calendar method: these two codes
		            // stop without a refresh and are reported as lost connectivity, while any
		            // other code asks for a refresh.
		            if (errorCode == "invalid_grant" || errorCode == "interaction_required")
		            {
		                ersCode = true;
		            }
		            else
		            {
		                ersCode = false;
		            }

		            if (ersCode)
		            {
		                ConstantsDll.NetNotAvl = true;
		                return null; // interaction needed; give up now
		            }

		            refreshReq = true;
		        }
		        catch (Exception ex)
		        {
		            Boolean exErrLog = LogDll.WriteErrorLog(ex.Message + "  \r\n");
		            return null;
		        }

		        if (!refreshReq)
		        {
		            break;
		        }

		        // RefreshOTar must succeed before the single repeat is sent.
		        if (!RefreshOTar())
		        {
		            Boolean refrErrLog = LogDll.WriteErrorLog("Error refreshing tokens. \r\n");
		            return null; // give up now
		        }

		        // retry the create (single retry)
		        try
		        {
		            // If the repeat throws, the exception is logged with a "Twelve." prefix and
		            // message stays null, so the PATCH stage does not run.
		            message = await ConstantsDll.graphClientTar.Me.MailFolders[folderID].Messages.PostAsync(newMessage);
		        }
		        catch (Exception e)
		        {
		            String e2String = string.Format(ConstantsDll.TWELVE, e);
		            Boolean exErrLog = LogDll.WriteErrorLog("Twelve." + e2String + " \r\n");
		        }

		        break;
		    }

		    Message message2 = null;

		    // When flag is false, the created message is left as posted and never patched.
		    if (flag)
		    {
		        // The PATCH addresses the message by message.Id, so it runs only when the create
		        // returned a message.
		        Boolean startDownload = message != null;
                Boolean refreshReq2 = false;
                // message4 is declared outside the try so the repeated PATCH after a refresh can
                // resend the same body.
                Microsoft.Graph.Models.Message message4 = null;

                // preserves the original sender as the sent-representing sender
                while (startDownload)
                {
					try
					{
						// PATCH the created message to append single value legacy extended properties
						message4 = new Microsoft.Graph.Models.Message
						{
							SingleValueExtendedProperties = new List<Microsoft.Graph.Models.SingleValueLegacyExtendedProperty>
							{
					// SentRepresentingName
					new Microsoft.Graph.Models.SingleValueLegacyExtendedProperty
					{
						// The name property takes the string form of mailMessage.ReplyTo, and both
						// address properties take mailMessage.From.Address. These accesses are not
						// null-conditional, so a null ReplyTo or From throws here and the general
						// catch returns null while the message stays created.
						Id    = "String {00020329-0000-0000-C000-000000000046} Name SentRepresentingName",
						Value = mailMessage.ReplyTo.ToString()
					},
					// SentRepresentingEntryId (optional)
					new Microsoft.Graph.Models.SingleValueLegacyExtendedProperty
					{
						Id    = "Binary {00020329-0000-0000-C000-000000000046} Id 0x0042",
						Value = Convert.ToBase64String(new byte[21])
					},
					// SendRepresentingEmailAddress
					new Microsoft.Graph.Models.SingleValueLegacyExtendedProperty
					{
						Id    = "String {00020329-0000-0000-C000-000000000046} Name SentRepresentingEmailAddress",
						Value = mailMessage.From.Address
					},
					//SendRepresentingSmtpAddress
					new Microsoft.Graph.Models.SingleValueLegacyExtendedProperty
					{
						Id    = "String {00020329-0000-0000-C000-000000000046} Name SentRepresentingSmtpAddress",
						Value = mailMessage.From.Address
					},
					// SendRepresentingEntryId (optional)
					new Microsoft.Graph.Models.SingleValueLegacyExtendedProperty
					{
						Id    = "Binary {00020329-0000-0000-C000-000000000046} Id 0x0043",
						Value = Convert.ToBase64String(new byte[21])
					}
						}

						};

						// On success startDownload is cleared and refreshReq2 is still false, so
						// the check below breaks out with message2 set.
						message2 = await ConstantsDll.graphClientTar.Me.MailFolders[folderID].Messages[message.Id].PatchAsync(message4);
                     startDownload = false;
                 }
                    catch (Microsoft.Graph.Models.ODataErrors.ODataError ex)
                    {
                        String code = ex.Error?.Code ?? "";
                        String text = ex.Error?.Message ?? "";
                        LogDll.WriteErrorLog("ODataError: " + code + ", message: " + text + ".  \r\n");

                        // A non-auth OData error returns null even though the message already
                        // exists in the folder without these properties.
                        if (IsAuthODataError(code))
                        {
                            refreshReq2 = true;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch (Microsoft.Graph.ServiceException ex2)
                    {
                        var writeRes = LogDll.WriteErrorLog(string.Format("Microsoft Graph call failed with status: {0}, error: {1}", ex2.ResponseStatusCode, ex2.Message));

                        // A network-related failure during the PATCH sets NetNotAvl and returns
                        // null; the created message stays unpatched.
                        if (IsNetworkRelated(ex2))
                        {
                            ConstantsDll.NetNotAvl = true;
                            return null;
                        }

                        var status = ex2.ResponseStatusCode;
                        // Any other status leaves refreshReq2 false, so the loop breaks with
                        // message2 null.
                        if (status == 401 || status == 403)
                        {
                            refreshReq2 = true;
                            // fall through to refresh/retry logic below
                        }
                    }
                    catch (HttpRequestException ex3)
                    {
                        LogDll.WriteErrorLog(ex3.Message + "  \r\n");
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }
                    catch (TaskCanceledException ex4)
                    {
                        Boolean flag6 = LogDll.WriteErrorLog("Task Cancelled: " + ex4.Message + "  \r\n");
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }
                    catch (OperationCanceledException ex5)
                    {
                        Boolean flag7 = LogDll.WriteErrorLog("Connection refused: " + ex5.Message + "  \r\n");
                        ConstantsDll.NetNotAvl = true;
                        return null;
                    }
                    catch (AggregateException ex6)
                    {
                        AggregateException ex7 = ex6.Flatten();
                        Boolean flag9 = LogDll.WriteErrorLog("AggregateException: " + ex7.Message + "  \r\n");

                        // A cancelled inner task returns before the auth-message check.
                        if (ex7.InnerExceptions.Any(e => e is TaskCanceledException || e is OperationCanceledException))
                        {
                            ConstantsDll.NetNotAvl = true;
                            return null; // transient network condition; give up now
                        }

                        if (ex7.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message)))
                        {
                            refreshReq2 = true;
                        }
                    }
                    catch (MsalClientException ex8)
                    {
                        Boolean flag12 = LogDll.WriteErrorLog("MsalClientException: ErrorCode - " + ex8.ErrorCode + ", message: " + ex8.Message + "  \r\n");
                        String errorCode = ex8.ErrorCode;

                        Boolean flag4 = (errorCode == "invalid_grant" || errorCode == "interaction_required") ? true : false;

                        if (flag4)
                        {
                            ConstantsDll.NetNotAvl = true;
                            return null; // interaction needed; give up now
                        }
                        refreshReq2 = true;
                    }
                    catch (Exception ex9)
                    {
                        Boolean flag15 = LogDll.WriteErrorLog(ex9.Message + "  \r\n");
                        return null;
                    }

                    if (!refreshReq2)
                    {
                        // no refresh requested
                        break;
                    }

                    // refresh tokens and retry once
                    if (!RefreshOTar())
                    {
                        // Refresh failure returns null and leaves the created message unpatched.
                        Boolean flag16 = LogDll.WriteErrorLog("Error refreshing tokens. \r\n");
                        return null; // give up now
                    }

                    // retry the patch (single retry)
                    try
                    {
                        // The repeat resends message4 to the same message Id. If it throws, the
                        // failure is logged with a "Thirteen." prefix and message2 stays null.
                        message2 = await ConstantsDll.graphClientTar.Me.MailFolders[folderID].Messages[message.Id].PatchAsync(message4);
                    }
                    catch (Exception e)
                    {
                        String e2String = string.Format(ConstantsDll.TWELVE, e);
                        LogDll.WriteErrorLog("Thirteen." + e2String + " \r\n");
                    }

                    break;
                }
            }
            else
            {
                // When the flag is false, message2 remains null.
                message2 = null;
            }

            // Non-null only when flag was true and both the create and the PATCH succeeded.
            return message2;
	    }
    }
}

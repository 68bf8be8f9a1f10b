/*
 * Fetches calendar events through the Microsoft Graph client: one page for a given user's
 * calendar, or the following page reached by a collection's next link. Both methods follow the
 * same path. They try the request once and sort any exception into an outcome: give up with null,
 * mark the network unavailable in the shared ConstantsDll.NetNotAvl flag and return null, or ask
 * for a token refresh. When a refresh is asked for and succeeds, they retry exactly once. Any
 * failure on that retry is logged and ends in null.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models.ODataErrors;
using EmbeddedData;
using static EmbeddedData.EmbeddedStringReader;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
	/// <summary>
	/// Returns the events response, or null on any failure that is not recovered by one token
	/// refresh and retry. Callers cannot tell failure kinds apart from the null alone; NetNotAvl is
	/// the only other signal.
	/// </summary>
	public async Task<Microsoft.Graph.Models.EventCollectionResponse> CalendarFoldersReadAdminAsync(string uID, string folderID) 
	{
            // The flag's starting value is read from the embedded blob. Each catch below either
            // returns early or may overwrite it, so its value after the try/catch alone decides
            // whether the retry runs.
            bool needsRefresh = EmbeddedBlob.ReadInt32(27222) != 0;
            try
            {
                    // The request options, such as count, filter and ordering, are applied by
                    // ConfigureUserCalendarEventsCountFilterOrderby.
                    var events = await ConstantsDll.graphClient.Users[uID].Calendars[folderID].Events
                        .GetAsync(ConfigureUserCalendarEventsCountFilterOrderby);

                return events;
            }
            catch (ODataError se)
            {
                    // Code and message fall back to empty strings so that the log line and the
                    // auth check never see null.
                    string code = se.Error?.Code ?? "";
                    string msg = se.Error?.Message ?? "";

                    LogDll.WriteErrorLog(ReadString(26049) + code + ReadString(26074) + msg + ReadString(93488));
                    
                    // Only OData errors judged auth-related go on to the refresh path; all other
                    // service errors end here with null.
                    if (IsAuthODataError(code)) 
                    {
                        needsRefresh = EmbeddedBlob.ReadInt32(27258) != 0;
                    }
                    else 
                    {
                        return null;
                    }
            }
	        catch (ServiceException apiEx)
                {
                    LogDll.WriteErrorLog(string.Format(ReadString(93523), apiEx.ResponseStatusCode, apiEx.Message));
                    // Network-classified service failures set the shared availability flag instead
                    // of trying a refresh, because a new token would not help.
                    if (IsNetworkRelated(apiEx)) 
                    {
                        ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27262) != 0;
                        return null;
                    }

                    // The status codes compared against come from the blob. Matching either one
                    // sets the refresh flag; any other code leaves the flag as it started.
                    if (apiEx.ResponseStatusCode == EmbeddedBlob.ReadInt32(27266) || apiEx.ResponseStatusCode == EmbeddedBlob.ReadInt32(27270))
                        needsRefresh = EmbeddedBlob.ReadInt32(27274) != 0;
                }
                catch (HttpRequestException httpEx)
                {
                    LogDll.WriteErrorLog(httpEx.Message + ReadString(93612));
                    // Transport-level failures are treated as the network being unavailable,
                    // without any retry.
                    ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27278) != 0;
                    return null;
                }
                catch (System.Threading.Tasks.TaskCanceledException ex)
                {
                    // This catch must come before OperationCanceledException, which is its base
                    // type, or the compiler would reject the later catch as unreachable.
                    LogDll.WriteErrorLog(ReadString(26230) + ex.Message + ReadString(93649));
                    ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27282) != 0;
                    return null;
                }
                catch (OperationCanceledException ex)
                {
                    LogDll.WriteErrorLog(ReadString(26330) + ex.Message + ReadString(93684));
                    ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27286) != 0;
                    return null;
                }
                catch (AggregateException aggEx)
                {
                    // Flatten unwraps nested AggregateExceptions so the checks below see every
                    // leaf exception, not just the outer layer.
                    var flat = aggEx.Flatten();
                    LogDll.WriteErrorLog(ReadString(26418) + flat.Message + ReadString(93719));
                    
                    // The network check runs first, so an aggregate holding both a transport error
                    // and an auth message returns null without refreshing.
                    if (flat.InnerExceptions.Any(e => e is HttpRequestException || e is TaskCanceledException)) 
                    {
                        ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27290) != 0;
                        return null;
                    }

                    if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message))) 
                    {
                        needsRefresh = EmbeddedBlob.ReadInt32(27294) != 0;
                    }
                }
                catch (Microsoft.Identity.Client.MsalClientException msalEx)
                {
                    LogDll.WriteErrorLog(ReadString(26490) + msalEx.ErrorCode + ReadString(26074) + msalEx.Message + ReadString(93754));
                    // Only the two MSAL error codes read here lead to a refresh; any other MSAL
                    // client error is recorded as the network being unavailable.
                    if (msalEx.ErrorCode == ReadString(26564) || 
                        msalEx.ErrorCode == ReadString(26607)) 
                    {
                        needsRefresh = EmbeddedBlob.ReadInt32(27334) != 0;
                    }
                    else 
                    {
                        ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27330) != 0;
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    // Catch-all for anything not matched above; it logs and returns null without
                    // touching NetNotAvl.
                    LogDll.WriteErrorLog(ex.Message + ReadString(93789));
                    return null;
                }

            if (!needsRefresh) return null;
            // RefreshAdminTok must succeed before the retry; otherwise the retry would reuse the
            // token that just failed.
            if (!RefreshAdminTok()) 
            {
                LogDll.WriteErrorLog(ReadString(93826));
                return null;
            }

            try
            {
                // The retry uses a second configuration method, so its request options can differ
                // from the first attempt.
                var events = await ConstantsDll.graphClient.Users[uID].Calendars[folderID].Events
                        .GetAsync(ConfigureUserCalendarEventsCountFilterOrderby2);
                return events;
            }
            catch (Exception ex)
            {
                // On retry failure the whole exception is formatted with the ConstantsDll.TWELVE
                // template, and no further attempt is made.
                string twelveStr = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ReadString(176) + twelveStr + ReadString(93889));
            }
        return null;
	}
	/// <summary>
	/// Follows ev.OdataNextLink to fetch the next page. ev is dereferenced inside the try, so a
	/// null ev ends in the general catch and returns null. The request is built from Me, and
	/// WithUrl replaces the built path with the next-link URL.
	/// </summary>
	public async Task<Microsoft.Graph.Models.EventCollectionResponse> CalendarFoldersNextPageAsync(string folderID, Microsoft.Graph.Models.EventCollectionResponse ev) 
	{
                // The flag works as in the first method: it starts from a blob value, and the
                // catches decide whether the single retry runs.
                bool needsRefresh = EmbeddedBlob.ReadInt32(27362) != 0;
                try
                {
                var events = await ConstantsDll.graphClient.Me.Calendars[folderID].Events
                            .WithUrl(ev.OdataNextLink)
                            .GetAsync();
                    return events;
                }

                catch (ODataError se)
                {
                    string code = se.Error?.Code ?? "";
                    string msg = se.Error?.Message ?? "";

                    LogDll.WriteErrorLog(ReadString(26049) + code + ReadString(26074) + msg + ReadString(93924));
                    
                    if (IsAuthODataError(code)) 
                    {
                        needsRefresh = EmbeddedBlob.ReadInt32(27398) != 0;
                    }
                    else 
                    {
                        return null;
                    }
                    
                }
                catch (ServiceException apiEx)
                {
                    LogDll.WriteErrorLog(string.Format(ReadString(93959), apiEx.ResponseStatusCode, apiEx.Message));
                    if (IsNetworkRelated(apiEx)) 
                    {
                        ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27402) != 0;
                        return null;
                    }

                    // Same status-code rule as the first method, with its comparison values read
                    // from separate blob offsets.
                    if (apiEx.ResponseStatusCode == EmbeddedBlob.ReadInt32(27406) || apiEx.ResponseStatusCode == EmbeddedBlob.ReadInt32(27410))
                        needsRefresh = EmbeddedBlob.ReadInt32(27414) != 0;
                }
                catch (HttpRequestException httpEx)
                {
                    LogDll.WriteErrorLog(httpEx.Message + ReadString(94048));
                    ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27418) != 0;
                    return null;
                }
                catch (System.Threading.Tasks.TaskCanceledException ex)
                {
                    LogDll.WriteErrorLog(ReadString(26230) + ex.Message + ReadString(94085));
                    ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27422) != 0;
                    return null;
                }
                catch (OperationCanceledException ex)
                {
                    LogDll.WriteErrorLog(ReadString(26330) + ex.Message + ReadString(94120));
                    ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27426) != 0;
                    return null;
                }
                catch (AggregateException aggEx)
                {
                    var flat = aggEx.Flatten();
                    LogDll.WriteErrorLog(ReadString(26418) + flat.Message + ReadString(94155));
                    
                    // Unlike the first method, transient inner errors are classified by
                    // IsTransientEventsError rather than an inline type test.
                    if (flat.InnerExceptions.Any(IsTransientEventsError)) 
                    {
                        ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27430) != 0;
                        return null;
                    }

                    // Checked only after the transient test, so transient errors take priority
                    // over auth messages.
                    if (flat.InnerExceptions.Any(e => IsAuthRelatedMessage(e.Message))) 
                    {
                        needsRefresh = EmbeddedBlob.ReadInt32(27434) != 0;
                    }
                }
                catch (Microsoft.Identity.Client.MsalClientException msalEx)
                {
                    LogDll.WriteErrorLog(ReadString(26490) + msalEx.ErrorCode + ReadString(26074) + msalEx.Message + ReadString(94190));
                    if (msalEx.ErrorCode == ReadString(26564) || 
                        msalEx.ErrorCode == ReadString(26607)) 
                    {
                        needsRefresh = EmbeddedBlob.ReadInt32(27474) != 0;
                    }
                    else 
                    {
                        ConstantsDll.NetNotAvl = EmbeddedBlob.ReadInt32(27470) != 0;
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    LogDll.WriteErrorLog(ex.Message + ReadString(94225));
                    return null;
                }

                if (!needsRefresh) return null;
                // This path refreshes through RefreshO rather than RefreshAdminTok before retrying
                // the same next link.
                if (!RefreshO()) 
                {
                    bool bk = LogDll.WriteErrorLog(ReadString(94262));
                    return null;
                }

                try
                {
                // The retry repeats the identical next-link request, now sent with the refreshed
                // token.
                var events = await ConstantsDll.graphClient.Me.Calendars[folderID].Events
                            .WithUrl(ev.OdataNextLink)
                            .GetAsync();
                    return events;
                }
                catch (Exception ex)
                {
                    string twelveStr = string.Format(ConstantsDll.TWELVE, ex);
                    LogDll.WriteErrorLog(ReadString(176) + twelveStr + ReadString(94325));
                }
	// Reached only when the retry throws, since every other path has already returned.
	return null;
	}
	}
}

/*
 * Fetches a mail account's folder list and per-folder message counts from a REST API that takes a
 * "Zoho-oauthtoken" Authorization header. Both methods build the URL from the server base, account
 * id and path, send it through a shared client in ConstantsDll, and parse the "data" array of the
 * JSON reply. On the mail path, an expired-token reply triggers RefreshTokensAsync and a single
 * retry that reads the token from ConstantsDll.ZAT. Failures are logged and turned into null or 0
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Data;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text.Json;
using System.IO.Compression;


using System.Text.Json.Nodes;

using System.Security.Cryptography;

using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages.Item.Move;

using Microsoft.Graph.Models.ODataErrors;

using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Message = Google.Apis.Gmail.v1.Data.Message;

using AE = Aspose.Email.Mapi;
using GMessage = Google.Apis.Gmail.v1.Data.Message;
using Azure.Core;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {

      

        /// <summary>
        /// Returns a map from folderId to folderName, or null on any failure, so callers must check
        /// for null before using it.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetFolderListAysnc(string server, string accountId, string accesstoken, string lType)
        {
            try
            {
                string apiUrl = server + "/accounts/" + accountId + "/folders";

                var request = new HttpRequestMessage(HttpMethod.Get, apiUrl);
                request.Headers.Add("Authorization", "Zoho-oauthtoken " + accesstoken);

                string jsonResponse = "";
                HttpResponseMessage response;
                // Only lType "mail" uses httpZ with token refresh; any other value sends through
                // httpZD and gets no refresh or retry.
                if (lType == "mail")
                {
                    response = await ConstantsDll.httpZ.SendAsync(request);
                    jsonResponse = await response.Content.ReadAsStringAsync();
                    if (IsAccessTokenExpired(response, jsonResponse))
                    {
                        LogDll.WriteErrorLog("Access token has expired. Refreshing tokens...");
                        if (!await RefreshTokensAsync(ConstantsDll.DataCenterZ))
                        {
                            LogDll.WriteErrorLog("Failed to refresh tokens.");
                            return null;
                        }
                        LogDll.WriteErrorLog("Tokens refreshed successfully. Retrying the request...");
                        // A fresh HttpRequestMessage is built because HttpClient rejects sending
                        // the same request instance twice; the retry uses ConstantsDll.ZAT instead
                        // of the accesstoken argument.
                        request = new HttpRequestMessage(HttpMethod.Get, apiUrl);
                        request.Headers.Add("Authorization", "Zoho-oauthtoken " + ConstantsDll.ZAT);
                        response = await ConstantsDll.httpZ.SendAsync(request);
                        jsonResponse = await response.Content.ReadAsStringAsync();
                    }

                    // A non-success status, including a retry that still fails, yields null
                    // without reading the body.
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                }
                else
                {
                    response = await ConstantsDll.httpZD.SendAsync(request);
                    jsonResponse = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                }

                using (JsonDocument doc = JsonDocument.Parse(jsonResponse))
                {
                    // GetProperty throws when "data", "folderName" or "folderId" is absent, and
                    // that exception lands in the catch below, which returns null.
                    var folders = doc.RootElement.GetProperty("data").EnumerateArray();
                    var folderList = new Dictionary<string, string>();
                    foreach (var folder in folders)
                    {
                        string folderName = folder.GetProperty("folderName").GetString();
                        string folderId = folder.GetProperty("folderId").GetString();
                        // Dictionary.Add throws on a repeated folderId, so one duplicate id makes
                        // the whole call return null instead of a partial list.
                        folderList.Add(folderId, folderName);
                    }

                    return folderList;
                }


            }
            catch (Exception ex)
            {
                // Any exception, from network errors to JSON parsing, is logged with its full text
                // and then returns null.
                string errorMessage = string.Format("Error: {0}", ex);
                LogDll.WriteErrorLog("Exception: " + errorMessage + " Failed to fetch list of folder Ids.");
                return null;
            }
        }


        /// <summary>
        /// Counts a folder's messages by paging through the listing and counting the returned
        /// items; it returns 0 both for an empty folder and on any failure.
        /// </summary>
        public static async Task<int> GetTotalMailsCountAysnc(string server, string accountId, string folderId, string accesstoken)
        {
            try
            {
                // start is 1-based and moves forward by the number of items actually received;
                // limit is the page size requested.
                int start = 1; int limit = 200; int x = 0; int total = 0;

                while (true)
                {
                    // folderId is URL-escaped because it goes into the query string.
                    string apiUrl = string.Format("{0}/accounts/{1}/messages/view?folderId={2}&start={3}&limit={4}", server, accountId, Uri.EscapeDataString(folderId), start, limit);

                    var request = new HttpRequestMessage(HttpMethod.Get, apiUrl);
                    request.Headers.Add("Authorization", "Zoho-oauthtoken " + accesstoken);

                    var response = await ConstantsDll.httpZ.SendAsync(request);
                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    // Each page gets the same refresh-and-retry-once handling as the folder list,
                    // and a failed refresh ends the count with 0.
                    if (IsAccessTokenExpired(response, jsonResponse))
                    {
                        LogDll.WriteErrorLog("Access token has expired. Refreshing tokens...");
                        if (!await RefreshTokensAsync(ConstantsDll.DataCenterZ))
                        {
                            LogDll.WriteErrorLog("Failed to refresh tokens.");
                            return 0;
                        }

                        LogDll.WriteErrorLog("Tokens refreshed successfully. Retrying the request...");
                        request = new HttpRequestMessage(HttpMethod.Get, apiUrl);
                        request.Headers.Add("Authorization", "Zoho-oauthtoken " + ConstantsDll.ZAT);
                        response = await ConstantsDll.httpZ.SendAsync(request);
                        jsonResponse = await response.Content.ReadAsStringAsync();
                    }

                    // A failed page throws away any count already collected and returns 0.
                    if (!response.IsSuccessStatusCode)
                    {
                        string er = "Error Count Mail : " + "; start : " + start.ToString() + "; limit : " + (start + 200).ToString() + "; Error : ";
                        bool fg = LogDll.WriteErrorLog(er);

                        return 0;
                    }

                    using (JsonDocument doc = JsonDocument.Parse(jsonResponse))
                    {
                        var messageArray = doc.RootElement.GetProperty("data").EnumerateArray();
                        // The elements are counted by enumerating them, and x is reset for each
                        // page.
                        x = 0;
                        foreach (var tempMessage in messageArray)
                        {
                            x = x + 1;
                        }
                        total = total + x;
                        // A short page ends the loop: for 450 messages, the pages return 200, 200
                        // and 50, start goes 1, 201, 401, and the total is 450; for exactly 400, a
                        // third request returns 0 items and ends it.
                        if (x < limit)
                            break;
                        else
                            start = start + x;
                    }
                }

                return total;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and returned as 0, the same value as an empty folder.
                string errorMessage = string.Format("Error: {0}", ex);
                LogDll.WriteErrorLog("Exception: " + errorMessage + " Failed to fetch Count Mail.");
                return 0;
            }
        }




    }
}

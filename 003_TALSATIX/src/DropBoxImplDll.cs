/*
 * Signs the app in to Dropbox and uploads saved backup files there through plain HTTP calls.
 * GetDropBoxAuth runs the authorization-code sign-in once and keeps the access token in
 * ConstantsDll.DAccessCode and in TokenFile. StartDropBoxSaving reloads that file when the token
 * is still "none", then uploads file by file, creating each folder on first use through
 * CreateFolder. All calls go through Send, which blocks on the shared HttpClient and turns any
 * non-success answer into an HttpRequestException carrying the status code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using AppKit;

namespace MacMBoxExport
{
    // Dropbox destination (saving type 20): own code over Dropbox's HTTP API v2 with HttpClient (OAuth 2 code
    // flow, folder create, file upload); no Dropbox package.
    public static class DropBoxImplDll
    {
        private const string AppKey = "exampledropboxappkey";             // made-up app key
        private const string AppSecret = "example-dropbox-app-secret";    // made-up app secret
        private const string RedirectUri = "http://127.0.0.1:53682/";     // where the sign-in page sends the code
        /// <summary>
        /// This client is shared by every call, and each request, including a whole file upload
        /// sent as one body, may run for up to ten minutes.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };

        // ~/TalsaTix/TalsaTix Email Backup/DropboxToken.txt, as SaveDropboxToken/LoadDropboxToken name it.
        private static string TokenFile
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + ConstantsDll.DTokFile;
            }
        }

        // Authenticate button: opens Dropbox's sign-in page, takes the code it sends back to the loopback address
        // and exchanges it for the access token (ConstantsDll.DAccessCode, also kept in the token file).
        public static bool GetDropBoxAuth()
        {
            try
            {
                using (var listener = new HttpListener())
                {
                    // The listener starts before the browser opens, so the redirect that carries
                    // the code cannot arrive while nothing is listening.
                    listener.Prefixes.Add(RedirectUri);
                    listener.Start();
                    Process.Start(ConstantsDll.brp, "https://www.dropbox.com/oauth2/authorize?client_id=" + AppKey
                        + "&response_type=code&token_access_type=offline&redirect_uri=" + Uri.EscapeDataString(RedirectUri));

                    // This blocks the calling thread for up to one minute; no answer in that time
                    // ends in the catch below with a warning and false.
                    var wait = listener.GetContextAsync();
                    if (!wait.Wait(TimeSpan.FromMinutes(1)))
                    {
                        throw new TimeoutException("The Dropbox sign-in page did not answer.");
                    }
                    HttpListenerContext context = wait.Result;
                    string code = context.Request.QueryString["code"];
                    // The browser gets this page whether or not a code came back, before any error
                    // is raised.
                    byte[] page = Encoding.UTF8.GetBytes("<html><body>You can close this page and return to " + ConstantsDll.PRODUCTNAMEDIR + ".</body></html>");
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                    if (string.IsNullOrEmpty(code))
                    {
                        throw new InvalidOperationException("Dropbox sign-in: " + context.Request.QueryString["error_description"]);
                    }

                    var form = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        { "code", code },
                        { "grant_type", "authorization_code" },
                        { "client_id", AppKey },
                        { "client_secret", AppSecret },
                        { "redirect_uri", RedirectUri }
                    });
                    // The call is unsigned because the app key and secret travel in the form
                    // itself; only access_token is read from the answer.
                    string body = Send(new HttpRequestMessage(HttpMethod.Post, "https://api.dropboxapi.com/oauth2/token") { Content = form }, false);
                    ConstantsDll.DAccessCode = JsonDocument.Parse(body).RootElement.GetProperty("access_token").GetString();
                }
                // This is reached only after a token was obtained, and the folder chain is created
                // so the write cannot fail on a first run.
                Directory.CreateDirectory(Path.GetDirectoryName(TokenFile));
                File.WriteAllText(TokenFile, ConstantsDll.DAccessCode);
                return true;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in DBI.GDA.001");
                new NSAlert { AlertStyle = NSAlertStyle.Warning, MessageText = ConstantsDll.SEVENNINE, InformativeText = ConstantsDll.TENFOURTEEN }.RunModal();
                return false;
            }
        }

        // Uploads the saved files to /<product>/<saving folder>/... in Dropbox: while saving (iLastUpload 0) the
        // files the worker listed in lUploadFiles, at the end (iLastUpload 1) every file under PathForDropBox.
        // An uploaded file is removed here; one that failed stays where it is.
        public static bool StartDropBoxSaving()
        {
            bool allUploaded = true;
            try
            {
                // When the in-memory token still reads "none", the token that GetDropBoxAuth saved
                // in an earlier run is used instead.
                if (ConstantsDll.DAccessCode == "none" && File.Exists(TokenFile))
                {
                    ConstantsDll.DAccessCode = File.ReadAllText(TokenFile).Trim();
                }
                string[] files = ConstantsDll.iLastUpload == 0 ? ConstantsDll.lUploadFiles.ToArray()
                    : Directory.GetFiles(ConstantsDll.PathForDropBox, ConstantsDll.FOURSEVEN, SearchOption.AllDirectories);
                // The root is the parent of the saving folder, so the uploaded path keeps that
                // folder's own name; trimming the trailing separator first stops GetDirectoryName
                // from returning the saving folder itself. Example: PathForDropBox
                // /Users/u/Backup/Run/ gives root /Users/u/Backup, and
                // /Users/u/Backup/Run/Inbox/1.eml uploads as /<PRODUCTROOTDIR>/Run/Inbox/1.eml.
                string root = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(ConstantsDll.PathForDropBox));
                // This set holds the folders already created during this call, so each folder is
                // requested once however many files it holds.
                var folders = new HashSet<string>();

                foreach (string file in files)
                {
                    // A listed file that no longer exists is skipped and not counted for progress.
                    if (!File.Exists(file))
                    {
                        continue;
                    }
                    // The counter moves before the upload, so a file whose upload fails still
                    // advances the progress.
                    ConstantsDll.iFileIndexForProgress = ConstantsDll.iFileIndexForProgress + 1;
                    string path = "/" + ConstantsDll.PRODUCTROOTDIR + "/" + Path.GetRelativePath(root, file).Replace('\\', '/');
                    try
                    {
                        string folder = path.Substring(0, path.LastIndexOf('/'));
                        if (folders.Add(folder))
                        {
                            CreateFolder(folder);
                        }
                        var upload = new HttpRequestMessage(HttpMethod.Post, "https://content.dropboxapi.com/2/files/upload")
                        {
                            Content = new ByteArrayContent(File.ReadAllBytes(file))
                        };
                        upload.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        // With mode add and autorename, a name already taken in Dropbox gets a new
                        // name rather than being overwritten.
                        upload.Headers.TryAddWithoutValidation("Dropbox-API-Arg", JsonSerializer.Serialize(new { path = path, mode = "add", autorename = true, mute = false }));
                        Send(upload, true);
                        // The file is deleted only after Send returned, since Send throws on any
                        // failed upload; a failed file stays, makes the result false, and the loop
                        // goes on.
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in DBI.SDS.001 (" + file + ")");
                        allUploaded = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside a single upload, such as listing a missing PathForDropBox, end
                // the whole pass with false.
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in DBI.SDS.002");
                allUploaded = false;
            }
            return allUploaded;
        }

        // files/create_folder_v2; a folder that is already there (409 path/conflict) is fine.
        private static void CreateFolder(string folder)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "https://api.dropboxapi.com/2/files/create_folder_v2")
            {
                Content = new StringContent(JsonSerializer.Serialize(new { path = folder, autorename = false }), Encoding.UTF8, "application/json")
            };
            try
            {
                Send(request, true);
            }
            catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
            {
            }
        }

        // Sends a Dropbox API call (signed: with the access token) and returns the answer's body.
        private static string Send(HttpRequestMessage request, bool signed)
        {
            if (signed)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ConstantsDll.DAccessCode);
            }
            using (HttpResponseMessage response = http.SendAsync(request).GetAwaiter().GetResult())
            {
                // The body is read before the status check so the exception text carries Dropbox's
                // error answer.
                string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    // The status code goes into the exception so callers such as CreateFolder can
                    // filter on it.
                    throw new HttpRequestException("Dropbox " + request.RequestUri.AbsolutePath + ": " + (int)response.StatusCode + " " + body, null, response.StatusCode);
                }
                return body;
            }
        }
    }
}

using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Azure.Identity;
using Microsoft.Graph;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        // Office 365 ADMIN source: the folders the admin selected in the users' trees (each folder carries its
        // user's id in inputListFidAd), saved by the user source's workers: bkThreadTab4Next_DoWorkSOTO for an
        // Office 365 / Outlook.com / Hotmail destination, bkThreadTab4Next_DoWorkSO for every other saving type.
        // Those read "me" (GetMailFromFolders, GetMessageContent, contacts, calendars), which an app-only sign-in
        // does not have: for the run, ConstantsDll.graphClient is an app-only client of the admin's tenant whose
        // "me" requests go to users/{id} of the folder being saved (the URLs the ...Admin readers use).
        private void bkThreadTab4Next_DoWorkSourceOffice365(object sender, DoWorkEventArgs eArgs)
        {
            // The caller's client is kept so the finally block can put it back; only for this run
            // is the shared ConstantsDll.graphClient the app-only admin client.
            Microsoft.Graph.GraphServiceClient adminClient = ConstantsDll.graphClient;
            try
            {
                var handlers = GraphClientFactory.CreateDefaultHandlers();
                // Inserted at position 0 so the URL is rewritten before any default handler sees
                // the request. iForIndex is read on every send, so each request follows the folder
                // being saved; past the end of inputListFidAd the id is null and "me" is left as
                // it is.
                handlers.Insert(0, new FolderUserHandler(() => iForIndex < Constants.class1Obj.inputListFidAd.Count ? Constants.class1Obj.inputListFidAd[iForIndex] : null));
                HttpClient httpClient = GraphClientFactory.Create(handlers);
                // Raised from HttpClient's 100-second default.
                httpClient.Timeout = TimeSpan.FromMinutes(10);
                ConstantsDll.graphClient = new Microsoft.Graph.GraphServiceClient(httpClient,
                    new ClientSecretCredential(ConstantsDll.AdminTenantID, ConstantsDll.DCADM, ConstantsDll.TCADM));

                if (iExportType == 16 || iExportType == 17 || iExportType == 23)
                {
                    bkThreadTab4Next_DoWorkSOTO(sender, eArgs);
                }
                else
                {
                    bkThreadTab4Next_DoWorkSO(sender, eArgs);
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.SO365.001");
                BeginInvokeOnMainThread(() =>
                {
                    EnableStartBackupButton();
                });
            }
            finally
            {
                // Runs on success and on failure, so later runs get the caller's client back.
                ConstantsDll.graphClient = adminClient;
            }
        }

        // Turns .../v1.0/me/... into .../v1.0/users/{id}/... for the user the folder being saved belongs to.
        private sealed class FolderUserHandler : DelegatingHandler
        {
            private readonly Func<string> userId;

            public FolderUserHandler(Func<string> userId)
            {
                this.userId = userId;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                string url = request.RequestUri.AbsoluteUri;
                string user = userId();
                int at = url.IndexOf("/v1.0/me", StringComparison.Ordinal);
                int end = at + 8;
                // The next character must be the end, '/' or '?', so a segment that only starts
                // with "me" is left alone. The length test comes first so url[end] is never read
                // past the end, and a missing match (-1) fails at > 0.
                if (!string.IsNullOrEmpty(user) && at > 0 && (url.Length == end || url[end] == '/' || url[end] == '?'))
                {
                    // Escaped so the id stays one path segment.
                    request.RequestUri = new Uri(url.Substring(0, at) + "/v1.0/users/" + Uri.EscapeDataString(user) + url.Substring(end));
                }
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}

/*
 * Signs in to the selected mail source and drives the move from the login tab to the folder tab,
 * for one account or for a batch of accounts. IMAPLogin is the hub: depending on selectedSource it
 * runs a Microsoft identity interactive login (Tab1ELogin1), a browser-based admin consent flow
 * that polls Safari tab URLs and then runs a helper process, an Exchange, Zoho or Gmail OAuth
 * login, or a MailBee IMAP login with a fallback. BatchMode_Thread calls IMAPLogin once per
 * flagged batch entry on a background worker, and builds one tree node per account that logs in.
 * UI changes from that thread go through BeginInvokeOnMainThread, while IMAPLogin itself blocks
 * with Thread.Sleep polling, so it must not run on the main thread.
 */
using System;
using System.Linq;
using Foundation;
using System.Diagnostics;
using Process = System.Diagnostics.Process;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Security;
using AppKit;
using System.Data;
using MailBee.ImapMail;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Web;
using Google.Apis.Auth.OAuth2;
using Aspose.Email.Storage.Pst;
using Aspose.Email;
using Microsoft.Identity.Client;
using Microsoft.Graph;
using Microsoft.Graph.Me.SendMail;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.MailFolders.Item.ChildFolders;


namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Puts tab 2 into its busy state and then switches to it. Both start-backup buttons stay
        /// disabled until the analysis finishes. When the source is an admin source with exactly
        /// one admin count, the export type combo is forced to item 0 and PopupExportTypeClick is
        /// invoked so that its effects apply. The combo and destination controls are then locked,
        /// because users are being analysed rather than folders. In every other case those controls
        /// are re-enabled.
        /// </summary>
        public void ChangeTab1ToTab2Status()
        {
            UnHideTab2TreeStatusUI();
            Tab2WaitCursor.Hidden = false;
            Tab2WaitCursor.StartAnimation(this);
    
            Tab2StartBackup.Enabled = false;
            Tab3StartBackup.Enabled = false;
    
            if(IsAdminUserSource() && iOfficeAdminCount == 1)
            {
                Tab2WaitMessage2.StringValue = "Analysing users. Please wait...";
                Tab2Combo.Enabled = false;
                DestPathField.Enabled = false;
                Tab2Box1DestPathBrowseBT.Enabled = false;
                Tab2Box1DestPathText.Enabled = false;
                Tab2Combo.SelectItem(0);
                PopupExportTypeClick(this);
            }
            else
            {
                Tab2WaitMessage2.StringValue = "Analysing folders. Please wait...";
                Tab2Combo.Enabled = true;
                DestPathField.Enabled = true;
                Tab2Box1DestPathBrowseBT.Enabled = true;
                Tab2Box1DestPathText.Enabled = true;
            }
            
            Tab2WaitMessage.StringValue = "";
            Tab2StopButton.Enabled = true;
    
            // Index 1 is the second tab; CallTab2 and CallTab2WithoutLogin select the same item.
            NSTabViewItem obj = TabView.Item(1);
            TabView.Select(obj);
        }
        /// <summary>
        /// Used after a login that succeeded: it swaps the left panes, shows the tree status UI and
        /// starts the backup scan through StartEmailBackupClick before it shows tab 2.
        /// </summary>
        public void CallTab2()
        {
            Tab2LeftPane.Hidden = true;
            Tab1LeftPane.Hidden = false;
            UnHideTab2TreeStatusUI();
            StartEmailBackupClick(this);
    
            NSTabViewItem obj = TabView.Item(1);
            TabView.Select(obj);
        }
        /// <summary>
        /// Shows tab 2 with no scan running. The wait cursor is made visible but its animation is
        /// stopped, and the stop button is disabled because there is nothing to stop.
        /// </summary>
        public void CallTab2WithoutLogin()
        {
            Tab2LeftPane.Hidden = true;
            Tab1LeftPane.Hidden = false;
            Tab2WaitCursor.Hidden = false;
            Tab2WaitCursor.StopAnimation(this);
    
            Tab2StopButton.Enabled = false;
            
            HideTab2TreeStatusUI();
    
            NSTabViewItem obj = TabView.Item(1);
            TabView.Select(obj);
        }
        /// <summary>
        /// Certificate callback in the RemoteCertificateValidationCallback shape. It accepts a
        /// server certificate only when the TLS stack reported no policy errors; a name mismatch or
        /// chain error returns false.
        /// </summary>
        private static bool RemoteCertificateValidationHandler(object sender,
        System.Security.Cryptography.X509Certificates.X509Certificate certificate,
        System.Security.Cryptography.X509Certificates.X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Runs an interactive Microsoft identity login for Tab1SourceEmail and then checks the
        /// token with a Graph call. It returns ZEDL only when the mail folder query succeeds. Login
        /// failures, including the user cancelling, return 1, and a failure after sign-in returns
        /// er3. It writes results into the shared ConstantsDll fields (result, accounts,
        /// graphClient), which IMAPLogin reads after awaiting this task.
        /// </summary>
        public async Task<int> Tab1ELogin1()
        {
            if(selectedSource == ConstantsDll.MH && ConstantsDll.bisAlreadySignedIn == true)
            {
                // if signed in, logout. otherwise, login will be silent.
                try
                {
                    // Only the first cached account is removed. Any error during removal is
                    // swallowed, and the sign-in flag is still cleared.
                    var accounts = await ConstantsDll.clientApp.GetAccountsAsync();
                    IAccount firstAccount = accounts.FirstOrDefault();
                    if(firstAccount != null)
                    {
                        await ConstantsDll.clientApp.RemoveAsync(firstAccount);
                    }
                    ConstantsDll.bisAlreadySignedIn = false;
                }catch(Exception e1)
                {}
            }
            try
            {
                // Tab1SourceEmail is passed as the login hint, which pre-fills the account on the
                // sign-in page. A successful token sets bisAlreadySignedIn, and the MH branch
                // above uses that flag to remove the account on the next call.
                ConstantsDll.result = await ConstantsDll.clientApp.AcquireTokenInteractive(ConstantsDll.scopes).WithLoginHint(Tab1SourceEmail).ExecuteAsync();
                ConstantsDll.iAsyncThreadRet = ConstantsDll.ZEDL;
                ConstantsDll.bisAlreadySignedIn = true;
                await WebApiCallAwaitAPI1ConnectOA1_Graph();

            }
            catch (MsalClientException e)
            {
                String sErrorCode,sMessage;
                sErrorCode = e.ErrorCode.ToString();
                sMessage = e.Message.ToString();

                // A cancelled login and any other client error both return 1. Only errors other
                // than a cancel are logged.
                if(sErrorCode == "authentication_canceled")
                {
                    return 1;
                }
                LogDll.WriteErrorLog(" "+sErrorCode+" "+sMessage+" in VC.Tab1ELogin1.003");
                return 1;
            }
            catch (Exception e1) 
            {
                String sError;
                sError = string.Format(ConstantsDll.TWELVE, e1);
                LogDll.WriteErrorLog(" "+sError + " in VC.Tab1ELogin1.001");

                return 1;
            }
            // Update accounts variable
            try
            {
                // Rebuilds the Graph client from the first cached account after sign-in. The
                // client is built on a DeviceCodeAuthProvider that wraps the same client app and
                // scopes.
                ConstantsDll.accounts = await ConstantsDll.clientApp.GetAccountsAsync();
                ConstantsDll.firstAccount = ConstantsDll.accounts.FirstOrDefault();
                ConstantsDll.authProvider = new DeviceCodeAuthProvider(ConstantsDll.clientApp, ConstantsDll.scopes, ConstantsDll.firstAccount);
                ConstantsDll.graphClient = new GraphServiceClient(ConstantsDll.authProvider);

                // A lightweight probe: it lists only the displayName and id of the mail folders to
                // prove that the token works for mail before success is reported.
                await ConstantsDll.graphClient.Me.MailFolders.GetAsync((requestConfiguration) =>
                {
                    requestConfiguration.QueryParameters.Select = new string[] { "displayName", "id" };
                });
                return ConstantsDll.ZEDL;
            }
            catch (Exception e1) 
            {
                String sError,sEmail;
                sError = string.Format(ConstantsDll.TWELVE, e1);
                // The format string has no placeholder, so the exception is not included and the
                // logged text is the literal code.
                sEmail = string.Format("V1.er.0003", e1);
                LogDll.WriteErrorLog(" "+sError + " in VC.Tab1ELogin1.002");
                LogDll.WriteErrorLog(" "+sEmail);
                return ConstantsDll.er3;
            }
        }
        /// <summary>
        /// Pages through the tenant's users through Graph, 100 per request, blocking on each call
        /// with .Result. Each page reads user.Mail, and the loop follows OdataNextLink until a page
        /// has no link or a null Value. An error on a next-page request is logged with the code
        /// FDFT2TO.007, and any other exception is swallowed. The method returns 0 in every case.
        /// </summary>
        public int GetGraphAdminUsers()
        {
            try
            {
                var usersResponse = ConstantsDll.graphClient.Users.GetAsync(config =>
                {
                    config.QueryParameters.Top = 100;
                }).Result;

                while (usersResponse.Value != null)
                {
                    foreach (var user in usersResponse.Value)
                    {
                        try
                        {
                            var email = user.Mail;
                        }
                        catch (Exception ) { }
                    }
                    if (string.IsNullOrEmpty(usersResponse.OdataNextLink))
                        break;

                    try
                    {
                        usersResponse = ConstantsDll.graphClient.Users.WithUrl(usersResponse.OdataNextLink).GetAsync().Result;
                    }
                    catch (Exception e1)
                    {
                        String sError;
                        sError = string.Format(ConstantsDll.TWELVE, e1);
                        LogDll.WriteErrorLog(" "+sError + " in VC.FDFT2TO.007");
                    }
                }
                
            }
            catch (Exception){}
            return 0;
        }
        /// <summary>
        /// Wraps a value in double quotes for a process command line after removing every backslash
        /// and double quote, so the value cannot end the quoted argument early. For example, a"b\c
        /// becomes "abc", and null becomes "".
        /// </summary>
        private static string QuoteProcessArgument(string value)
        {
            return "\"" + (value ?? "").Replace("\\", "").Replace("\"", "") + "\"";
        }
        /// <summary>
        /// Logs in to the current source and returns ZEDL on success. Any other value means
        /// failure, and the FO admin flow uses 2 for consent and tenant errors. The method blocks
        /// with sleeps and waits on tasks, and it sends window raising and host box changes to the
        /// main thread, so callers run it off the UI thread, as BatchMode_Thread does.
        /// </summary>
        public int IMAPLogin()
        {
            if (IsGmailAdminSource())
            {
                return GmailAdminLogin();
            }
    
            ProcessStartInfo psi;
            string output;
            string sError;
            int auth_falg=0;
            string arg = "";
            Process swift;
            int iRet;
        
            if ( selectedSource == ConstantsDll.FO)
            {
                // Admin consent flow. It opens a browser URL that carries both emails, runs a
                // script process, watches Safari's tab URLs for the consent result, runs a helper
                // to get the tenant ID, and then logs in as admin with that tenant.
                if(bIAmAdminFlagS)
                {
                    ConstantsDll.AdminSignedInEmail = "";
                    psi = new ProcessStartInfo(ConstantsDll.brp);
                    arg = ConstantsDll.adu;
                    // Both emails are URL-escaped and null is treated as empty, so characters such
                    // as & or + cannot break the query string.
                    arg = arg + "?email="+Uri.EscapeDataString(ConstantsDll.strEmailG ?? "")+"&email2="+Uri.EscapeDataString(Tab1SourceEmail ?? "");
                    psi.Arguments = arg;

                    try
                    {
                        Process.Start("open", ConstantsDll.brw+" "+arg);
                    }
                    catch (Exception exc)
                    {
                        sError = string.Format(ConstantsDll.TWELVE, exc);
                        LogDll.WriteErrorLog(" "+sError + " in DL.IL.001");
                    }

                    try
                    {
                        // Runs ConstantsDll.appsctnm with -e and the appsct script text. Its
                        // output is redirected but never read.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = ConstantsDll.appsctnm,
                            Arguments = "-e '"+ConstantsDll.appsct+"'",
                            RedirectStandardOutput = true,
                            UseShellExecute = false
                        });
                    }
                    catch (Exception exc)
                    {
                        sError = string.Format(ConstantsDll.TWELVE, exc);
                        LogDll.WriteErrorLog(" "+sError + " in DL.IL.002");
                    }

                    // auth_falg states in this loop: 1 keeps polling (no tabs, or a url1/url2 page
                    // still open), 2 means url3 was seen and consent succeeded, 4 means url4 was
                    // seen, and 3 means a timeout. Any value other than 1 ends the while loop.
                    // Polls happen every 500 ms and are capped at 100, which gives about 50
                    // seconds. For example, if the tab stays on a url1 page for all 100 polls, the
                    // flag becomes 3 and the method returns 2.
                    try
                    {
                        auth_falg = 1;
                        int loop_counter = 0;
                        while(auth_falg == 1)
                        {
                            if(loop_counter >= 100)
                            {
                                auth_falg = 3;
                                break;
                            }
                            auth_falg = 0;
                            // A null result is treated like an empty tab list: it is logged and
                            // the loop keeps polling instead of failing.
                            string[] safariUrls = Constants.class1Obj.GetSafariTabUrls1();
                            if(safariUrls == null)
                            {
                                LogDll.WriteErrorLog("GetSafariTabUrls1 return null");
                                auth_falg = 1;
                                safariUrls = new string[0];
                            }

                            if( safariUrls.Count() <= 0)
                            {
                                LogDll.WriteErrorLog("GetSafariTabUrls1 return 0 urls");
                                auth_falg = 1;
                            }

                            foreach(string URL in safariUrls)
                            {
                                if(URL.IndexOf(ConstantsDll.url1,0) != -1)
                                    auth_falg = 1;
                                if(URL.IndexOf(ConstantsDll.url2, 0) != -1)
                                    auth_falg = 1;
                                // A url3 match ends the scan for this poll even if later tabs
                                // would match. The signed-in admin email is taken from the URL
                                // only when it is non-empty; otherwise the earlier empty value is
                                // kept.
                                if(URL.IndexOf(ConstantsDll.url3, 0) != -1)
                                {
                                    string possibleEmail = SignedInAdminFromUrl(URL);
                                    if (possibleEmail.Length > 0)
                                    {
                                        ConstantsDll.AdminSignedInEmail = possibleEmail;
                                    }
                                    auth_falg = 2;
                                    break;                                    
                                }
                                if(URL.IndexOf(ConstantsDll.url4, 0) != -1)
                                {
                                    auth_falg = 4;
                                    break;                                    
                                }
                            }
                            if(auth_falg == 2)
                            {
                                LogDll.WriteErrorLog("Auth success");
                                break;
                            }

                            Thread.Sleep(500);
                            loop_counter++;
                        } 

                        // The window is raised after polling whatever the outcome, because the
                        // browser had the focus during consent.
                        this.BeginInvokeOnMainThread(new System.Action(() =>
                        {
                            BringWindowFront();
                        }));

                        if(auth_falg != 2)
                        {
                            LogDll.WriteErrorLog("Auth failed 001");
                            return 2;
                        }
                    }
                    catch (Exception exc)
                    {
                        sError = string.Format(ConstantsDll.TWELVE, exc);
                        LogDll.WriteErrorLog(" "+sError + " in DL.IL.003");
                        return 2;
                    }
                
                    try
                    {
                        // Runs the helper with the two quoted emails between apn and grp. Standard
                        // output is read to the end before WaitForExit, so a full pipe buffer
                        // cannot block the child while the parent waits.
                        swift = new Process();
                        swift.StartInfo.FileName = ConstantsDll.efl;
                        swift.StartInfo.Arguments = ConstantsDll.apn + " " + QuoteProcessArgument(ConstantsDll.strEmailG)+ " "+QuoteProcessArgument(Tab1SourceEmail) + " " + ConstantsDll.grp;
                        LogDll.WriteErrorLog("Arg: " + swift.StartInfo.Arguments);
                        swift.StartInfo.UseShellExecute = false;
                        swift.StartInfo.RedirectStandardOutput = true;
                        swift.Start();
                        output = swift.StandardOutput.ReadToEnd();
                        output = output.Trim();
                        swift.WaitForExit();
                        // Any occurrence of Error in the output counts as failure, even inside
                        // otherwise valid text.
                        if(output.IndexOf("Error",0) != -1)
                        {
                            LogDll.WriteErrorLog("service one");
                            LogDll.WriteErrorLog("service output: "+output);
                            return 2;
                        }
                        else
                        {
                            LogDll.WriteErrorLog("TID found");
                        }
                        
                        // Output has the form tenant|admin. For example, t1|a@b gives
                        // AdminTenantID t1 and AdminSignedInEmail a@b. The admin part is kept only
                        // when it has an @ after its first character. A leading | (index 0) is not
                        // split, so the whole string becomes the tenant ID.
                        int index1 = output.IndexOf('|');
                        if (index1 > 0)
                        {
                            string signedInAdmin = output.Substring(index1 + 1).Trim();
                            if (signedInAdmin.IndexOf('@') > 0)
                            {
                                ConstantsDll.AdminSignedInEmail = signedInAdmin;
                            }
                            output = output.Substring(0, index1).Trim();
                        }
                        ConstantsDll.AdminTenantID = output;

                    }
                    catch (Exception exc)
                    {
                        sError = string.Format(ConstantsDll.TWELVE, exc);
                        LogDll.WriteErrorLog(" "+sError + " in DL.IL.004");
                        return 2;
                    }

                    try
                    {
                        // The admin login runs on the thread pool. The poll waits at most 50 × 100
                        // ms while iAsyncThreadRet still equals ZEDL, but task_process.Result then
                        // blocks until the task really finishes. An empty tenant ID is only
                        // logged.
                        if(ConstantsDll.AdminTenantID.Length > 0)
                        {
                            ConstantsDll.iAsyncThreadRet = ConstantsDll.ZEDL;
                            Task<int> task_process = Task.Run(() => Constants.class1Obj.Tab1ELogin1Admin());
                            int flg = 0;
                            while(ConstantsDll.iAsyncThreadRet == ConstantsDll.ZEDL)
                            {
                                if(flg >= 50)
                                    break;
                                System.Threading.Thread.Sleep(100);
                                flg++;
                            }
                            if(task_process.Result != ConstantsDll.ZEDL)
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            LogDll.WriteErrorLog("TID not found");
                        }
                    }
                    catch(Exception exc) 
                    {
                        sError = string.Format(ConstantsDll.TWELVE, exc);
                        LogDll.WriteErrorLog(" "+sError + " in DL.IL.005");
                        return 1;
                    }
                    return 0;
                }
                else
                {
                    // Non-admin FO login. It runs the async Tab1ELogin1 on the thread pool and
                    // sleeps in 100 ms steps. Tab1ELogin1 itself stores ZEDL in iAsyncThreadRet,
                    // so in practice the wait ends when the task completes.
                    ConstantsDll.iAsyncThreadRet = ConstantsDll.ZEDL;
                    Task<int> task_process = Task.Run(() => Tab1ELogin1());
                    while(ConstantsDll.iAsyncThreadRet == ConstantsDll.ZEDL && !task_process.IsCompleted)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    this.BeginInvokeOnMainThread(new System.Action(() =>
                    {
                        BringWindowFront();
                    }));

                    if(task_process.Result != ConstantsDll.ZEDL)
                    {
                        return 1;
                    }
                    else
                    {
                        // Success needs both a ZEDL return and a cached token with an access
                        // token. Only then is the shared Graph object created for the export.
                        if(ConstantsDll.result != null && ConstantsDll.result.AccessToken != null)
                        {
                            Constants.class1Obj.CreateMSGraphObj();
                            return ConstantsDll.ZEDL;
                        }
                        return 1;
                    }
                }
            
            }
            else if (selectedSource == ConstantsDll.UO || selectedSource == ConstantsDll.MH)
            {
                // Same wait-and-check sequence as the non-admin FO branch, shared by the UO and MH
                // sources.
                ConstantsDll.iAsyncThreadRet = ConstantsDll.ZEDL;
                Task<int> task_process = Task.Run(() => Tab1ELogin1());
                while(ConstantsDll.iAsyncThreadRet == ConstantsDll.ZEDL && !task_process.IsCompleted)
                {
                    System.Threading.Thread.Sleep(100);
                }

                this.BeginInvokeOnMainThread(new System.Action(() =>
                {
                    BringWindowFront();
                }));

                if(task_process.Result != ConstantsDll.ZEDL)
                {
                    return 1;
                }
                else
                {
                    if(ConstantsDll.result != null && ConstantsDll.result.AccessToken != null)
                    {
                        Constants.class1Obj.CreateMSGraphObj();
                        return ConstantsDll.ZEDL;
                    }
                    return 1;
                }
            }
            else if(selectedSource == ConstantsDll.NINETEEN || selectedSource == ConstantsDll.TWENTY)
            {
                if (ExchangeSourceLogin() != ConstantsDll.ZEDL)
                    return 1;
                return 0;
            }
            else if(selectedSource == "Zoho Mail")
            {
                // ZLType is set before ZAuth runs. The ZATD value is copied into ZAT whether or
                // not the login succeeded, and the window is raised on both paths.
                ConstantsDll.ZLType = "0";
                iRet = Constants.class1Obj.ZAuth();
                ConstantsDll.ZAT = ConstantsDll.ZATD;
                if (iRet != ConstantsDll.ZEDL)
                {
                    this.BeginInvokeOnMainThread(new System.Action(() =>
                    {
                        BringWindowFront();
                    }));
                    return 1;
                }
                else
                {
                    this.BeginInvokeOnMainThread(new System.Action(() =>
                    {
                        BringWindowFront();
                    }));
                    return ConstantsDll.ZEDL;
                }
            }
            // Gmail OAuth
            else if (gmailOAuthSourceSelected)
            {
                // An existing Gmail OAuth session is reused. Sign-in is attempted only when there
                // is none, and the API connection step runs in both cases.
                if (!GmailOAuthSource.IsSignedIn)
                {
                    if (LoginGmailOAuthSource() != ConstantsDll.ZEDL)
                        return 1;
                }
                return ConnectGmailApiSourceAfterSignIn();
            }
            else
            {  
                // Generic IMAP login through the MailBee object, which is passed by ref so the
                // connected client stays in objMailBee. Any return other than 1 counts as success
                // and sets iLibFlag to 1.
                iRet = Constants.class1Obj.Tab1NextThread_LoginForLib1(ref objMailBee,Tab1SourceEmail,Tab1SourcePass,Tab1SourceHost,Tab1SourcePort,selectedSource);
                if(iRet != 1)
                {
                    iLibFlag = 1;
                    return ConstantsDll.ZEDL;
                }
                else
                {
                    // BlueHost is not retried. The host box is enabled on the main thread so the
                    // user can enter server details, and the login reports failure.
                    if(selectedSource == "BlueHost") // bluehost
                    {
                        bEnableHost = true;
                        ConstantsDll.bEnableHostG = true;
                        this.BeginInvokeOnMainThread(new System.Action(() =>
                        {
                            EnableHostBox();
                        }));
                        return 1;
                    }
                    else
                    {
                        // Fallback login for other hosts. If it succeeds, iLibFlag is set to 2,
                        // which records that the second login path was used.
                        auth_falg = Tab1NextThread_Login();
                        if(auth_falg == 1)
                        {
                            return 1;
                        }
                        else
                        {
                            iLibFlag = 2;
                            return ConstantsDll.ZEDL;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears the admin label and hides every admin CSV control.
        /// </summary>
        public void adminCtrl()
        {
            AdminLabel.StringValue = "";
            AdminCsv.Hidden = true;
            AdminCsvL1.Hidden = true;
            AdminCsvL2.Hidden = true;
            AdminCSVHelp.Hidden = true;
        }
        /// <summary>
        /// Background worker body for batch export. It resets the tree root to the selected source,
        /// prepares host and port once, then walks the batch lists by index. BatchModeFlagList and
        /// BatchModePassList must be at least as long as BatchModeEmailList. Unflagged entries are
        /// skipped, and failed logins are recorded and skipped. Each account that logs in adds one
        /// child node and fills its folder tree. Tab2StopFlag is checked before and after each
        /// account.
        /// </summary>
        private void BatchMode_Thread(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            nodeTree.NodeList.Clear();
            nodeTree.Name = selectedSource;
            nodeTree.FullName = selectedSource;

            Tab1LoginProcBatchMode();
            _batchListFailed.Clear();
    
            for(int i=ConstantsDll.ZEDL;i<ConstantsDll.BatchModeEmailList.Count;i++)
            {
                // Each iteration first asks the main thread to reset the progress and status UI,
                // so every account starts from "Connecting".
                this.BeginInvokeOnMainThread(new System.Action(() =>
                {
                    updateGUI();
                }));
                iTab1SourceConnectionStatus = false;
                if(Tab2StopFlag == 1)
                {
                    break;
                }
                // The email and password from the current entry replace the single-account fields,
                // because IMAPLogin reads its credentials from Tab1SourceEmail and Tab1SourcePass.
                if (ConstantsDll.BatchModeFlagList[i])
                {
                    Tab1SourceEmail = ConstantsDll.BatchModeEmailList[i];
                    Tab1SourcePass = ConstantsDll.BatchModePassList[i];
                    if (IMAPLogin() != ConstantsDll.ZEDL)
                    {
                        LogDll.WriteLog("Login failed for email id: " + Tab1SourceEmail);
                        BatchListFailed(Tab1SourceEmail);
                        this.BeginInvokeOnMainThread(new System.Action(() =>
                        {
                            ChangeTab1StatusTextFailed();
                        }));

                        this.BeginInvokeOnMainThread(new System.Action(() =>
                        {
                            StopTab1ProgressBar();
                        }));
                        continue;
                    }
                    // Clears stop requests after login succeeds, so the check after the tree fill
                    // reacts only to a stop raised while this account was being processed.
                    StopFlag = false;
                    Tab2StopFlag = ConstantsDll.ZEDL;
                    this.BeginInvokeOnMainThread(new System.Action(() =>
                    {
                        StopTab1ProgressBar();
                    }));

                    this.BeginInvokeOnMainThread(new System.Action(() =>
                    {
                        ChangeTab1StatusTextSuccess();
                    }));

                    this.BeginInvokeOnMainThread(new System.Action(() =>
                    {
                        ChangeTab1ToTab2Status();
                    }));

                    this.BeginInvokeOnMainThread(new System.Action(() =>
                    {
                        CallTab2();
                    }));

                    // One root-level node per mailbox, using the email as its names and path.
                    // State 2 is set before the node is attached to nodeTree, which
                    // FillDataForTab2TreeBatchMode then fills.
                    Node result = new Node(Tab1SourceEmail, Tab1SourceEmail, Tab1SourceEmail, ConstantsDll.ZEDL, ConstantsDll.ZEDL, 1, ConstantsDll.ZEDL, ConstantsDll.ZEDL, ConstantsDll.ZEDL, Tab1SourceEmail, "", Tab1SourceEmail, 1, "", "");
                    if (result == null)
                    {
                        LogDll.WriteErrorLog("node creation failed.");
                        continue;
                    }
                    result.State = 2;
                    result.Parent = nodeTree;
                    nodeTree.NodeList.Add(result);

                    FillDataForTab2TreeBatchMode(ref result, Tab1SourceEmail);

                    // The MailBee connection is closed after each account so the next login starts
                    // with a fresh client. Errors, for example on a source that never used
                    // MailBee, are ignored.
                    try
                    {
                        objMailBee.Disconnect();
                        objMailBee.Dispose();
                    }
                    catch { }

                    if (Tab2StopFlag == 1)
                    {
                        break;
                    }
                }
            }
            // Runs whether the loop finished or was stopped. It restores the login button and
            // resets the stop flag so that a later run starts clean.
            this.BeginInvokeOnMainThread(new System.Action(() =>
            {
                StopTab1ProgressBar();
            }));

            this.BeginInvokeOnMainThread(new System.Action(() =>
            {
                Tab2UIStatusUpdatePostOLMScan();
            }));

            this.BeginInvokeOnMainThread(new System.Action(() =>
            {
                EnableTab1LoginButton();
            }));

            iTab1SourceConnectionStatus = true;
            Tab2StopFlag = ConstantsDll.ZEDL;
        }
        /// <summary>
        /// Puts tab 1 into its connecting state on the main thread. Resetting
        /// iAdminCSVButtonClickFlagG to ZEDL clears any earlier admin CSV click.
        /// </summary>
        public void updateGUI()
        {
            this.Tab1ProgressBar.StartAnimation((NSObject)this);
            DisableTab1LoginButton();
            iAdminCSVButtonClickFlagG = ConstantsDll.ZEDL;
            Tab1ProgressBar.Hidden = false;
            Tab1ConnectionStatusText.Hidden = false;
            this.Tab1ConnectionStatusText.StringValue = "Connecting. Please wait...";
            this.Tab1ProgressBar.StartAnimation((NSObject)this);
        }
        /// <summary>
        /// Batch setup. It sets the shared batch_mode flag to 1 and has the library resolve
        /// Tab1SourceHost and Tab1SourcePort in place from the source and global host and port
        /// values. It then marks the source as not connected before any account logs in.
        /// </summary>
        public void Tab1LoginProcBatchMode()
        {
            ConstantsDll.batch_mode = 1;
            Constants.class1Obj.Tab1LoginProcBatchModeDll(selectedSource, ref Tab1SourceHost, ref Tab1SourcePort, Tab1SourceEmail, Tab1HostG, Tab1PortG);
            this.BeginInvokeOnMainThread(new System.Action(() =>
            {
                updateGUI();
            }));
        
            iTab1SourceConnectionStatus = false;
            return ; 
        }
    }
}

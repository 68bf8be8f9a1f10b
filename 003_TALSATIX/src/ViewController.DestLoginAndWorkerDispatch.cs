/*
 * Runs the destination-login stage of the export flow and then starts the source-side worker. Each
 * login thread is a BackgroundWorker DoWork handler: it logs in (interactive OAuth token plus EWS
 * client, Exchange, Zoho, or IMAP through MailBee), posts status, progress-bar and button updates
 * to the main thread, calls CallTab4, and on success starts a fresh BackgroundWorker whose handler
 * is chosen from iExportType, selectedSource, ConstantsDll.bBatchModeFlag, bIAmAdminFlagS and
 * UseGmailApiSourceWorker. Login state is shared through instance fields such as Client and
 * credentialsTarget and through the static ConstantsDll and Constants holders. The
 * GetSelectedItems family walks the folder tree recursively and appends values from each selected
 * node to several lists on Constants.class1Obj in the same step.
 */
using System;
using System.Collections.Generic; 
using System.IO;
using System.Linq;
using MailBee.ImapMail; // For IMAP login and downloading MBOX file
using AppKit;
using Foundation;
using System.ComponentModel;
using System.Threading; // For Progress bar
using System.Threading.Tasks;
using Aspose.Email.Clients.Imap;
using System.Net.NetworkInformation;
using System.Text.Json;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Logs in to the destination for export types 16, 17 and 23 by picking an EWS client. It
        /// then hands off to ExchangeLogin when ExchangeSettings classifies iExportType as an
        /// Exchange type. It returns 1 on any exception, otherwise ExchangeLogin's result or
        /// ConstantsDll.ZEDL. Type 16 gets an interactive OAuth token; 17 and 23 use EWSEmail and
        /// EWSPass.
        /// </summary>
        public async Task<int> Tab2EWS_Login()
        {
            try
            {
                // Forces TLS 1.2 unless the current setting, read as an int, equals
                // ConstantsDll.ZEDL. ServicePointManager settings are process-wide, so this
                // affects every later connection made through it, not only this login.
                if ((int)System.Net.ServicePointManager.SecurityProtocol != ConstantsDll.ZEDL)
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                }
                // The handler is added to the process-wide certificate validation callback, so it
                // takes part in certificate checks for later connections too.
                System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateValidationHandler);

                if (iExportType == 16 || iExportType == 17 || iExportType == 23) // To Expage or To Exnew
                {
                    System.Net.NetworkCredential credentials = null;
                    // Only type 16 goes through OAuth; 17 and 23 take the plain credentials branch
                    // below.
                    if (iExportType == 16)
                    {
                        // Builds an MSAL public client from constants for client id, redirect URI
                        // and tenant, with authority validation on. AcquireTokenInteractive shows
                        // a sign-in prompt, and the await resumes only when the user finishes. A
                        // cancelled or failed sign-in throws into the catch below, which returns
                        // 1.
                        Microsoft.Identity.Client.IPublicClientApplication publicClientApp = Microsoft.Identity.Client.PublicClientApplicationBuilder.Create(ConstantsDll.FOSTR)
                        .WithRedirectUri(ConstantsDll.SEVENTEEN)
                        .WithAuthority(Microsoft.Identity.Client.AzureCloudInstance.AzurePublic, ConstantsDll.SIXTEEN, true)
                        .Build();

                        string[] scopes = new string[] { ConstantsDll.EIGHTEEN };

                        // Use this if calling from XAMARIN.Mac
                        var result = await publicClientApp.AcquireTokenInteractive(scopes)
                        .ExecuteAsync();
                        
                        string accessToken = result.AccessToken;

                        // The token goes into the credentialsTarget field, not the local
                        // credentials. For type 16 the local stays null, which is why the loop
                        // below picks credentialsTarget for that type.
                        credentialsTarget = new Aspose.Email.Clients.OAuthNetworkCredential(accessToken);
                        // Keeps the built client application in a field so it outlives this
                        // method.
                        publicClientAppBkpTarget = publicClientApp;
                    }
                    else
                    {
                        // Username and Password to be used only when OAuth is not used
                        credentials = new System.Net.NetworkCredential(EWSEmail, EWSPass);
                    }

                    // makeL runs before the loop, which reads strMailbox from the same object.
                    Constants.class1Obj.makeL();

                    // loop right here
                    for (int i = ConstantsDll.ZEDL; i < Constants.class1Obj.strMailbox.Count; i++)
                    {
                        // Each candidate URL is tried in list order. The first one for which
                        // GetEWSClient returns without throwing is stored in Client and
                        // strOffice365URINameTarget, and the loop stops. Example: with three URLs
                        // where the first throws, the second is used and the third is never tried.
                        // A throwing entry is simply skipped.
                        try
                        {
                            if (iExportType == 16)
                            {
                                Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(Constants.class1Obj.strMailbox[i], credentialsTarget);
                            }
                            else // - NON-OAuth case
                            {
                                Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(Constants.class1Obj.strMailbox[i], credentials);
                            }
                            strOffice365URINameTarget = Constants.class1Obj.strMailbox[i];
                            break;
                        }
                        catch
                        {
                            // Ignore and move to the next entry
                        }
                    }

                    // If every entry threw, Client still holds whatever value it had before this
                    // call.
                    Client.UseSlashAsFolderSeparator = true;
                    // Asks the chosen client for EWSEmail's mailbox info. Wrong credentials or an
                    // unreachable URL surface here as an exception, which the catch turns into a
                    // return of 1.
                    mailboxInfo = Client.GetMailboxInfo(EWSEmail);
                    if (Client == null)
                    {
                        return 1;
                    }
                }
                // Reached for every export type, including after the 16/17/23 block. An Exchange
                // type returns ExchangeLogin's result; any other type falls through and returns
                // ConstantsDll.ZEDL.
                if (ExchangeSettings.IsExchangeExportType(iExportType))
                {
                    return ExchangeLogin();
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the VC.T1NT_L03 tag, and the method reports failure
                // as 1 whatever the state of Client.
                string strEx = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + strEx + " in VC.T1NT_L03");
                if (Client == null)
                {
                    return 1;
                }
                return 1;
            } // catch  
            return ConstantsDll.ZEDL;
        } // Tab2EWS_Login End   
        

        // Start - Zoho Source - First call
        void Tab2_ZohoLoginThread(object sender, DoWorkEventArgs e)
        {
            // DoWork handler, so every UI change is posted to the main thread. ZLType is set
            // before ZAuth is called, and a ZAuth result of 1 means failure.
            ConstantsDll.ZLType = "1";

            int iRet = Constants.class1Obj.ZAuth();
            // Bringing window to front
            this.BeginInvokeOnMainThread(() =>
            {
                // Posted before the result check, so the window comes to the front on both success
                // and failure.
                BringWindowFront();
            });
            //
            if (iRet == 1)
            {
                // Failure path: failure text, stopped progress bar and X button, then return
                // without starting any source worker.
                this.BeginInvokeOnMainThread(() =>
                {
                    ChangeTab2StatusTextFailure();                    
                });
                this.BeginInvokeOnMainThread(() =>
                {
                    StopTab2ProgressBar();
                });
                // Enable x button here
                this.BeginInvokeOnMainThread(() =>
                {
                    ShowXButton();
                });
                return;
            } // if

            // GetAccountsAsync runs on the thread pool while this worker thread blocks on it.
            // GetResult rethrows the task's own exception, not an AggregateException. With no
            // catch in this method, that exception ends the handler and BackgroundWorker keeps it
            // as the completion error.
            List<string> strAccounts = Task.Run(() => Constants.class1Obj.GetAccountsAsync(
           ConstantsDll.ZATD, ConstantsDll.MailDataCenterZD)).GetAwaiter().GetResult();

            // A null or empty account list ends the handler with no status or progress-bar update
            // and no source worker.
            if(strAccounts is null || strAccounts.Count ==0)
            {
                return;
            }

            // Only the first returned account id is used. ZohoDestEmail is copied from
            // ZohoLastAccountEmail after the accounts call, taking whatever that field holds at
            // this point.
            ConstantsDll.acIdD = strAccounts[0];
            ConstantsDll.ZohoDestEmail = ConstantsDll.ZohoLastAccountEmail;

            // The posts run on the main thread in posting order: success text, stop progress bar,
            // Stop title, then CallTab4 to move to the next tab.
            this.BeginInvokeOnMainThread(() =>
            {
                ChangeTab2StatusTextSuccess();
            });

            this.BeginInvokeOnMainThread(() =>
            {
                StopTab2ProgressBar();
            });

            this.BeginInvokeOnMainThread(() =>
            {
                ShowStopButton();
            });

            // Next Setup for Source Login - in Zoho destination Only case
            // -- Need to set a flag to differentiate this Source Login vs Dest Login

            this.BeginInvokeOnMainThread(() =>
            {
                CallTab4();
            });

            // -- START - Source Login here (when selectedSource is Zoho Mail)
            BackgroundWorker bkThread = new BackgroundWorker();

            // A handler is attached only when the source is Zoho Mail. RunWorkerAsync is called
            // either way, and without a DoWork handler the worker does no work and just completes.
            if (selectedSource == "Zoho Mail")
            {
                bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSZTZ);
            }
            bkThread.RunWorkerAsync();

            //// -- END - Source Login here (when MRB - selectedSource is Zoho Mail)

        } // Tab2_ZohoLoginThread End
        // End - Zoho Source - First call
                

        void Tab2_EWSLoginThread(object sender, DoWorkEventArgs e)
        {
            // Starts at 1, the failure code, and only successful branches set it to 0. Any export
            // type other than 16, 17, 22, 23 or 26 is therefore reported as a failed login.
            int iRetLogin = 1;

            Task<int> t12 = null;

            if (iExportType == 16 || iExportType == 17 || iExportType == 23) // 16 is TO_EXPAGE, 17 is TO_EXNEW
            {
                // The shared flag is reset before Tab2EWS_LoginO starts on the thread pool. This
                // worker then polls it every 100 ms until it differs from ZEDL, with no timeout,
                // so it waits as long as the flag is unchanged.
                ConstantsDll.iAsyncThreadRet = ConstantsDll.ZEDL;

                t12 = Task.Run<int>(() => Tab2EWS_LoginO());

                while (ConstantsDll.iAsyncThreadRet == ConstantsDll.ZEDL)
                {
                    Thread.Sleep(100);
                }

                this.BeginInvokeOnMainThread(() =>
                {
                    BringWindowFront();

                });

                // t12.Result blocks until the task itself finishes, which may be after the flag
                // changed. Success needs a result other than 1 and a non-null access token on
                // ConstantsDll.resultTar; only then is CreateMSGraphObjTar called.
                if (t12.Result == 1)
                {
                    iRetLogin = 1;
                }
                else if (ConstantsDll.resultTar.AccessToken is not null)
                {
                    Constants.class1Obj.CreateMSGraphObjTar();
                    iRetLogin = 0;
                }
                else
                {
                    iRetLogin = 1;
                }
            }
            else if (iExportType == 22 || iExportType == 26)
            {
                // For 22 and 26 the login happens only if ExchangeSettings classifies the type as
                // Exchange; otherwise iRetLogin stays 1.
                if (ExchangeSettings.IsExchangeExportType(iExportType))
                {
                    iRetLogin = ExchangeLogin();
                }
            }

            // Failure path: posts failure text, stops the progress bar and shows the X button,
            // then returns without starting a source worker.
            if (iRetLogin == 1) // 1 is failure, 0 is success
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    ChangeTab2StatusTextFailure();

                });
                this.BeginInvokeOnMainThread(() =>
                {
                    StopTab2ProgressBar();
                });
                // Enable x button here
                this.BeginInvokeOnMainThread(() =>
                {
                    ShowXButton();
                });
                return;
            } // if

            // If code flow comes here means destination login is success
            this.BeginInvokeOnMainThread(() =>
            {
                // Success path: the same four main-thread steps as the Zoho thread, in the same
                // order.
                ChangeTab2StatusTextSuccess();
            });

            this.BeginInvokeOnMainThread(() =>
            {
                StopTab2ProgressBar();
            });

            this.BeginInvokeOnMainThread(() =>
            {
                ShowStopButton();
            });

            // first need to switch to next tab
            this.BeginInvokeOnMainThread(() =>
            {
                CallTab4();
            });

            // One source handler is chosen, by iExportType first and selectedSource second. Where
            // a branch attaches nothing, the RunWorkerAsync at the end still runs but does
            // nothing.
            BackgroundWorker bkThread = new BackgroundWorker();
            // if 16 or 17 or 23 then start source login
            if (iExportType == 16)
            {
                // For the FO source, the admin flag picks the Office365 worker and non-admin picks
                // SOTO. In batch mode nothing is attached.
                if (selectedSource == ConstantsDll.FO)
                {
                    if (ConstantsDll.bBatchModeFlag == false)
                    {
                        if(bIAmAdminFlagS== true)
                        {
                            bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceOffice365);
                        }
                        else
                        {
                            bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSOTO);
                        }
                        
                    } // if (ConstantsDll.bBatchModeFlag == false)
                }
                else if (selectedSource == ConstantsDll.NINETEEN || selectedSource == ConstantsDll.TWENTY) // For IMAP EOL or Exchange to EWS LnDx
                {
                    // NINETEEN and TWENTY sources go to the Exchange source worker even in batch
                    // mode.
                    bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceExchange);
                }
                else if (selectedSource == ConstantsDll.UO || selectedSource == ConstantsDll.MH) // For Source UO MH to EWS
                {
                    if (ConstantsDll.bBatchModeFlag == false)
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSOTO);
                    }
                }
                else if (selectedSource == "Zoho Mail")
                {
                    if (ConstantsDll.bBatchModeFlag == false)
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSZTO);
                    }
                }
                else
                {
                // 16,17,23 source IMAP
                    if (ConstantsDll.bBatchModeFlag == false)
                    {
                        // Any other source is handled as IMAP-style. UseGmailApiSourceWorker
                        // chooses between the Gmail worker and the TO worker.
                        if (UseGmailApiSourceWorker())
                        {
                            bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceGmail);
                        }
                        else
                        {
                            bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkTO);
                        }
                    }
                } // else
            } // if (iExportType == 16)
            else if (iExportType == 22 || iExportType == 26) // 22 is TO_EXPOP, 26 is TO_EXGRP 
            {
                // For 22 and 26, an FO source gets the SO worker even in batch mode, and a Zoho
                // Mail source gets no handler.
                if (selectedSource == ConstantsDll.FO)
                {
                    bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSO);
                }
                else if (iExportType == 17 || iExportType == 23 ) // 17 is TO_EXNEW, 23 is TO_ZM
                {
                    bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSO);
                }
                else if (selectedSource != "Zoho Mail")
                {                    // If 22 means source is POP based
                    // The fallback here is the general bkThreadTab4Next_DoWork worker, not the TO
                    // worker used for 16, 17 and 23.
                    if (UseGmailApiSourceWorker())
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceGmail);
                    }
                    else
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWork);
                    }
                } // else if (selectedSource != "Zoho Mail")
            } // else if (iExportType == 22 || iExportType == 26)
            else if (iExportType == 17 || iExportType == 23) // 17 is TO_EXNEW, 23 is TO_ZM
            {
                // Selects handlers the same way as the type 16 branch above, case for case.
                if (selectedSource == ConstantsDll.FO)
                {
                    if (ConstantsDll.bBatchModeFlag == false)
                    {
                        if (bIAmAdminFlagS == true)
                        {
                            bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceOffice365);
                        }
                        else
                        {
                            bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSOTO);
                        }
                    } // if (ConstantsDll.bBatchModeFlag == false)
                }
                else if (selectedSource == ConstantsDll.NINETEEN || selectedSource == ConstantsDll.TWENTY) // For IMAP EOL or Exchange to EWS LnDx
                {
                    bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceExchange);
                }
                else if (selectedSource == ConstantsDll.UO || selectedSource == ConstantsDll.MH) // For Source UO MH to EWS
                {
                    if (ConstantsDll.bBatchModeFlag == false)
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSOTO);
                    }
                }
                else if (selectedSource == "Zoho Mail")
                {
                    if (ConstantsDll.bBatchModeFlag == false)
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSZTO);
                    }
                }
                else
                {
                    // 16,17,23 source IMAP
                    if (ConstantsDll.bBatchModeFlag == false)
                    {
                        if(UseGmailApiSourceWorker())
                        {
                            bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceGmail);
                        }
                        else
                        {
                            bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkTO);
                        }

                    }
                } // else
            } // else if (iExportType == 17 || iExportType == 23) 
            else
            {
                // Batch mode uses the single batch worker. Otherwise the Gmail check chooses
                // between the Gmail worker and the general worker.
                if (ConstantsDll.bBatchModeFlag == true)
                {
                    bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWork_BatchMode);
                }
                else
                {
                    if (UseGmailApiSourceWorker())
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceGmail);
                    }
                    else
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWork);
                    }
                }
            } // else
            // Started right after the main-thread posts. The posted UI updates and the new worker
            // can run at the same time, so the handler cannot assume CallTab4 has finished.
            bkThread.RunWorkerAsync();
        } // Tab2_EWSLoginThread End


        /// <summary>
        /// Walks the folder tree depth first. Each node with State 2 or 3 that passes the exclusion
        /// checks appends one value to each of eight lists: seven on Constants.class1Obj plus
        /// Constants.inputListFinFID. Index i then names the same folder in every list. A selected
        /// parent is recorded and also descended into. Unselected parents are still walked, so a
        /// selected child under them is found. The node named Root is never recorded, but its
        /// children are walked.
        /// </summary>
        public void GetSelectedItems(Node node)
        {
            // Every recursion level has its own try. An exception inside one subtree is logged
            // there, and the caller's loop goes on with the next sibling.
            try // in case we get hit with an exception
            {
                if (node.Name == "Root") // To not select Root node
                {
                }
                else if (node.HasChildren)
                {
                    int ret = node.State;
                    // A selected node is still skipped in these cases: its FullName equals the
                    // source account or its AdminEmail, or equals the "Admin (" label built from
                    // Tab1SourceEmail and TENTWOEIGHT; its ArchFol is 2; or its FItemID is Cal0.
                    if (ret == 2 || ret == 3) // 2 or 3 ==> selected value
                    {
                        // === Exchange exclusion - Start ===
                        if (node.FullName != Tab1SourceEmail
                        && node.ArchFol != 2 && node.FullName != node.AdminEmail
                        && node.FullName != "Admin (" + Tab1SourceEmail + ConstantsDll.TENTWOEIGHT
                        && node.FItemID != "Cal0")
                        {
                            // === Exchange exclusion - END ===

                            Constants.class1Obj.inputListFin.Add(node.UpdatedStr);
                            // The FID list sits on Constants itself, not on class1Obj. It is
                            // appended in the same step so it stays aligned with the other lists.
                            Constants.inputListFinFID.Add(node.FItemID);
                            Constants.class1Obj.inputListFinArchFlag.Add(node.ArchFol);
                            Constants.class1Obj.inputListFinRoot.Add(node.root);
                            Constants.class1Obj.inputListAEmail.Add(node.AdminEmail);
                            Constants.class1Obj.inputListFidAd.Add(node.FolderIDAd);
                            // Adding TotEMailsPerFolderCountList Also
                            Constants.class1Obj.TotEMailsPerFolderCountList.Add(node.fileCount);

                            // Every entry gets Tab1SourceEmail here. The batch-mode walk instead
                            // takes each node's own UserEmail.
                            Constants.class1Obj.inputListFinUserEmail.Add(Tab1SourceEmail);
                        }                           
                    }
                }
                else
                {
                    // Leaves apply the same selection and exclusion rules as parents, then return
                    // because there is nothing below them.
                    if (node.State == 2 || node.State == 3) // 2 or 3 ==> selected value
                    {
                        if (node.FullName != Tab1SourceEmail 
                        && node.ArchFol != 2 && node.FullName != node.AdminEmail
                        && node.FullName != "Admin (" + Tab1SourceEmail + ConstantsDll.TENTWOEIGHT
                        && node.FItemID != "Cal0")
                        {
                            // === Exchange exclusion - END ===

                            Constants.class1Obj.inputListFin.Add(node.UpdatedStr);
                            Constants.inputListFinFID.Add(node.FItemID);
                            Constants.class1Obj.inputListFinArchFlag.Add(node.ArchFol);
                            Constants.class1Obj.inputListFinRoot.Add(node.root);
                            Constants.class1Obj.inputListAEmail.Add(node.AdminEmail);
                            Constants.class1Obj.inputListFidAd.Add(node.FolderIDAd);
                            // Adding TotEMailsPerFolderCountList Also
                            Constants.class1Obj.TotEMailsPerFolderCountList.Add(node.fileCount);

                            Constants.class1Obj.inputListFinUserEmail.Add(Tab1SourceEmail);

                        }                         
                    } // if (node.State == 2 || node.State == 3)
                    return;
                } // else

                // Reached only for Root and for nodes with children, because leaves returned
                // above.
                foreach (Node n in node.leaf)
                {
                    GetSelectedItems(n); // Recursive call
                }
            }
            catch (Exception ex)
            {
                string strEx = string.Format("{0} exception caught", ex);
                LogDll.WriteErrorLog(" " + strEx + " in VC.GetSelectedItems func");
            } // catch   
        } // GetSelectedItems() End


        // Start - Selected Items for Admin (for EXOL as source)
        public void GetSelectedItemsAdmin(Node node)
        {
            // Uses the same walk but records only FullName, in OfficeAdminUserList, for each
            // selected node. No other list is touched. Parents are recorded and descended into, so
            // a selected parent and its selected children each add their names.
            try // in case we get hit with an exception
            {
                if (node.Name == "Root") // To not select Root node
                {
                } // if
                else if (node.HasChildren)
                {
                    int ret = node.State;
                    if (ret == 2 || ret == 3) // 2 or 3 ==> selected value
                    {
                        
                        // IndexOf returns -1 only when the text occurs nowhere in FullName. So
                        // both "Admin (x)" and "Team Admin (y)" are skipped, not only names that
                        // start with it.
                        if ((node.FullName.IndexOf("Admin (") == -1))  // For other users including admin, but not Admin Email section
                        {                             
                            Constants.class1Obj.OfficeAdminUserList.Add(node.FullName);
                        }                        
                    }                        
                }
                else
                {
                    if (node.State == 2 || node.State == 3) // 2 or 3 ==> selected value
                    {
                        if ((node.FullName.IndexOf("Admin (") == -1)) // For other users including admin, but not Admin Email section
                        {                             
                            Constants.class1Obj.OfficeAdminUserList.Add(node.FullName);
                        }
                    } // if (node.State == 2 || node.State == 3)
                    return;
                } // else

                foreach (Node n in node.leaf)
                {
                    GetSelectedItemsAdmin(n); // Recursive call
                }
            }
            catch (Exception ex)
            {
                string strEx = string.Format("{0} exception caught", ex);
                LogDll.WriteErrorLog(" " + strEx + " in VC.GetSelectedItems func");
            } // catch   
        } // GetSelectedItemsAdmin() End
        // End - Selected Items for Admin (for EXOL as source)

        // Start - Selected Items for Source in Batch Mode
        public void GetSelectedItemsBatchMode(Node node)
        {
            // Batch-mode version of the walk. The root is recognised by its name equalling
            // selectedSource instead of "Root". Selected nodes feed seven lists with no exclusion
            // checks. Nothing is added to Constants.inputListFinFID here, so that list does not
            // grow with the others.
            try // in case we get hit with an exception
            {
                if (node.Name == selectedSource) // To not select Root node
                {
                } // if
                else if (node.HasChildren)
                {
                    int ret = node.State;
                    // A parent with BatchModeUser 1 is not recorded, but its children are still
                    // walked. Leaves ignore this flag.
                    if ((ret == 2 || ret == 3) && node.BatchModeUser != 1) // 2 or 3 ==> selected value
                    {
                        Constants.class1Obj.inputListFin.Add(node.UpdatedStr);
                        Constants.class1Obj.inputListFinArchFlag.Add(node.ArchFol);
                        Constants.class1Obj.inputListFinRoot.Add(node.root);
                        Constants.class1Obj.inputListAEmail.Add(node.AdminEmail);
                        Constants.class1Obj.inputListFidAd.Add(node.FolderIDAd);
                        // Adding TotEMailsPerFolderCountList Also
                        Constants.class1Obj.TotEMailsPerFolderCountList.Add(node.fileCount);

                        // Each node supplies its own UserEmail, so entries for different users can
                        // sit side by side in the lists.
                        Constants.class1Obj.inputListFinUserEmail.Add(node.UserEmail);
                    }
                }
                else
                {
                    // Leaves are recorded on selection alone, then return.
                    if (node.State == 2 || node.State == 3) // 2 or 3 ==> selected value
                    {
                        Constants.class1Obj.inputListFin.Add(node.UpdatedStr);
                        Constants.class1Obj.inputListFinArchFlag.Add(node.ArchFol);
                        Constants.class1Obj.inputListFinRoot.Add(node.root);
                        Constants.class1Obj.inputListAEmail.Add(node.AdminEmail);
                        Constants.class1Obj.inputListFidAd.Add(node.FolderIDAd);
                        // Adding TotEMailsPerFolderCountList Also
                        Constants.class1Obj.TotEMailsPerFolderCountList.Add(node.fileCount);

                        Constants.class1Obj.inputListFinUserEmail.Add(node.UserEmail);
                    } // if (node.State == 2 || node.State == 3)
                    return;
                } // else

                foreach (Node n in node.leaf)
                {
                    GetSelectedItemsBatchMode(n); // Recursive call
                }
            }
            catch (Exception ex)
            {
                string strEx = string.Format("{0} exception caught", ex);
                LogDll.WriteErrorLog(" " + strEx + " in VC.GetSelectedItems func");
            } // catch   
        } // GetSelectedItemsBatchMode() End
        // End - Selected Items for Source in Batch Mode

        // Start - Zoho - Login Alert
        public void ZLoginAlert()
        {
            // Shows a blocking warning; RunModal returns only after the user dismisses it. As an
            // AppKit call it needs the main thread, and in this code it is posted there from
            // Tab2_IMAPLoginThread.
            try
            {
                var myAlert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "You have not enabled IMAP for your Zoho Account. Please enable it",
                    MessageText = "Authentication failed"
                };
                myAlert.RunModal();                
            } // try
            catch (Exception ex)
            {
                // A failure to build or show the alert is only logged; the caller gets no signal.
                string strEx = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + strEx + " in VC.ILA01");
            } // catch
        } // void ZLoginAlert()
        // End - Zoho - Login Alert


        void Tab2_IMAPLoginThread(object sender, DoWorkEventArgs e)
        {
            //  This func is for getting the Destination login of 'Source to Outlook' case
            int iRetLogin = Tab2MailBeeLogin();

            // If this is the case then that means login failed
            if (iRetLogin == 1)
            {
                // Tab2MailBeeLogin's result picks the path. 1 is a failed login. 2 gets the same
                // failure UI plus the IMAP alert. Any other value continues as success.
                this.BeginInvokeOnMainThread(() =>
                {
                    ChangeTab2StatusTextFailure();
                });
                this.BeginInvokeOnMainThread(() =>
                {
                    StopTab2ProgressBar();
                });
                // Enable x button here
                this.BeginInvokeOnMainThread(() =>
                {
                    ShowXButton();
                });
                return;
            } // if (iRetLogin == 1)
            else if (iRetLogin == 2)
            {

                this.BeginInvokeOnMainThread(() =>
                {
                    ChangeTab2StatusTextFailure();
                });
                this.BeginInvokeOnMainThread(() =>
                {
                    StopTab2ProgressBar();
                });
                // Enable x button here
                this.BeginInvokeOnMainThread(() =>
                {
                    ShowXButton();
                });

                // Posted after the UI reset, so the modal alert opens once the status text,
                // progress bar and X button are updated.
                this.BeginInvokeOnMainThread(() =>
                {
                    ZLoginAlert();
                });

                return;
            } // else if (iRetLogin == 2) //  2 is IMAP not enabled


            // If code flow comes here means destination login is success
            this.BeginInvokeOnMainThread(() =>
            {
                // Success path: success text, stop progress bar, Stop title and CallTab4, run on
                // the main thread in that order.
                ChangeTab2StatusTextSuccess();
            });

            this.BeginInvokeOnMainThread(() =>
            {
                StopTab2ProgressBar();
            });

            this.BeginInvokeOnMainThread(() =>
            {
                ShowStopButton();
            });

            // first need to switch to next tab
            this.BeginInvokeOnMainThread(() =>
            {
                CallTab4();
            });

            // For Source
            BackgroundWorker bkThread = new BackgroundWorker();

            // For FO outside batch mode, admin picks the Office365 worker and non-admin picks the
            // SO worker, not SOTO as in the EWS path. Batch mode attaches nothing.
            if (selectedSource == ConstantsDll.FO)
            {
                if (ConstantsDll.bBatchModeFlag == false)
                {
                    if (bIAmAdminFlagS == true)
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceOffice365);
                    }
                    else
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSO);
                    }
                    
                } // if (ConstantsDll.bBatchModeFlag == false)
            } //  if (selectedSource == ConstantsDll.FO)
            else if (selectedSource == ConstantsDll.UO || selectedSource == ConstantsDll.MH)
            {
                bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSO);
            } //  if (selectedSource == ConstantsDll.UO || MH)
            else if (selectedSource == ConstantsDll.NINETEEN || selectedSource == ConstantsDll.TWENTY)
            {
                bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceExchange);
            } // else if (selectedSource == ConstantsDll.TWENTY) // EXOL or EXOP   
            else if (selectedSource == "Zoho Mail")
            {
                // A Zoho Mail source gets the SZ worker only when the export type is none of the
                // five listed. For those five no handler is attached and the started worker does
                // nothing.
                if (iExportType != 16 && iExportType != 22
                    && iExportType != 26 && iExportType != 17
                    && iExportType != 23) // 16 is TO_EXPAGE; 22 is TO_EXPOP; 26 is TO_EXGRP; 17 is TO_EXNEW; 23 is TO_ZM
                {
                    bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSZ);
                } // if
            } // else if (selectedSource == "Zoho Mail")
            else
            {
                // The catch-all source uses the batch worker in batch mode. Otherwise the Gmail
                // check chooses between the Gmail worker and the general worker.
                if (ConstantsDll.bBatchModeFlag == true)
                {
                    bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWork_BatchMode);
                }
                else
                {
                    if(UseGmailApiSourceWorker())
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWorkSourceGmail);
                    }
                    else
                    {
                        bkThread.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWork);
                    }
                }
            } // else

            bkThread.RunWorkerAsync();
        } // Tab2_IMAPLoginThread End


        /// <summary>
        /// Only the title changes; the button's enabled state and action are left as they are.
        /// </summary>
        public void ShowStopButton()
        {
            StopButton.Title = "Stop";

        } // ShowStopButton End


        /// <summary>
        /// Enables the Start Backup buttons on Tab 2 and Tab 3 together, so both end in the same
        /// state.
        /// </summary>
        public void EnableStartBackupButton()
        {
            // Tab 2
            Tab2StartBackup.Enabled = true;

            // Tab 3
            Tab3StartBackup.Enabled = true;
        } // EnableStartBackupButton() End


        /// <summary>
        /// Disables both Start Backup buttons together, the counterpart of EnableStartBackupButton.
        /// </summary>
        public void DisableStartBackupButton()
        {
            // Tab 2
            Tab2StartBackup.Enabled = false;

            // Tab 3
            Tab3StartBackup.Enabled = false;
        } // DisableStartBackupButton() End


        // For EWS - This need to happen Post login only
        public void LoadAdminCSVUser()
        {
        } // LoadAdminCSVUser() End
        

        /// <summary>
        /// DoWork handler. iAdminCSVButtonClickFlagG is set to 1 before FillDataForTab2TreeEWS
        /// runs, so the fill already sees it. The flag is not reset in this method and stays 1
        /// afterwards.
        /// </summary>
        void AdminCSVThread(object sender, DoWorkEventArgs e)
        {
            iAdminCSVButtonClickFlagG = 1; // This is basically to tell ExchangeWalker class to not Traverse into Root Node

            FillDataForTab2TreeEWS();

            //  UI Updations Post OLM Scan
            this.BeginInvokeOnMainThread(() =>
            {
                // The fill runs synchronously on this worker thread, so this post-scan UI update
                // is posted only after the fill returns.
                Tab2UIStatusUpdatePostOLMScan();
            });            

        } // AdminCSVThread End


        // For RootIMAP destination
        void BatchMode_ThreadDest(object sender, DoWorkEventArgs e)
        {
            // DoWork handler that runs the batch-mode start on the worker thread, so the main
            // thread is not blocked while it runs.
            Tab2StartBackupClickBatchMode();            
        } // BatchMode_ThreadDest End

    } // NSViewController End

} // namespace MacMBoxExport

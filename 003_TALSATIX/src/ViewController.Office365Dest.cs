using System;
using System.Threading.Tasks;
using AppKit;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        // Destination sign-in for Office 365 / Outlook.com / Hotmail (saving types 16, 17, 23): MSAL's sign-in
        // page for the destination address; Tab2_EWSLoginThread waits for iAsyncThreadRet, then builds the
        // destination Graph client from ConstantsDll.resultTar. Returns 0 on success, 1 on failure.
        public async Task<int> Tab2EWS_LoginO()
        {
            try
            {
                ConstantsDll.resultTar = await ConstantsDll.clientApp.AcquireTokenInteractive(ConstantsDll.scopes).WithLoginHint(EWSEmail).ExecuteAsync();
                return ConstantsDll.ZEDL;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.T2ELO.001");
                return 1;
            }
            finally
            {
                ConstantsDll.iAsyncThreadRet = 1;
            }
        }
    }
}

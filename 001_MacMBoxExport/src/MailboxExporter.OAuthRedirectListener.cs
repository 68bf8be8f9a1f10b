/*
 * Runs an interactive OAuth authorization-code sign-in for Zoho Mail and turns the outcome into a
 * ConstantsDll.ReturnCode value. StartListenerAsync starts a local HTTP listener on the configured
 * redirect URI and builds an authorization URL with a fresh random state from CreateOAuthState. It
 * opens that URL in the system browser and waits for one callback request. It checks the returned
 * state, location and accounts server, and stores data-center values in shared ConstantsDll fields
 * through GetDC. It answers the browser, then hands the code to ExchangeCodeForTokensAsync with
 * the same field GetDC filled.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Aspose.Email.Mapi;
using Aspose.Email.Mime;
using Aspose.Words.Drawing;
using System.Diagnostics;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Util.Store;
using Google.Apis.Services;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Aspose.Email;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using iText.Kernel.Pdf;
using iText.Kernel.Geom;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Font;
using Syncfusion.DocIO.DLS;
using Aspose.Words;

namespace MacMBoxExport
{
public partial class MailboxExporter
    {
        /// <summary>
        /// Builds the CSRF state value from 32 cryptographically random bytes, giving 64 lowercase
        /// hex characters. For example, bytes 0x0A,0xFF become "0A-FF" from BitConverter, then
        /// "0AFF" once dashes are removed, then "0aff".
        /// </summary>
        private static string CreateOAuthState()
        {
            byte[] stateBytes = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(stateBytes);
            }
            return BitConverter.ToString(stateBytes).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Returns a ReturnCode integer rather than throwing. Every failure path, including
        /// exceptions, is logged and mapped to an auth-denied code.
        /// </summary>
        async Task<int> StartListenerAsync()
        {
            using (HttpListener listener = new HttpListener())
            {
                try
                {
                    // Set the redirect URI
                    listener.Prefixes.Add(ConstantsDll.CREDENTIALS_REDIRECT_URI);

                    // Start the listener
                    listener.Start();

                    // Construct the authorization URL
                    var scopeEncoded = Uri.EscapeDataString("ZohoMail.accounts.READ,ZohoMail.folders.ALL,ZohoMail.messages.ALL"); // Ensure scope is URL-encoded
                    // The redirect URI is escaped because it is embedded as a query parameter. Its
                    // unescaped form must match the listener prefix, or the callback never reaches
                    // this listener.
                    var redirectUriEncoded = Uri.EscapeDataString(ConstantsDll.CREDENTIALS_REDIRECT_URI);
                    // Kept locally so the callback can be compared against the exact value sent in
                    // this URL.
                    var expectedState = CreateOAuthState();
                    var url = $"{ConstantsDll.ZAP}/oauth/v2/auth?response_type=code&client_id={ConstantsDll.ZCI}&access_type=offline&scope={scopeEncoded}&redirect_uri={redirectUriEncoded}&state={Uri.EscapeDataString(expectedState)}";

                    // Open the URL in the default web browser
                    try
                    {
                        // UseShellExecute lets the operating system open the URL in the default
                        // browser. If launching fails, the method returns before waiting, so it
                        // does not block on a callback that cannot come.
                        Process process = Process.Start(new ProcessStartInfo
                        {
                            FileName = url,
                            UseShellExecute = true // This ensures the OS handles launching the URL in the browser
                        });
                    }
                    catch (Exception browserException)
                    {
                        string strMessage1 = String.Format("Screnario fails due to error: {0}", browserException);
                        bool bSuccessCode1 = LogDll.WriteErrorLog("Gmail OAuth Callback: " + strMessage1 + System.Environment.NewLine);
                        return ((Int32)ConstantsDll.ReturnCode.SET_GMAIL_CRED_AUTH_DENIED);
                    }

                    // Wait for the authorization response
                    var context = await listener.GetContextAsync();
                    var request = context.Request;
                    var authCode = request.QueryString[ConstantsDll.OAUTH_CODE_KEY_NAME_GMAIL]; // Authorization code
                    var returnedState = request.QueryString["state"];
                    var dataCenterZoho = request.QueryString["accounts-server"]; // Zoho acounts server
                    // The location is upper-cased before it is passed to GetDC, so the lookup sees
                    // one casing.
                    var certificates = request.QueryString["location"]?.ToUpperInvariant(); // Zoho data centre (location)
                                                                            
                    // Uses an ordinal, case-sensitive comparison. A missing state parameter yields
                    // null, which never equals the non-null expected value, so it is rejected.
                    if (!string.Equals(returnedState, expectedState, StringComparison.Ordinal))
                    {
                        LogDll.WriteErrorLog("OAuth Callback: state parameter mismatch" + System.Environment.NewLine);
                        return ((Int32)ConstantsDll.ReturnCode.SET_GMAIL_CRED_AUTH_DENIED);
                    }

                    // The location is required because GetDC resolves the data center from it.
                    if (string.IsNullOrEmpty(certificates))
                    {
                        bool bSuccessCode1 = LogDll.WriteErrorLog("Zoho OAuth response certificates missing"); ;
                        return ((Int32)ConstantsDll.ReturnCode.SET_ZOHO_CRED_AUTH_DENIED);
                    }


                    // Find DC
                    int dataCenter = 0;
                    if (!string.IsNullOrEmpty(dataCenterZoho))
                    {
                        // ZLType decides which pair of ConstantsDll fields GetDC fills by
                        // reference. The later token exchange uses the same test to read the
                        // matching field back.
                        if (ConstantsDll.ZLType == ConstantsDll.ONEZERO)
                        {
                            dataCenter = GetDC(certificates, ref ConstantsDll.DataCenterZ, ref ConstantsDll.MailDataCenterZ);
                        }
                        else
                        {
                            dataCenter = GetDC(certificates, ref ConstantsDll.DataCenterZD, ref ConstantsDll.MailDataCenterZD);
                        }
                        
                        // A dedicated failure code from GetDC is mapped to auth denied before any
                        // stored value is altered.
                        if (dataCenter == (Int32)ConstantsDll.ReturnCode.SET_ZOHO_MAIL_DC_FAILURE)
                        {
                            bool bSuccessCode1 = LogDll.WriteErrorLog("Zoho OAuth response certificates missing"); ;
                            return ((Int32)ConstantsDll.ReturnCode.SET_ZOHO_CRED_AUTH_DENIED);
                        }

                        if (ConstantsDll.ZLType == ConstantsDll.ONEZERO)
                        {
                            // Replace removes every occurrence of "accounts" from the stored value
                            // and writes the result back to the shared static field.
                            ConstantsDll.MailDataCenterZ = ConstantsDll.MailDataCenterZ.Replace("accounts", "");
                        }
                        else
                        {
                            ConstantsDll.MailDataCenterZD = ConstantsDll.MailDataCenterZD.Replace("accounts", "");
                        }

                    }
                    else
                    {
                        bool bSuccessCode1 = LogDll.WriteErrorLog("Zoho OAuth response accounts missing"); ;
                        return ((Int32)ConstantsDll.ReturnCode.SET_ZOHO_CRED_AUTH_DENIED);
                    }



                    // Send an HTML response to the browser
                    var responseHtml = @"<html>
                                                 <body style='text-align: center; font-family: Arial, sans-serif;'>
                                                     <h1>You may close this browser now..</h1>
                                                 </body>
                                             </html>";

                    // ContentLength64 is set before writing so HttpListener sends a fixed-length
                    // body instead of chunked output.
                    var buffer = Encoding.UTF8.GetBytes(responseHtml);
                    context.Response.ContentLength64 = buffer.Length;
                    await context.Response.OutputStream.WriteAsync(buffer, 0, buffer.Length);

                    context.Response.Close(); // Ensure the response stream is closed
                
                // The browser has already been answered by this point, so the user sees the close
                // page even if the checks below fail.
                listener.Stop();

                if (string.IsNullOrEmpty(authCode))
                {
                    bool bSuccessCode1 = LogDll.WriteErrorLog("Error: Authorization code is missing.");
                    return ((Int32)ConstantsDll.ReturnCode.SET_ZOHO_CRED_AUTH_DENIED);
                }

                // A zero result from GetDC means no data center was resolved, even though the
                // failure code was not returned.
                if (dataCenter == 0)
                {

                    bool bSuccessCode1 = LogDll.WriteErrorLog("Error: Zoho DC is empty.");
                    return ((Int32)ConstantsDll.ReturnCode.SET_ZOHO_CRED_AUTH_DENIED);
                }


                // Receives the data-center field that GetDC filled, selected by the same ZLType
                // test used above.
                int bSuccessTokenExchange = await ExchangeCodeForTokensAsync(authCode, ConstantsDll.ZLType == ConstantsDll.ONEZERO ? ConstantsDll.DataCenterZ : ConstantsDll.DataCenterZD);

                // Only this specific failure code counts as failure here. Any other value from the
                // exchange falls through to the success return.
                if (bSuccessTokenExchange == (Int32)ConstantsDll.ReturnCode.SET_ZOHO_MAIL_TOKEN_FETCH_FAILURE)
                    {
                        Console.WriteLine("Token exchange failed. Redirecting user...");
                        // Handle token exchange failure
                        bool bSuccessCode = LogDll.WriteErrorLog("Zoho token exchange fail");
                        return ((Int32)ConstantsDll.ReturnCode.SET_ZOHO_CRED_AUTH_DENIED); // Stop execution
                    }

                return ((Int32)ConstantsDll.ReturnCode.SET_GMAIL_CRED_AUTH_SUCCESS);
            }
                catch (Exception ex)
                {
                    // Catches errors from the whole flow, such as the listener failing to start on
                    // the prefix, and logs them with the full exception text.
                    string strMessage = String.Format("Screnario fails due to error: {0}", ex);
                    bool bSuccessCode = LogDll.WriteErrorLog("Gmail OAuth Callback: " + strMessage + System.Environment.NewLine);
                    return ((Int32)ConstantsDll.ReturnCode.SET_GMAIL_CRED_AUTH_DENIED);
                }
           }
        }
    }
}

/*
 * Opens an IMAP session for the export source with the Aspose.Email IMAP client and reports the
 * outcome as a numeric status. The single method picks a retry plan from the source label: it
 * tries the configured host first, then falls back to fixed hosts or hosts derived from the host
 * name or the email address. Each later attempt uses a longer timeout. When every attempt fails,
 * the text of the first exception decides between 500 and 501. On success the method stores the
 * client in the caller's ref variable, sets the class's sourceLoginFlag and returns 500.
 */
using MacMBoxExport;
using System;
using Aspose.Email;
using MailBee.ImapMail;
using mim = MailBee.Mime;
using System.IO.Compression;
using Azure;
using Azure.Core;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns 500 for success and 501 for failure, with one exception: if the first
        /// exception's text contains "The server indicated the session is disconnected", it also
        /// returns 500. Because the client comes back through the ref parameter, a caller can read
        /// it only when the result is 500. A result of 500 from that disconnected case does not set
        /// sourceLoginFlag. A failed first attempt disposes whatever client the caller passed in,
        /// and the caller's variable can end up pointing to a disposed client.
        /// </summary>
        public int Tab1NextThread_LoginDll1(ref Aspose.Email.Clients.Imap.ImapClient imapClientObj, string Tab1SourceEmail, string Tab1SourcePass,
            string Tab1SourceHost, string Tab1SourcePort, string selectedSource)
        {
            // This outer catch handles any exception the inner blocks do not handle, such as a
            // failed port parse or an exception thrown while logging. It classifies that exception
            // with the same text rules.
            try
            {

                // The 993 is replaced immediately. If the port text is null, not numeric or out of
                // int range, int.Parse throws, so control jumps to the outer catch and the method
                // normally returns 501.
                int Port = 993;
                Port = int.Parse(Tab1SourcePort);

                // Source labels are compared with ordinal, case-sensitive equality. Any label that
                // matches no branch goes to the final else branch, which uses explicit SSL.
                if (selectedSource == "Email: IMAP")
                {
                    try
                    {
                        // First attempt: the host, port and credentials exactly as the caller
                        // supplied them, with a 45,000 ms timeout. The Timeout value is in
                        // milliseconds.
                        imapClientObj = new Aspose.Email.Clients.Imap.ImapClient(Tab1SourceHost, Port, Tab1SourceEmail, Tab1SourcePass);
                        imapClientObj.Timeout = 45 * 1000;
                    }
                    catch (Exception Tab1ImapEx)
                    {
                        // The full exception text, including the stack trace, is kept. Only this
                        // first exception's text is checked for the disconnect phrases once all
                        // fallbacks have failed.
                        string Tab1ImapExStr = string.Format("{0}", Tab1ImapEx);
                        bool blReqQuoat = LogDll.WriteErrorLog("IMAP Exception: " + Tab1ImapExStr + ", new IMAP Exception.");

                        try
                        {
                            // If the constructor threw, imapClientObj still holds the caller's
                            // original client, or null, so that object is disposed here. If the
                            // Timeout setter threw, the client just created is disposed instead.
                            imapClientObj?.Dispose();
                            // Second attempt: the same port and credentials against a fixed host,
                            // with the timeout raised to 50 s.
                            imapClientObj = new Aspose.Email.Clients.Imap.ImapClient("imap.gmail.com", Port, Tab1SourceEmail, Tab1SourcePass);
                            imapClientObj.Timeout = 50 * 1000;
                        }
                        catch (Exception Tab1ImapEx1)
                        {
                            string Tab1ImapExStr1 = string.Format("{0}", Tab1ImapEx1);
                            bool blReqQuoat1 = LogDll.WriteErrorLog("IMAP Exception (1): " + Tab1ImapExStr1 + ", new IMAP Exception (1) ");

                            try
                            {
                                imapClientObj?.Dispose();
                                // Third and last attempt for plain IMAP: a fixed fallback host
                                // with a 53 s timeout.
                                imapClientObj = new Aspose.Email.Clients.Imap.ImapClient("mail.fallback-host.example", Port, Tab1SourceEmail, Tab1SourcePass);
                                imapClientObj.Timeout = 53 * 1000;
                            }
                            catch (Exception Tab1ImapEx2)
                            {
                                string Tab1ImapExStr2 = string.Format("{0}", Tab1ImapEx2);
                                bool blReqQuoat2 = LogDll.WriteErrorLog("IMAP Exception (2): " + Tab1ImapExStr2 + ", new IMAP Exception (2) ");
                                // All three attempts have failed. The last client is disposed
                                // before the method classifies the failure and returns.
                                imapClientObj?.Dispose();

                                // The phrases are searched as substrings with the current culture,
                                // ignoring case. Both connection-closed phrases and any unknown
                                // text give 501.
                                if (Tab1ImapExStr.IndexOf("An existing connection was forcibly closed by the remote host", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    return 501;
                                }
                                else if (Tab1ImapExStr.IndexOf("The remote host closed the connection", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    return 501;
                                }
                                else if (Tab1ImapExStr.IndexOf("The server indicated the session is disconnected", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    // A first failure that says the session is disconnected is
                                    // reported as 500, the same code as success. The client has
                                    // already been disposed and sourceLoginFlag stays unset.
                                    return 500;
                                }
                                else
                                {
                                    return 501;
                                }
                            }
                        }
                    }

                }
                else if (selectedSource == "Email: IMAP/SSL")
                {
                    // The IMAP/SSL plan has the same three steps as plain IMAP: configured host,
                    // then the same fixed host, then the fixed fallback host. Only the timeouts
                    // differ, at 55, 57 and 59 s.
                    try
                    {
                        imapClientObj = new Aspose.Email.Clients.Imap.ImapClient(Tab1SourceHost, Port, Tab1SourceEmail, Tab1SourcePass);
                        imapClientObj.Timeout = 55 * 1000;
                    }
                    catch (Exception Tab1ImapSSLEx)
                    {
                        // Only this first exception is logged here; the result of WriteErrorLog is
                        // not checked.
                        string Tab1ImapSSLExStr = string.Format("{0}", Tab1ImapSSLEx);
                        LogDll.WriteErrorLog("IMAP/SSL Exception: " + Tab1ImapSSLExStr + ", new IMAP/SSL Exception.");

                        try
                        {
                            imapClientObj?.Dispose();
                            imapClientObj = new Aspose.Email.Clients.Imap.ImapClient("imap.gmail.com", Port, Tab1SourceEmail, Tab1SourcePass);
                            imapClientObj.Timeout = 57 * 1000;
                        }
                        catch (Exception Tab1ImapSSLEx1)
                        {
                            string Tab1ImapSSLExStr1 = string.Format("{0}", Tab1ImapSSLEx1);
                            LogDll.WriteErrorLog("IMAP/SSL Exception (1): " + Tab1ImapSSLExStr1 + ", new IMAP/SSL Exception (1) ");

                            try
                            {
                                imapClientObj?.Dispose();
                                imapClientObj = new Aspose.Email.Clients.Imap.ImapClient("mail.fallback-host.example", Port, Tab1SourceEmail, Tab1SourcePass);
                                imapClientObj.Timeout = 59 * 1000;
                            }
                            catch (Exception Tab1ImapSSLEx2)
                            {
                                string Tab1ImapSSLExStr2 = string.Format("{0}", Tab1ImapSSLEx2);
                                LogDll.WriteErrorLog("IMAP/SSL Exception(2): " + Tab1ImapSSLExStr2 + ", new IMAP/SSL Exception(2) ");
                                // The same classification as in the IMAP branch, again using the
                                // text of the first failure rather than this last one.
                                imapClientObj?.Dispose();

                                if (Tab1ImapSSLExStr.IndexOf("An existing connection was forcibly closed by the remote host", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    return 501;
                                }
                                else if (Tab1ImapSSLExStr.IndexOf("The remote host closed the connection", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    return 501;
                                }
                                else if (Tab1ImapSSLExStr.IndexOf("The server indicated the session is disconnected", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    return 500;
                                }
                                else
                                {
                                    return 501;
                                }
                            }
                        }


                    }
                }
                else if (selectedSource == "Email: POP3")
                {
                    // The POP3 label still builds an IMAP client, with only two attempts: the
                    // configured host (60 s), then the fixed fallback host (64 s). There is no
                    // fixed-host middle step.
                    try
                    {
                        imapClientObj = new Aspose.Email.Clients.Imap.ImapClient(Tab1SourceHost, Port, Tab1SourceEmail, Tab1SourcePass);
                        imapClientObj.Timeout = 60 * 1000;
                    }
                    catch (Exception Tab1ImapPop3Ex)
                    {
                        string Tab1ImapPop3ExStr = string.Format("{0}", Tab1ImapPop3Ex);
                        LogDll.WriteErrorLog("IMAP POP3 Exception: " + Tab1ImapPop3ExStr + ", new IMAP POP3 Exception.");

                        try
                        {
                            imapClientObj?.Dispose();
                            imapClientObj = new Aspose.Email.Clients.Imap.ImapClient("mail.fallback-host.example", Port, Tab1SourceEmail, Tab1SourcePass);
                            imapClientObj.Timeout = 64 * 1000;
                        }
                        catch (Exception Tab1ImapPop3Ex1)
                        {
                            string Tab1ImapPop3ExStr1 = string.Format("{0}", Tab1ImapPop3Ex1);
                            LogDll.WriteErrorLog("IMAP POP3 Exception(1): " + Tab1ImapPop3ExStr1 + ", new IMAP POP3 Exception(1) ");
                            // With only two attempts, the second failure ends the POP3 branch, and
                            // the classification uses the text of its first failure.
                            imapClientObj?.Dispose();

                            if (Tab1ImapPop3ExStr.IndexOf("An existing connection was forcibly closed by the remote host", StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                return 501;
                            }
                            else if (Tab1ImapPop3ExStr.IndexOf("The remote host closed the connection", StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                return 501;
                            }
                            else if (Tab1ImapPop3ExStr.IndexOf("The server indicated the session is disconnected", StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                return 500;
                            }
                            else
                            {
                                return 501;
                            }
                        }

                    }

                }
                else if (selectedSource == "Email: POP3/SSL")
                {
                    // POP3/SSL tries three hosts in turn with a 65, 68 and 70 s timeout: the
                    // configured host, that host with "pop" removed, then the email's domain.
                    try
                    {
                        imapClientObj = new Aspose.Email.Clients.Imap.ImapClient(Tab1SourceHost, Port, Tab1SourceEmail, Tab1SourcePass);
                        imapClientObj.Timeout = 65 * 1000;
                    }
                    catch (Exception Tab1ImapPop3SSLEx)
                    {
                        string Tab1ImapPop3SSLExStr = string.Format("{0}", Tab1ImapPop3SSLEx);
                        LogDll.WriteErrorLog("IMAP POP3/SSL Exception: " + Tab1ImapPop3SSLExStr + ", new IMAP POP3/SSL Exception.");

                        try
                        {
                            imapClientObj?.Dispose();
                            // A copy is made so that the caller's host string is left unchanged
                            // for the third attempt.
                            string Tab1SourceHost1 = Tab1SourceHost;
                            // Removes every lowercase "pop" anywhere in the host, not just at the
                            // start; "POP" in upper case is left as it is. A host without "pop" is
                            // retried unchanged.
                            Tab1SourceHost1 = Tab1SourceHost1.Replace("pop", "");
                            imapClientObj = new Aspose.Email.Clients.Imap.ImapClient(Tab1SourceHost1, Port, Tab1SourceEmail, Tab1SourcePass);
                            imapClientObj.Timeout = 68 * 1000;
                        }
                        catch (Exception Tab1ImapPop3SSLEx1)
                        {
                            string Tab1ImapPop3SSLExStr1 = string.Format("{0}", Tab1ImapPop3SSLEx1);
                            bool blReqQuoat1 = LogDll.WriteErrorLog("IMAP POP3/SSL Exception(1): " + Tab1ImapPop3SSLExStr1 + ", new IMAP POP3/SSL Exception(1) ");

                            try
                            {
                                imapClientObj?.Dispose();
                                string Tab1SourceHosts = Tab1SourceHost;
                                int atIndex = Tab1SourceEmail.IndexOf("@");

                                if (atIndex != -1)
                                {
                                    // An address that ends in '@' yields an empty host string for
                                    // the third attempt.
                                    Tab1SourceHosts = Tab1SourceEmail.Substring(atIndex + 1);
                                }

                                imapClientObj = new Aspose.Email.Clients.Imap.ImapClient(Tab1SourceHosts, Port, Tab1SourceEmail, Tab1SourcePass);
                                imapClientObj.Timeout = 70 * 1000;
                            }
                            catch (Exception Tab1ImapPop3SSLEx2)
                            {
                                string Tab1ImapPop3SSLExStr2 = string.Format("{0}", Tab1ImapPop3SSLEx2);
                                bool blReqQuoat2 = LogDll.WriteErrorLog("IMAP POP3/SSL Exception(2): " + Tab1ImapPop3SSLExStr2 + ", new IMAP POP3/SSL Exception(2) ");
                                imapClientObj?.Dispose();

                                // Classifies the first POP3/SSL failure, not this third one, with
                                // the same phrase rules as the other branches.
                                if (Tab1ImapPop3SSLExStr.IndexOf("An existing connection was forcibly closed by the remote host", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    return 501;
                                }
                                else if (Tab1ImapPop3SSLExStr.IndexOf("The remote host closed the connection", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    return 501;
                                }
                                else if (Tab1ImapPop3SSLExStr.IndexOf("The server indicated the session is disconnected", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    return 500;
                                }
                                else
                                {
                                    return 501;
                                }
                            }
                        }
                    }
                }
                else if (selectedSource == "Email: IMAP/TLS" || selectedSource == "Email: Gmail" || selectedSource == "Email: Google Email" || selectedSource == "Email: Google Workspace" ||
                    selectedSource == "Email: Yahoo" || selectedSource == "Email: Outlook.com" || selectedSource == "Email: Office 365" || selectedSource == "Email: Aol" ||
                    selectedSource == "Email: AT&T Account" || selectedSource == "Email: Comcast XFINITY" || selectedSource == "Email: Verizon ")
                {
                    // This branch covers the TLS label and the named provider labels. Every label
                    // must match exactly, including the trailing space in the Verizon label. It
                    // uses the same three-host plan as POP3/SSL, with timeouts of 72, 76 and 80 s.
                    try
                    {
                        imapClientObj = new Aspose.Email.Clients.Imap.ImapClient(Tab1SourceHost, Port, Tab1SourceEmail, Tab1SourcePass);
                        imapClientObj.Timeout = 72 * 1000;

                    }
                    catch (Exception Tab1ImapTlsEx)
                    {
                        string Tab1ImapTlsExStr = string.Format("{0}", Tab1ImapTlsEx);
                        LogDll.WriteErrorLog("IMAP TLS Exception: " + Tab1ImapTlsExStr + ", new IMAP TLS Exception.");

                        try
                        {
                            imapClientObj?.Dispose();
                            string Tab1SourceHost1 = Tab1SourceHost;
                            // As above, removing "pop" here is case-sensitive and applies to every
                            // occurrence in the host name.
                            Tab1SourceHost1 = Tab1SourceHost1.Replace("pop", "");
                            imapClientObj = new Aspose.Email.Clients.Imap.ImapClient(Tab1SourceHost1, Port, Tab1SourceEmail, Tab1SourcePass);
                            imapClientObj.Timeout = 76 * 1000;
                        }
                        catch (Exception Tab1ImapTlsEx1)
                        {
                            string Tab1ImapTlsExStr1 = string.Format("{0}", Tab1ImapTlsEx1);
                            bool blReqQuoat1 = LogDll.WriteErrorLog("IMAP TLS Exception (1): " + Tab1ImapTlsExStr1 + ", new IMAP TLS Exception (1) ");

                            try
                            {
                                imapClientObj?.Dispose();
                                string Tab1SourceHosts = Tab1SourceHost;
                                // The same domain derivation as the POP3/SSL branch: the text
                                // after the first '@' becomes the host, and the configured host is
                                // kept if there is no '@'.
                                int atIndex = Tab1SourceEmail.IndexOf("@");

                                if (atIndex != -1)
                                {
                                    Tab1SourceHosts = Tab1SourceEmail.Substring(atIndex + 1);
                                }

                                imapClientObj = new Aspose.Email.Clients.Imap.ImapClient(Tab1SourceHosts, Port, Tab1SourceEmail, Tab1SourcePass);
                                imapClientObj.Timeout = 80 * 1000;

                            }
                            catch (Exception Tab1ImapTlsEx2)
                            {
                                string Tab1ImapTlsExStr2 = string.Format("{0}", Tab1ImapTlsEx2);
                                bool blReqQuoat2 = LogDll.WriteErrorLog("IMAP TLS Exception (2): " + Tab1ImapTlsExStr2 + ", new IMAP TLS Exception (2) ");
                                imapClientObj?.Dispose();

                                // Classifies the first TLS failure after the last attempt's client
                                // has been disposed.
                                if (Tab1ImapTlsExStr.IndexOf("An existing connection was forcibly closed by the remote host", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    return 501;
                                }
                                else if (Tab1ImapTlsExStr.IndexOf("The remote host closed the connection", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    return 501;
                                }
                                else if (Tab1ImapTlsExStr.IndexOf("The server indicated the session is disconnected", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    return 500;
                                }
                                else
                                {
                                    return 501;
                                }
                            }
                        }
                    }
                }

                else
                {
                    // The default branch makes a single attempt with no fallback hosts. It
                    // switches the client to explicit SSL and sets no timeout.
                    try
                    {
                        imapClientObj = new Aspose.Email.Clients.Imap.ImapClient(Tab1SourceHost, Port, Tab1SourceEmail, Tab1SourcePass);
                        // The security mode is set after construction, so an exception from this
                        // setter is also caught below. In that case the new client is not disposed
                        // before the method returns.
                        imapClientObj.SecurityOptions = Aspose.Email.Clients.SecurityOptions.SSLExplicit;

                    }
                    catch (Exception Tab1ImapEx)
                    {
                        string Tab1ImapExStr = string.Format("{0}", Tab1ImapEx);
                        LogDll.WriteErrorLog("IMAP Exception: " + Tab1ImapExStr + ", new IMAP Exception");

                        // With only one attempt, the exception being classified is the only one
                        // available, using the same rules as elsewhere.
                        if (Tab1ImapExStr.IndexOf("An existing connection was forcibly closed by the remote host", StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            return 501;
                        }
                        else if (Tab1ImapExStr.IndexOf("The remote host closed the connection", StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            return 501;
                        }
                        else if (Tab1ImapExStr.IndexOf("The server indicated the session is disconnected", StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            return 500;
                        }
                        else
                        {
                            return 501;
                        }
                    }
                    // Reads the access token; the value is not used afterwards in this method.
                    string storedToken = imapClientObj.AccessToken;
                    try
                    {
                        // Reading CurrentConnection is wrapped so that any exception thrown by
                        // that property returns 501. Unlike the other failures, this path never
                        // yields 500.
                        Aspose.Email.Clients.IConnection abc = imapClientObj.CurrentConnection;
                    }
                    catch (Exception ex)
                    {
                        string strException = String.Format("{0}", ex);
                        bool blReqQuoat1 = LogDll.WriteErrorLog("Exception visits" + strException + "Exception");
                        return 501;
                    }

                    // A null client is logged and reported as failure before the success flag can
                    // be set.
                    if (imapClientObj == null)
                    {
                        LogDll.WriteErrorLog("Imapobject is null");
                        return 501;
                    }

                }
                // sourceLoginFlag is set to true only on this success path; this method never
                // clears it. Every branch whose client was created without an exception reaches
                // this point.
                sourceLoginFlag = true;
                return 500;

            }
            catch (Exception ex)
            {
                // The outer handler logs the full exception text without disposing imapClientObj.
                // Whatever the ref variable holds is left as it is.
                string strException = String.Format("{0}", ex);
                bool blReqQuoat1 = LogDll.WriteErrorLog("Exception visit: " + strException + ", Exception");

                if (strException.IndexOf("An existing connection was forcibly closed by the remote host", StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    return 501;
                }
                else if (strException.IndexOf("The remote host closed the connection", StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    return 501;
                }
                else if (strException.IndexOf("The server indicated the session is disconnected", StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    // As in the inner handlers, a "session is disconnected" message returns 500
                    // without setting sourceLoginFlag.
                    return 500;
                }
                else
                {
                    return 501;
                }
            }
        }
    }
}

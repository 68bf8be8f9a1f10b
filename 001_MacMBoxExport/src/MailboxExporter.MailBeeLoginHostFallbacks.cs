/*
 * Logs a MailBee IMAP client in to a source mailbox, working through a fixed series of hosts and
 * ports chosen by the selected service until one connect-and-login succeeds.
 * Tab1NextThread_LoginForLib2 creates the client, passes each attempt's host, port and credentials
 * to LoginSourceMailBee, and hands the live client back to the caller through its ref parameter.
 * The shared sourceLoginFlag field records the outcome: true with a return of 0 on the first
 * success, false with -1000 once every attempt has failed or an exception reaches the outer catch.
 * Each failed attempt is logged through LogDll where an exception occurred and sets nextFlag,
 * which gates the next attempt.
 */
using System;
using static System.Net.Mime.MediaTypeNames;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Once the port parses, the caller's objMailBeeL is replaced with a new Imap instance at
        /// the start of every branch, so whatever it held before is not reused. On a 0 return it
        /// holds the connected, logged-in session. On -1000 it holds the last instance tried,
        /// disconnected where a login was refused. The fallback hosts imapURL_Gmail2 and the like
        /// are fields read here but not set here.
        /// </summary>
        public int Tab1NextThread_LoginForLib2(ref MailBee.ImapMail.Imap objMailBeeL, 
            string Tab1SourceEmail, string Tab1SourcePass, string Tab1SourceHost, string Tab1SourcePort, string selectedSource)
        {
            // The outer try turns any exception that no attempt's own catch handles, such as a bad
            // port string, into the same -1000 result, so callers get a failure code rather than
            // an exception.
            try
            {
                int portNo = 123456;
                // This overwrites the initial 123456 before it is ever read. A null, non-numeric
                // or out-of-range port such as "99999999999" throws here and goes straight to the
                // outer catch, so no connection is tried and -1000 is returned.
                portNo = int.Parse(Tab1SourcePort);

                // nextFlag is the only link between attempts. A false Connect, a refused login or
                // a caught exception sets it true, and that lets the following block run. Most
                // later blocks clear it first so that only their own outcome decides whether the
                // next one runs. Its value after the last attempt is never read, because every
                // success returns directly.
                bool nextFlag = false;

                // selectedSource is a string compared with ==, an exact, case-sensitive match, so
                // a value that matches none of the listed constants falls through to the final
                // else branch.
                if (selectedSource == EmailServiceType.EMAIL_SERVICE_GMAIL)
                {
                    #region Tab1 - Gmail 1

                    // Try first URL
                    try
                    {
                        // A fresh client is created before the first attempt. The second and third
                        // attempts in this branch reuse this same instance, which was disconnected
                        // only when its login was refused.
                        objMailBeeL = new MailBee.ImapMail.Imap();
                        // A Connect that returns false is treated like a refused login: nothing is
                        // logged and the next host is tried.
                        if (objMailBeeL.Connect(Tab1SourceHost, portNo))
                            // Login to SERVER
                            if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                            {
                                // Success is stored in the shared flag before returning, and the
                                // connected client stays in objMailBeeL for the caller.
                                this.sourceLoginFlag = true;

                                return 0;
                            }
                            else
                            {
                                // The session is closed before falling through, so the next
                                // Connect on this same instance starts from a disconnected client.
                                bool successDisconnect = objMailBeeL.Disconnect();

                                // Login didn't work
                                nextFlag = true;

                                // try another URL
                            }
                        else
                            nextFlag = true;
                    }
                    catch (Exception ex)
                    {
                        // Formatting the exception object writes its full ToString text, including
                        // type and stack trace, to the error log. The exception is then swallowed
                        // so the next host can still be tried.
                        string sErrorMsg = string.Format("Error: {0}", ex);
                        LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                        nextFlag = true;
                    }
                    #endregion
                    #region Tab1 - Gmail 2
                    // Try second URL
                    if (nextFlag)
                    {
                        // Each attempt has its own try, so an exception in one host's Connect or
                        // login never skips the attempts after it.
                        try
                        {
                            // Cleared so that only this attempt's failure enables the third
                            // attempt.
                            nextFlag = false;
                            // The second host comes from the imapURL_Gmail2 field, while the port
                            // stays the one the caller supplied.
                            if (objMailBeeL.Connect(imapURL_Gmail2, portNo))
                                // Login to SERVER
                                if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                                {
                                    this.sourceLoginFlag = true;

                                    return 0;
                                }
                                else
                                {
                                    bool successDisconnect = objMailBeeL.Disconnect();

                                    // Login didn't work
                                    nextFlag = true;

                                    // try another URL
                                }
                            else
                                nextFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string sErrorMsg = string.Format("Error: {0}", ex);
                            // The log call's result is captured in resultLog but does not affect
                            // the flow, which continues to the third host either way.
                            bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                            nextFlag = true;
                        }
                    }
                    #endregion
                    #region Tab1 - Gmail 3
                    // Try third URL
                    if (nextFlag)
                    {
                        try
                        {
                            nextFlag = false;

                            // This is the last host for this service. If it also fails, control
                            // drops to the common failure exit after the branches.
                            if (objMailBeeL.Connect(imapURL_Gmail3, portNo))
                                // Login to SERVER
                                if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                                {
                                    this.sourceLoginFlag = true;

                                    return 0;
                                }
                                else
                                {
                                    bool successDisconnect = objMailBeeL.Disconnect();

                                    // Login didn't work
                                    nextFlag = true;
                                }
                            else
                                nextFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string sErrorMsg = string.Format("Error: {0}", ex);
                            bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                            nextFlag = true;
                        }
                    }
                    #endregion
                }
                else if (selectedSource == EmailServiceType.EMAIL_SERVICE_AOL)
                {
                    #region Tab1 - Aol 1

                    // Try first URL
                    try
                    {
                        // This is the same three-step sequence as the EMAIL_SERVICE_GMAIL branch:
                        // the caller's host, then imapURL_Aol2, then imapURL_Aol3, all on the
                        // caller's port.
                        objMailBeeL = new MailBee.ImapMail.Imap();
                        if (objMailBeeL.Connect(Tab1SourceHost, portNo))
                            // Login to SERVER
                            if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                            {
                                this.sourceLoginFlag = true;

                                return 0;
                            }
                            else
                            {
                                bool successDisconnect = objMailBeeL.Disconnect();

                                // Login didn't work
                                nextFlag = true;

                                // try another URL
                            }
                        else
                            nextFlag = true;
                    }
                    catch (Exception ex)
                    {
                        string sErrorMsg = string.Format("Error: {0}", ex);
                        LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                        nextFlag = true;
                    }
                    #endregion
                    #region Tab1 - Aol 2
                    // Try second URL
                    if (nextFlag)
                    {
                        try
                        {
                            nextFlag = false;
                            // The second fallback host is read from a field, so changing the hosts
                            // for this service means changing imapURL_Aol2 and imapURL_Aol3, not
                            // this method.
                            if (objMailBeeL.Connect(imapURL_Aol2, portNo))
                                // Login to SERVER
                                if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                                {
                                    this.sourceLoginFlag = true;

                                    return 0;
                                }
                                else
                                {
                                    bool successDisconnect = objMailBeeL.Disconnect();

                                    // Login didn't work
                                    nextFlag = true;

                                    // try another URL
                                }
                            else
                                nextFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string sErrorMsg = string.Format("Error: {0}", ex);
                            bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                            nextFlag = true;
                        }
                    }
                    #endregion
                    #region Tab1 - Aol 3
                    // Try third URL
                    if (nextFlag)
                    {
                        try
                        {
                            nextFlag = false;

                            // This is the final attempt for this service, and a failure here ends
                            // at -1000.
                            if (objMailBeeL.Connect(imapURL_Aol3, portNo))
                                // Login to SERVER
                                if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                                {
                                    this.sourceLoginFlag = true;

                                    return 0;
                                }
                                else
                                {
                                    bool successDisconnect = objMailBeeL.Disconnect();

                                    // Login didn't work
                                    nextFlag = true;
                                }
                            else
                                nextFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string sErrorMsg = string.Format("Error: {0}", ex);
                            bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                            nextFlag = true;
                        }
                    }
                    #endregion
                }
                else if (selectedSource == EmailServiceType.EMAIL_SERVICE_ROGERS)
                {
                    #region Tab1 - Rogers 1

                    // Try first URL
                    try
                    {
                        // This service tries the caller's host and then two hosts derived from the
                        // caller's input, instead of fixed fallback fields.
                        objMailBeeL = new MailBee.ImapMail.Imap();
                        if (objMailBeeL.Connect(Tab1SourceHost, portNo))
                            // Login to SERVER
                            if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                            {
                                this.sourceLoginFlag = true;

                                return 0;
                            }
                            else
                            {
                                bool successDisconnect = objMailBeeL.Disconnect();

                                // Login didn't work
                                nextFlag = true;

                                // try another URL
                            }
                        else
                            nextFlag = true;
                    }
                    catch (Exception ex)
                    {
                        string sErrorMsg = string.Format("Error: {0}", ex);
                        LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                        nextFlag = true;
                    }
                    #endregion
                    #region Tab1 - Rogers 2
                    // Try second URL
                    if (nextFlag)
                    {
                        try
                        {
                            nextFlag = false;
                            // The second host is the caller's host with every occurrence of
                            // "imapnorthamerica." removed, for example
                            // "imapnorthamerica.example.net" becomes "example.net". If the text is
                            // absent, the same host is simply retried.
                            string ds = Tab1SourceHost;
                            ds = ds.Replace("imapnorthamerica.", "");
                            if (objMailBeeL.Connect(ds, portNo))
                                // Login to SERVER
                                if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                                {
                                    this.sourceLoginFlag = true;

                                    return 0;
                                }
                                else
                                {
                                    bool successDisconnect = objMailBeeL.Disconnect();

                                    // Login didn't work
                                    nextFlag = true;

                                    // try another URL
                                }
                            else
                                nextFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string sErrorMsg = string.Format("Error: {0}", ex);
                            bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                            nextFlag = true;
                        }
                    }
                    #endregion
                    #region Tab1 - Rogers 3
                    // Try third URL
                    if (nextFlag)
                    {
                        try
                        {
                            nextFlag = false;
                            string ds = Tab1SourceHost;
                            int i = Tab1SourceEmail.IndexOf("@");
                            if (i != -1) {
                                ds = Tab1SourceEmail.Substring(i+1);
                            }
                            if (objMailBeeL.Connect(ds, portNo))
                                // Login to SERVER
                                if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                                {
                                    this.sourceLoginFlag = true;

                                    return 0;
                                }
                                else
                                {
                                    // After this refused login the branch ends and the method goes
                                    // to the failure exit.
                                    objMailBeeL.Disconnect();

                                    // Login didn't work
                                    nextFlag = true;
                                }
                            else
                                nextFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string sErrorMsg = string.Format("Error: {0}", ex);
                            bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                            nextFlag = true;
                        }
                    }
                    #endregion
                }
                else if (selectedSource == EmailServiceType.EMAIL_SERVICE_YAHOO)
                {
                    #region Tab1 - Yahoo 1

                    // Try first URL
                    try
                    {
                        // This is the same three-host pattern again, with imapURL_Yahoo2 and
                        // imapURL_Yahoo3 as the fallbacks on the caller's port.
                        objMailBeeL = new MailBee.ImapMail.Imap();
                        if (objMailBeeL.Connect(Tab1SourceHost, portNo))
                            // Login to SERVER
                            if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                            {
                                this.sourceLoginFlag = true;

                                return 0;
                            }
                            else
                            {
                                bool successDisconnect = objMailBeeL.Disconnect();

                                // Login didn't work
                                nextFlag = true;

                                // try another URL
                            }
                        else
                            nextFlag = true;
                    }
                    catch (Exception ex)
                    {
                        string sErrorMsg = string.Format("Error: {0}", ex);
                        LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                        nextFlag = true;
                    }
                    #endregion
                    #region Tab1 - Yahoo 2
                    // Try second URL
                    if (nextFlag)
                    {
                        try
                        {
                            nextFlag = false;
                            // It reuses the instance from the first attempt, as in the other
                            // fixed-fallback branches.
                            if (objMailBeeL.Connect(imapURL_Yahoo2, portNo))
                                // Login to SERVER
                                if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                                {
                                    this.sourceLoginFlag = true;

                                    return 0;
                                }
                                else
                                {
                                    bool successDisconnect = objMailBeeL.Disconnect();

                                    // Login didn't work
                                    nextFlag = true;

                                    // try another URL
                                }
                            else
                                nextFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string sErrorMsg = string.Format("Error: {0}", ex);
                            bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                            nextFlag = true;
                        }
                    }
                    #endregion
                    #region Tab1 - Yahoo 3
                    // Try third URL
                    if (nextFlag)
                    {
                        try
                        {
                            nextFlag = false;

                            if (objMailBeeL.Connect(imapURL_Yahoo3, portNo))
                                // Login to SERVER
                                if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                                {
                                    this.sourceLoginFlag = true;

                                    return 0;
                                }
                                else
                                {
                                    bool successDisconnect = objMailBeeL.Disconnect();

                                    // Login didn't work
                                    nextFlag = true;
                                }
                            else
                                nextFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string sErrorMsg = string.Format("Error: {0}", ex);
                            LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                            nextFlag = true;
                        }
                    }
                    #endregion
                }
                else if (selectedSource == EmailServiceType.EMAIL_SERVICE_OUTLOOK
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_BELL
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_TELUS
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_HOTMAIL
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_ICLOUD
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_SHAW
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_VIDEOTRON
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_COGECO
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_SYMPATICO
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_COMCAST
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_VERIZON
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_ATT
                    || selectedSource == EmailServiceType.EMAIL_SERVICE_GMX)
                {
                    #region Tab1 - Other 1

                    // Try first URL
                    try
                    {
                        // The thirteen services listed above share a four-step sequence. First the
                        // caller's host and port, then the same host on port 993, then the host
                        // with "imapnorthamerica." removed on the caller's port, then the email's
                        // domain on the caller's port.
                        objMailBeeL = new MailBee.ImapMail.Imap();
                        if (objMailBeeL.Connect(Tab1SourceHost, portNo))
                            // Login to SERVER
                            if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                            {
                                this.sourceLoginFlag = true;

                                return 0;
                            }
                            else
                            {
                                bool successDisconnect = objMailBeeL.Disconnect();

                                // Login didn't work
                                nextFlag = true;

                                // try another port
                            }
                        else
                            nextFlag = true;
                    }
                    catch (Exception ex)
                    {
                        string sErrorMsg = string.Format("Error: {0}", ex);
                        bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                        nextFlag = true;
                    }
                    #endregion
                    #region Tab1 - Other 2
                    // Try the same URL on another port
                    if (nextFlag)
                    {
                        try
                        {
                            // Unlike the other fallbacks, this attempt builds a new client. The
                            // instance stored in objMailBeeL by the first attempt is dropped in
                            // whatever state it was left.
                            objMailBeeL = new MailBee.ImapMail.Imap();
                            // Port 993 is fixed here regardless of Tab1SourcePort. When the caller
                            // already gave 993, this repeats the first attempt with a new client.
                            if (objMailBeeL.Connect(Tab1SourceHost, 993))
                                // Login to SERVER
                                if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                                {
                                    this.sourceLoginFlag = true;

                                    return 0;
                                }
                                else
                                {
                                    bool successDisconnect = objMailBeeL.Disconnect();

                                    // Login didn't work
                                    nextFlag = true;

                                    // try another URL
                                }
                            else
                                nextFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string sErrorMsg = string.Format("Error: {0}", ex);
                            bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                            nextFlag = true;
                        }
                    }
                    #endregion
                    #region Tab1 - Other 3
                    // Try third URL
                    if (nextFlag)
                    {
                        try
                        {
                            nextFlag = false;
                            // This is the same prefix stripping as the EMAIL_SERVICE_ROGERS second
                            // attempt, but it connects on the caller's port rather than 993 and
                            // reuses the client created for the 993 attempt.
                            string ds = Tab1SourceHost;
                            ds = ds.Replace("imapnorthamerica.", "");
                            if (objMailBeeL.Connect(ds, portNo))
                                // Login to SERVER
                                if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                                {
                                    this.sourceLoginFlag = true;

                                    return 0;
                                }
                                else
                                {
                                    bool successDisconnect = objMailBeeL.Disconnect();

                                    // Login didn't work
                                    nextFlag = true;

                                    // try another URL
                                }
                            else
                                nextFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string sErrorMsg = string.Format("Error: {0}", ex);
                            bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                            nextFlag = true;
                        }
                    }
                    #endregion
                    #region Tab1 - Other 4 - Portion after the @ sign
                    // Try fourth URL
                    if (nextFlag)
                    {
                        try
                        {
                            nextFlag = false;
                            string ds = Tab1SourceHost;
                            // The host is the domain after the first @, as in the
                            // EMAIL_SERVICE_ROGERS third attempt. Without an @ it falls back to
                            // the caller's host.
                            int i = Tab1SourceEmail.IndexOf("@");
                            if (i != -1) {
                                ds = Tab1SourceEmail.Substring(i+1);
                            }
                            if (objMailBeeL.Connect(ds, portNo))
                                // Login to SERVER
                                if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                                {
                                    this.sourceLoginFlag = true;

                                    return 0;
                                }
                                else
                                {
                                    bool successDisconnect = objMailBeeL.Disconnect();

                                    // Login didn't work
                                    nextFlag = true;
                                }
                            else
                                nextFlag = true;
                        }
                        catch (Exception ex)
                        {
                            string sErrorMsg = string.Format("Error: {0}", ex);
                            bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                            nextFlag = true;
                        }
                    }
                    #endregion
                }
                else
                {
                    #region Tab1 - Default - Portion before the @ sign

                    // Try first URL
                    try
                    {
                        // Any service not listed above uses only the caller's host and port and
                        // varies the user name instead: first the full address, then only the part
                        // before the @.
                        nextFlag = false;
                        objMailBeeL = new MailBee.ImapMail.Imap();
                        if (objMailBeeL.Connect(Tab1SourceHost, portNo))
                            // Login to SERVER
                            if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail, Tab1SourcePass, false))
                            {
                                this.sourceLoginFlag = true;

                                return 0;
                            }
                            else
                            {
                                bool successDisconnect = objMailBeeL.Disconnect();

                                // Login didn't work
                                nextFlag = true;

                                // Try to login a second time using only the user name
                                int iAtPos = Tab1SourceEmail.IndexOf("@");
                                if (iAtPos != -1 && objMailBeeL.Connect(Tab1SourceHost, portNo))
                                {
                                    if (LoginSourceMailBee(objMailBeeL, Tab1SourceEmail.Substring(0, iAtPos), Tab1SourcePass, false))
                                    {
                                        this.sourceLoginFlag = true;

                                        return 0;
                                    }
                                    // This is reached only when the short-name login is also
                                    // refused. The method then falls to the failure exit.
                                    objMailBeeL.Disconnect();
                                }
                            }
                        else
                            nextFlag = true;
                    }
                    catch (Exception ex)
                    {
                        // An exception from the first Connect or login leads to the same
                        // short-name retry, carried out inside this catch.
                        string sErrorMsg = string.Format("Error: {0}", ex);
                        LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                        // Extract the part before the @ sign
                        string sEmailPart = "";
                        // The nested try keeps a failure during the retry from reaching the outer
                        // catch. Such a failure is logged here and the method still ends through
                        // the normal failure exit.
                        try
                        {
                            int iPos = Tab1SourceEmail.IndexOf("@");
                            if (iPos != -1)
                            {
                                sEmailPart = Tab1SourceEmail.Substring(0, iPos);

                                try
                                {
                                    // The client may be in any state after the exception, so the
                                    // disconnect is attempted and any error from it is ignored
                                    // before reconnecting.
                                    bool successDisconnect = objMailBeeL.Disconnect();
                                }
                                catch { }

                                // Try to login a second time using only the user name
                                nextFlag = false;

                                // The retry reuses the same instance with the caller's host and
                                // port. Only the login name differs from the first attempt.
                                if (objMailBeeL.Connect(Tab1SourceHost, portNo))
                                    // Login to SERVER
                                    if (LoginSourceMailBee(objMailBeeL, sEmailPart, Tab1SourcePass, false))
                                    {
                                        this.sourceLoginFlag = true;

                                        return 0;
                                    }
                                    else
                                    {
                                        bool successDisconnect = objMailBeeL.Disconnect();

                                        // Login didn't work
                                        nextFlag = true;
                                    }
                                else
                                    nextFlag = true;
                            }
                        }
                        catch (Exception innerEx)
                        {
                            // Only the retry's own exception is logged here. The first exception
                            // was already written above, so one failed default login can produce
                            // two log entries.
                            string sInnerErrorMsg = string.Format("Error: {0}", innerEx);
                            bool resultLog = LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sInnerErrorMsg);
                        }
                    }
                    #endregion
                }

                // Didn't work, return
                this.sourceLoginFlag = false;

                // This is reached only after every attempt in the chosen branch has failed, since
                // each success returns 0 directly. -1000 is the single failure code, so callers
                // cannot tell which host or step failed.
                return -1000;
            }
            catch (Exception ex)
            {
                // This uses the same logging format as the per-attempt catches, so unexpected
                // exceptions such as a bad port appear in the log alongside connection errors.
                string sErrorMsg = string.Format("Error: {0}", ex);
                LogDll.WriteErrorLog(LogDll.LOGERRORLOG_PREFIX + sErrorMsg);

                this.sourceLoginFlag = false;

                // The result matches the normal failure exit, so the caller sees one failure value
                // whether the attempts failed or an exception escaped.
                return -1000;
            }
        }// End of Tab1NextThread_LoginForLib2

    }
}

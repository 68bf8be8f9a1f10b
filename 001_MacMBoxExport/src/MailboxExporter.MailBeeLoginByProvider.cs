/*
 * Logs in to a source mailbox through the MailBee IMAP client, choosing the connection attempts by
 * an exact provider code in selectedSource. Each attempt creates or reuses an Imap client,
 * connects to a host and port, and calls LoginSourceMailBee; a failed login disconnects, and a
 * caught exception is written to LogDll's error log with a scenario tag naming the attempt. The
 * client is handed back through the ref parameter, so the caller holds whichever instance was
 * created last, connected and logged in when the result is TaskSucceeded. The class field
 * sourceLoginFlag is set before the success return and before the final return. The result is
 * TaskSucceeded on the first successful login, ProcessCompleted when every attempt in the chosen
 * branch ends without one, and ProcessNotRunning when an exception escapes the per-attempt
 * handlers.
 */
using System;
using Microsoft.VisualBasic;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// The port arrives as text and is parsed here. Host, email and password are used exactly
        /// as given, except in the IMAP_4.2 and on-premises branches, which strip line breaks
        /// first. The MessageLog value returned, not the ref client, tells the caller whether a
        /// login happened.
        /// </summary>
        public int Tab1NextThread_LoginForLib1(ref MailBee.ImapMail.Imap objMailBee, string Tab1SourceEmail, string Tab1SourcePass, string Tab1SourceHost, string Tab1SourcePort, string selectedSource)
        {
            // Every connect and login below sits in its own try block. This outer handler
            // therefore catches mainly errors from parsing the port and from the first client
            // construction.
            try
            {
                int Port = 143;
                // int.Parse throws on null, empty or non-numeric text, or on a value beyond the
                // int range. For example, "993" gives 993, while "" or "99999999999" throws and
                // ends in the outer catch with ProcessNotRunning. Surrounding spaces are accepted,
                // so " 143 " still parses.
                Port = int.Parse(Tab1SourcePort);
                // Gates the fallback blocks in each branch. Every attempt below sets it to false
                // when its connect returns false, when its login fails or when it catches an
                // exception.
                bool TryOtherPort = true;
                // Overwrites whatever instance the caller passed in. Any earlier connection
                // reachable through that variable is not closed here.
                objMailBee = new MailBee.ImapMail.Imap();
                // Provider codes are compared with ==, so a match must be exact, including case,
                // spaces and underscores. Any other value, null included, falls through to the
                // final else branch.
                if (selectedSource == "G GMAIL___")
                {
                    // This branch always uses port 993 on the entered host. The port parsed from
                    // Tab1SourcePort is not used by this branch.
                    Port = 993;
                    try
                    {
                        objMailBee = new MailBee.ImapMail.Imap();
                        // A false return from Connect and a thrown exception both clear the flag.
                        // Either way control falls through to the common return at the end of the
                        // method.
                        if (objMailBee.Connect(Tab1SourceHost, Port))
                        {
                            // Only a true login result ends the method here. The client then stays
                            // connected and reaches the caller through the ref parameter. The last
                            // argument is true in every login call in this method.
                            if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                            {
                                sourceLoginFlag = true;
                                return MessageLog.TaskSucceeded;
                            }
                            else
                                objMailBee.Disconnect();
                            // This assignment sits outside the else above, so it also runs after a
                            // failed login has disconnected.
                            TryOtherPort = false;
                        }
                        else
                        {
                            TryOtherPort = false;
                        }
                    }
                    catch (Exception et)
                    {
                        // Formatting the exception with {0} calls its ToString, so the log line
                        // carries the exception type, message and stack trace, not only the
                        // message.
                        string san = string.Format("{0}", et);
                        // The bool returned by WriteErrorLog is stored but not read. The text
                        // after the line break tags which attempt failed, which is the only way to
                        // tell these log entries apart.
                        bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- defaultlogin failed.");
                        TryOtherPort = false;
                    }

                    // When the flag is still set, this block tries the fixed host imap.gmail.com
                    // on 993 with the existing client, without creating a new one.
                    if (TryOtherPort == true)
                    {
                        try
                        {
                            TryOtherPort = false;
                            Port = 993;
                            if (objMailBee.Connect("imap.gmail.com", Port))
                            {
                                if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                                {
                                    sourceLoginFlag = true;
                                    return MessageLog.TaskSucceeded;
                                }
                                else
                                {
                                    objMailBee.Disconnect();
                                    TryOtherPort = false;
                                }
                            }
                            else
                            {
                                TryOtherPort = false;
                            }
                        }
                        catch (Exception et)
                        {
                            string san = string.Format("{0}", et);
                            bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- Gmail 993 failed.");
                            TryOtherPort = false;
                        }
                    }
                    // When the flag is still set, this block tries imap.gmail.com on port 143 with
                    // the same client.
                    if (TryOtherPort == true)
                    {
                        try
                        {
                            TryOtherPort = false;
                            Port = 143;
                            if (objMailBee.Connect("imap.gmail.com", Port))
                            {
                                if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                                {
                                    sourceLoginFlag = true;
                                    return MessageLog.TaskSucceeded;
                                }
                                else
                                {
                                    objMailBee.Disconnect();
                                    TryOtherPort = false;
                                }
                            }
                            else
                            {
                                TryOtherPort = false;
                            }
                        }
                        catch (Exception et)
                        {
                            string san = string.Format("{0}", et);
                            bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- Gmail 143 failed.");
                            TryOtherPort = false;
                        }
                    }
                }
                else if (selectedSource == "I IMAP_4.1___")
                {
                    try
                    {
                        // Unlike the Gmail branch, this one connects to the entered host on the
                        // port parsed from Tab1SourcePort.
                        objMailBee = new MailBee.ImapMail.Imap();
                        if (objMailBee.Connect(Tab1SourceHost, Port))
                        {
                            if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                            {
                                sourceLoginFlag = true;
                                return MessageLog.TaskSucceeded;
                            }
                            else
                                objMailBee.Disconnect();

                            TryOtherPort = false;
                        }
                        else
                        {
                            TryOtherPort = false;
                        }
                    }
                    catch (Exception et)
                    {
                        string san = string.Format("{0}", et);
                        bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- IMAP default failed.");
                        TryOtherPort = false;
                    }
                    // When the flag is still set, this block tries the entered host on 993, and
                    // the next block tries it on 143. Both reuse the client from the first
                    // attempt.
                    if (TryOtherPort == true)
                    {
                        try
                        {
                            TryOtherPort = false;
                            Port = 993;
                            if (objMailBee.Connect(Tab1SourceHost, Port))
                            {
                                if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                                {
                                    sourceLoginFlag = true;
                                    return MessageLog.TaskSucceeded;
                                }
                                else
                                {
                                    objMailBee.Disconnect();
                                    TryOtherPort = false;
                                }
                            }
                            else
                            {
                                TryOtherPort = false;
                            }
                        }
                        catch (Exception et)
                        {
                            string san = string.Format("{0}", et);
                            bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- IMAP_1 993 failed.");
                            TryOtherPort = false;
                        }
                    }
                    if (TryOtherPort == true)
                    {
                        try
                        {
                            TryOtherPort = false;
                            Port = 143;
                            if (objMailBee.Connect(Tab1SourceHost, Port))
                            {
                                if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                                {
                                    sourceLoginFlag = true;
                                    return MessageLog.TaskSucceeded;
                                }
                                else
                                {
                                    objMailBee.Disconnect();
                                    TryOtherPort = false;
                                }
                            }
                            else
                            {
                                TryOtherPort = false;
                            }
                        }
                        catch (Exception et)
                        {
                            string san = string.Format("{0}", et);
                            bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- IMAP_1 143 failed.");
                            TryOtherPort = false;
                        }
                    }
                }
                else if (selectedSource == "I IMAP_4.2___")
                {
                    try
                    {
                        // Line breaks are stripped only when the text contains a CR LF pair,
                        // because the check uses Contains. For example, "a\r\nb\n" loses the pair
                        // and then the stray "\n", leaving "ab". A value ending in a lone "\n" or
                        // "\r" is left unchanged. A null value throws here, is caught below and
                        // logged as unreachable, and the method then returns ProcessCompleted.
                        if (Tab1SourceEmail.Contains(Constants.vbCrLf))
                        {
                            Tab1SourceEmail = Tab1SourceEmail.Replace(Constants.vbCrLf, "");
                            // The "\n" pass removes newlines left over after the pairs are gone.
                            // Constants.vbLf is the same character, so its pass finds nothing
                            // more.
                            Tab1SourceEmail = Tab1SourceEmail.Replace("\n", "");
                            Tab1SourceEmail = Tab1SourceEmail.Replace(Constants.vbLf, "");
                        }
                        if (Tab1SourcePass.Contains(Constants.vbCrLf))
                        {
                            Tab1SourcePass = Tab1SourcePass.Replace(Constants.vbCrLf, "");
                            Tab1SourcePass = Tab1SourcePass.Replace("\n", "");
                            Tab1SourcePass = Tab1SourcePass.Replace(Constants.vbLf, "");
                        }
                        if (Tab1SourceHost.Contains(Constants.vbCrLf))
                        {
                            Tab1SourceHost = Tab1SourceHost.Replace(Constants.vbCrLf, "");
                            Tab1SourceHost = Tab1SourceHost.Replace("\n", "");
                            Tab1SourceHost = Tab1SourceHost.Replace(Constants.vbLf, "");
                        }

                        TryOtherPort = false;
                        // The client is created only after the cleanup, so the cleaned host and
                        // credentials are what reach Connect and LoginSourceMailBee.
                        objMailBee = new MailBee.ImapMail.Imap();
                        if (objMailBee.Connect(Tab1SourceHost, Port))
                        {
                            if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                            {
                                sourceLoginFlag = true;
                                return MessageLog.TaskSucceeded;
                            }
                            else
                                objMailBee.Disconnect();
                        }
                        else
                        {
                            TryOtherPort = false;
                        }
                    }
                    catch (Exception et)
                    {
                        string san = string.Format("{0}", et);
                        bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- IMAP_2 failed.");
                        TryOtherPort = false;
                    }

                    if (TryOtherPort == true)
                    {
                        try
                        {
                            TryOtherPort = false;
                            // When no '@' is present, the whole email text is used as the host
                            // name.
                            string Domname = Tab1SourceEmail;
                            int Dom = Tab1SourceEmail.IndexOf("@");

                            if (Dom != -1)
                            {
                                Domname = Tab1SourceEmail.Substring(Dom + 1);

                            }
                            if (objMailBee.Connect(Domname, Port))
                            {
                                if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                                {
                                    sourceLoginFlag = true;
                                    return MessageLog.TaskSucceeded;
                                }
                                else
                                {
                                    objMailBee.Disconnect();
                                    TryOtherPort = false;
                                }
                            }
                            else
                            {
                                TryOtherPort = false;
                            }
                        }
                        catch (Exception et)
                        {
                            string san = string.Format("{0}", et);
                            bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- IMAP 2 nd_cred failed.");
                            TryOtherPort = false;
                        }
                    }
                }
                else if (selectedSource == "P POP3___")
                {
                    try
                    {
                        // This branch also uses the IMAP client class. It makes one attempt on the
                        // entered host and parsed port, with no line-break cleanup and no
                        // fallback.
                        objMailBee = new MailBee.ImapMail.Imap();
                        if (objMailBee.Connect(Tab1SourceHost, Port))
                        {
                            if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                            {
                                sourceLoginFlag = true;
                                return MessageLog.TaskSucceeded;
                            }
                            else
                                objMailBee.Disconnect();

                            TryOtherPort = false;
                        }
                        else
                        {
                            TryOtherPort = false;
                        }
                    }
                    catch (Exception et)
                    {
                        string san = string.Format("{0}", et);
                        bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- POP3 failed.");
                        TryOtherPort = false;
                    }
                }
                else if (selectedSource == "OME_ON-PREM")
                {
                    try
                    {
                        // This is the same CR LF cleanup as the IMAP_4.2 branch, with the same
                        // rule: a value holding only "\n" or "\r" is passed through unchanged.
                        if (Tab1SourceEmail.Contains(Constants.vbCrLf))
                        {
                            Tab1SourceEmail = Tab1SourceEmail.Replace(Constants.vbCrLf, "");
                            Tab1SourceEmail = Tab1SourceEmail.Replace("\n", "");
                            Tab1SourceEmail = Tab1SourceEmail.Replace(Constants.vbLf, "");
                        }
                        if (Tab1SourcePass.Contains(Constants.vbCrLf))
                        {
                            Tab1SourcePass = Tab1SourcePass.Replace(Constants.vbCrLf, "");
                            Tab1SourcePass = Tab1SourcePass.Replace("\n", "");
                            Tab1SourcePass = Tab1SourcePass.Replace(Constants.vbLf, "");
                        }
                        if (Tab1SourceHost.Contains(Constants.vbCrLf))
                        {
                            Tab1SourceHost = Tab1SourceHost.Replace(Constants.vbCrLf, "");
                            Tab1SourceHost = Tab1SourceHost.Replace("\n", "");
                            Tab1SourceHost = Tab1SourceHost.Replace(Constants.vbLf, "");
                        }

                        TryOtherPort = false;
                        // This branch makes one attempt on the cleaned host with the parsed port.
                        // A failed connect or login falls through to the common return at the end.
                        objMailBee = new MailBee.ImapMail.Imap();
                        if (objMailBee.Connect(Tab1SourceHost, Port))
                        {
                            if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                            {
                                sourceLoginFlag = true;
                                return MessageLog.TaskSucceeded;
                            }
                            else
                                objMailBee.Disconnect();
                        }
                        else
                        {
                            TryOtherPort = false;
                        }
                    }
                    catch (Exception et)
                    {
                        string san = string.Format("{0}", et);
                        bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- OME failed.");
                        TryOtherPort = false;
                    }
                }
                else if (selectedSource == "Y Yimap")
                {
                    try
                    {
                        // The flag is cleared before connecting, and this branch has no later
                        // block that reads it. The result is a single attempt with no input
                        // cleanup.
                        TryOtherPort = false;
                        objMailBee = new MailBee.ImapMail.Imap();
                        if (objMailBee.Connect(Tab1SourceHost, Port))
                        {
                            if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                            {
                                sourceLoginFlag = true;
                                return MessageLog.TaskSucceeded;
                            }
                            else
                                objMailBee.Disconnect();
                        }
                        else
                        {
                            TryOtherPort = false;
                        }
                    }
                    catch (Exception et)
                    {
                        string san = string.Format("{0}", et);
                        bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- Yimap failed.");
                        TryOtherPort = false;
                    }
                }
                else
                {
                    try
                    {
                        // For unmatched codes, the first attempt uses the entered host and parsed
                        // port. The later blocks, each gated by the flag, try port 993, then the
                        // host with "mail." removed, then the domain taken from the email.
                        objMailBee = new MailBee.ImapMail.Imap();
                        if (objMailBee.Connect(Tab1SourceHost, Port))
                        {
                            if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                            {
                                sourceLoginFlag = true;
                                return MessageLog.TaskSucceeded;
                            }
                            else
                                objMailBee.Disconnect();

                            TryOtherPort = false;
                        }
                        else
                        {
                            TryOtherPort = false;
                        }
                    }
                    catch (Exception et)
                    {
                        string san = string.Format("{0}", et);
                        bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- OTHER first failed.");
                        TryOtherPort = false;
                        // Disconnect and Dispose have their own try with an empty catch, so a
                        // client that never connected cannot throw out of this handler. Unless a
                        // later block replaces it, this disposed instance is what the caller's ref
                        // variable holds on return.
                        try
                        {
                            bool Log_out = objMailBee.Disconnect();
                            objMailBee.Dispose();
                        }
                        catch
                        {
                        }
                    }
                    if (TryOtherPort == true)
                    {
                        try
                        {
                            // Each fallback in this branch creates a fresh client. A disposed one
                            // left by an earlier handler is therefore never reused.
                            objMailBee = new MailBee.ImapMail.Imap();
                            // The port is fixed at 993 here, whatever Tab1SourcePort held.
                            if (objMailBee.Connect(Tab1SourceHost, 993))
                            {
                                if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                                {
                                    sourceLoginFlag = true;
                                    return MessageLog.TaskSucceeded;
                                }
                                else
                                    objMailBee.Disconnect();
                                TryOtherPort = false;
                            }
                            else
                            {
                                TryOtherPort = false;
                            }
                        }
                        catch (Exception et)
                        {
                            string san = string.Format("{0}", et);
                            bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- OTHER 993 failed.");
                            TryOtherPort = false;
                            try
                            {
                                bool Log_out = objMailBee.Disconnect();
                                objMailBee.Dispose();
                            }
                            catch
                            {
                            }
                        }
                    }
                    if (TryOtherPort == true)
                    {
                        try
                        {
                            TryOtherPort = false;
                            string Tab1SourceHost1 = Tab1SourceHost;
                            // Replace removes every occurrence, not just a leading one.
                            // "mail.example.com" becomes "example.com", and
                            // "imap.mail.example.com" becomes "imap.example.com". A host without
                            // "mail." is unchanged, so the attempt repeats the first host.
                            Tab1SourceHost1 = Tab1SourceHost1.Replace("mail.", "");
                            objMailBee = new MailBee.ImapMail.Imap();
                            // This attempt uses the parsed Port variable, not a fixed number.
                            if (objMailBee.Connect(Tab1SourceHost1, Port))
                            {
                                if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                                {
                                    sourceLoginFlag = true;
                                    return MessageLog.TaskSucceeded;
                                }
                                else
                                    objMailBee.Disconnect();
                                TryOtherPort = false;
                            }
                            else
                            {
                                TryOtherPort = false;
                            }
                        }

                        catch (Exception et)
                        {
                            string san = string.Format("{0}", et);
                            bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- OTHER 143 failed.");
                            TryOtherPort = false;
                            try
                            {
                                bool Log_out = objMailBee.Disconnect();
                                objMailBee.Dispose();
                            }
                            catch
                            {
                            }
                        }
                    }
                    if (TryOtherPort == true)
                    {
                        try
                        {
                            TryOtherPort = false;
                            string Tab1SourceHost1 = Tab1SourceHost;
                            int dpsferan = Tab1SourceEmail.IndexOf("@");
                            if (dpsferan != -1)
                            {
                                Tab1SourceHost1 = Tab1SourceEmail.Substring(dpsferan + 1);
                            }

                            // A fresh client is made here as well. The handler below only logs,
                            // with no Disconnect or Dispose as in the earlier handlers of this
                            // branch.
                            objMailBee = new MailBee.ImapMail.Imap();
                            if (objMailBee.Connect(Tab1SourceHost1, Port))
                            {
                                if (LoginSourceMailBee(objMailBee, Tab1SourceEmail, Tab1SourcePass, true))
                                {
                                    sourceLoginFlag = true;
                                    return MessageLog.TaskSucceeded;
                                }
                                else
                                    objMailBee.Disconnect();

                                TryOtherPort = false;
                            }
                            else
                            {
                                TryOtherPort = false;
                            }
                        }
                        catch (Exception et)
                        {
                            string san = string.Format("{0}", et);
                            bool t_log = LogDll.WriteErrorLog("Server Not Reachable. Check whether the server name entered is correct." + san + Constants.vbCrLf + "Scenario :- OTHER 3 rd failed.");
                            TryOtherPort = false;
                        }
                    }
                }

                sourceLoginFlag = true;
                // This return is reached only after every attempt in the selected branch has ended
                // without a successful login. Callers tell this apart from a login by the value
                // returned, ProcessCompleted rather than TaskSucceeded.
                return MessageLog.ProcessCompleted;
            }
            catch (Exception et)
            {
                // Reached when Tab1SourcePort does not parse, or when another error occurs outside
                // the per-attempt handlers.
                string san = string.Format("{0}", et);
                bool t_log = LogDll.WriteErrorLog("Some processes are running in background.Hence cannot process the last command." + san);
                // This is the only place the method returns ProcessNotRunning.
                return MessageLog.ProcessNotRunning;
            }
        }
    }
}

/*
 * Logs in to a source IMAP mailbox through Aspose.Email and hands the client back to the caller
 * through the ref parameter. For each named provider it tries up to three server host names in
 * turn. Each failed attempt is written to the error log with LogDll.atmm() in front and its own
 * LogDll suffix after it, so the log shows which step failed. When every attempt fails, the text
 * of the first exception sets the status code: 3 when it mentions that IMAP access is disabled, 5
 * when it mentions OAuth, otherwise -1. Providers not in the named lists get one attempt with
 * automatic security and two connection probes that can return 7 or 9. Success sets
 * sourceLoginFlag and returns 0.
 */
using Aspose.Email.Clients.Imap;
using Aspose.Email.Clients;
using System;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        //จัดการ thread login เข้า email อันต้นทาง
        public int Tab1NextThread_LoginDll(ref ImapClient imapClient, string Tab1SourceEmail, string Tab1SourcePass, string Tab1SourceHost
                        , string Tab1SourcePort, string selectedSource)
        {
            // The outer try catches anything the provider branches do not handle, including
            // int.Parse failing on a port that is empty or not numeric, and maps it to the same 3,
            // 5 or -1 codes.
            try
            {
                int port = 0;
                // A port such as "993" parses to 993. Text such as "abc" throws a FormatException,
                // which ends at the outer catch and normally returns -1.
                port = int.Parse(Tab1SourcePort);

                // Provider names are compared as exact, case-sensitive strings, so "gmail" in
                // lower case is not matched here and falls through to the final else branch.
                if (selectedSource == "Gmail")
                {
                    try
                    {
                        // The first attempt always uses the host exactly as the user entered it.
                        // Every attempt in the named branches then sets the same 30000 timeout on
                        // the new client.
                        imapClient = new ImapClient(Tab1SourceHost, port, Tab1SourceEmail, Tab1SourcePass);
                        imapClient.Timeout = 30000;

                    }
                    catch (Exception ex) //การล็อกอิน วิธีแรกที่ได้ผล
                    {

                        // An interpolated exception calls ex.ToString(), so the text holds the
                        // type, message, inner exceptions and stack trace. The later substring
                        // checks search all of that text.
                        string ErrorText = string.Format($"{ex}");
                        Boolean flag = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText + LogDll.chuye());
                        try
                        {
                            // When the constructor throws, the assignment never happens, so
                            // imapClient still holds whatever the caller passed in by ref, or a
                            // client whose Timeout setter failed. That object is disposed before
                            // it is replaced, and the null-conditional call skips a null
                            // reference.
                            imapClient?.Dispose();
                            // The second attempt keeps the port and credentials and only swaps the
                            // host for a fixed Gmail server name.
                            imapClient = new ImapClient("imap.gmail.com", port, Tab1SourceEmail, Tab1SourcePass);
                            imapClient.Timeout = 30000;

                        }
                        catch (Exception ex2) //การล็อกอิน วิธีที่สอง
                        {
                            string ErrorText2 = string.Format($"{ex2}");
                            Boolean flag2 = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText2 + LogDll.alertty());
                            try
                            {
                                imapClient?.Dispose();
                                imapClient = new ImapClient("imap.googlemail.com", port, Tab1SourceEmail, Tab1SourcePass);
                                imapClient.Timeout = 30000;

                            }
                            catch (Exception ex3) //การล็อกอิน วิธีที่สาม
                            {
                                string ErrorText3 = string.Format($"{ex3}");
                                Boolean flag3 = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText3 + LogDll.theFive());
                                // All three attempts have failed. The variable is disposed but not
                                // set to null, so the caller gets back a disposed object, or null,
                                // together with the error code.
                                imapClient?.Dispose();

                                // The code is chosen from ErrorText, the first attempt's
                                // exception, not the later ones. For example, if the first failure
                                // mentions "IMAP access is disabled" the result is 3 even when the
                                // third attempt failed for another reason. The disabled check runs
                                // before the OAuth check, so text that contains both phrases gives
                                // 3.
                                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    return 3;

                                }
                                else if (ErrorText.IndexOf("OAuth", 0, StringComparison.OrdinalIgnoreCase) != -1) //เอาไว้เรียกออพชั่น OAuth
                                {
                                    return 5;
                                }

                                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    return 3;

                                }
                                // Neither phrase was found in the first exception's text, so the
                                // failure is reported as a generic -1.
                                return -1;

                            }
                        }
                    }
                }
                else if (selectedSource == "Yandex")
                {
                    // Yandex follows the same three-step pattern as Gmail, falling back to the
                    // fixed .com host and then the .ru host.
                    try
                    {
                        imapClient = new ImapClient(Tab1SourceHost, port, Tab1SourceEmail, Tab1SourcePass);
                        imapClient.Timeout = 30000;

                    }
                    catch (Exception ex) //การล็อกอิน วิธีแรกที่ได้ผลไม่ได้ใส่ใน else
                    {

                        string ErrorText = string.Format($"{ex}");
                        Boolean flag = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText + LogDll.and());
                        try
                        {
                            imapClient?.Dispose();
                            imapClient = new ImapClient("imap.yandex.com", port, Tab1SourceEmail, Tab1SourcePass);
                            imapClient.Timeout = 30000;

                        }
                        catch (Exception ex2) //การล็อกอิน วิธีที่สอง
                        {
                            string ErrorText2 = string.Format($"{ex2}");
                            Boolean flag2 = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText2 + LogDll.huldx());
                            try
                            {
                                imapClient?.Dispose();
                                imapClient = new ImapClient("imap.yandex.ru", port, Tab1SourceEmail, Tab1SourcePass);
                                imapClient.Timeout = 30000;

                            }
                            catch (Exception ex3) //การล็อกอิน วิธีที่สาม
                            {
                                string ErrorText3 = string.Format($"{ex3}");
                                Boolean flag3 = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText3 + LogDll.jokeAbright());
                                imapClient?.Dispose();

                                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    return 3;

                                }
                                else if (ErrorText.IndexOf("OAuth", 0, StringComparison.OrdinalIgnoreCase) != -1) //เอาไว้เรียกออพชั่น OAuth
                                {
                                    return 5;
                                }

                                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    return 3;

                                }
                                return -1;

                            }
                        }
                    }
                }
                else if (selectedSource == "Yahoo")
                {
                    // Yahoo derives its fallback hosts instead of using fixed names. The second
                    // attempt removes "imap." from the entered host, and the third uses the domain
                    // part of the email address.
                    try
                    {
                        imapClient = new ImapClient(Tab1SourceHost, port, Tab1SourceEmail, Tab1SourcePass);
                        imapClient.Timeout = 30000;

                    }
                    catch (Exception ex) //การล็อกอิน วิธีแรกที่ได้ผลไม่ได้ใส่ใน else
                    {

                        string ErrorText = string.Format($"{ex}");
                        Boolean flag = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText + LogDll.lio());
                        try
                        {
                            imapClient?.Dispose();
                            string newStr = Tab1SourceHost;
                            // Replace removes every occurrence of "imap.", not only a leading one.
                            // For example, "imap.mail.yahoo.com" becomes "mail.yahoo.com". If the
                            // host has no "imap.", this attempt repeats the first one unchanged.
                            newStr = newStr.Replace("imap.", "");
                            imapClient = new ImapClient(newStr, port, Tab1SourceEmail, Tab1SourcePass);
                            imapClient.Timeout = 30000;

                        }
                        catch (Exception ex2) //การล็อกอิน วิธีที่สอง
                        {
                            string ErrorText2 = string.Format($"{ex2}");
                            Boolean flag2 = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText2 + LogDll.maw());
                            try
                            {
                                imapClient?.Dispose();
                                string ServerStr = Tab1SourceHost;//ตัด@ออก
                                int index = Tab1SourceEmail.IndexOf("@");
                                if (index != -1)
                                {
                                    ServerStr = Tab1SourceEmail.Substring(index + 1);
                                }

                                imapClient = new ImapClient(ServerStr, port, Tab1SourceEmail, Tab1SourcePass);
                                imapClient.Timeout = 30000;

                            }
                            catch (Exception ex3) //การล็อกอิน วิธีที่สาม
                            {
                                string ErrorText3 = string.Format($"{ex3}");
                                Boolean flag3 = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText3 + LogDll.nathannn());
                                imapClient?.Dispose();

                                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    return 3;

                                }
                                else if (ErrorText.IndexOf("OAuth", 0, StringComparison.OrdinalIgnoreCase) != -1) //เอาไว้เรียกออพชั่น OAuth
                                {
                                    return 5;
                                }

                                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    return 3;

                                }
                                return -1;



                            }
                        }
                    }
                }
                else if (selectedSource == "AOL")
                {
                    // AOL uses fixed fallback hosts, the .com server and then the .co.uk server,
                    // with the same port and credentials.
                    try
                    {
                        imapClient = new ImapClient(Tab1SourceHost, port, Tab1SourceEmail, Tab1SourcePass);
                        imapClient.Timeout = 30000;

                    }
                    catch (Exception ex) //การล็อกอิน วิธีแรกที่ได้ผลไม่ได้ใส่ใน else
                    {

                        string ErrorText = string.Format($"{ex}");
                        Boolean flag = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText + LogDll.juju());
                        try
                        {
                            imapClient?.Dispose();
                            imapClient = new ImapClient("imap.aol.com", port, Tab1SourceEmail, Tab1SourcePass);
                            imapClient.Timeout = 30000;

                        }
                        catch (Exception ex2) //การล็อกอิน วิธีที่สอง
                        {
                            string ErrorText2 = string.Format($"{ex2}");
                            Boolean flag2 = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText2 + LogDll.atmmData());
                            try
                            {
                                imapClient?.Dispose();
                                imapClient = new ImapClient("imap.aol.co.uk", port, Tab1SourceEmail, Tab1SourcePass);
                                imapClient.Timeout = 30000;

                            }
                            catch (Exception ex3) //การล็อกอิน วิธีที่สาม
                            {
                                string ErrorText3 = string.Format($"{ex3}");
                                Boolean flag3 = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText3 + LogDll.good());
                                imapClient?.Dispose();

                                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    return 3;

                                }
                                else if (ErrorText.IndexOf("OAuth", 0, StringComparison.OrdinalIgnoreCase) != -1) //เอาไว้เรียกออพชั่น OAuth
                                {
                                    return 5;
                                }

                                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    return 3;

                                }
                                return -1;

                            }
                        }
                    }
                }
                else if (selectedSource == "Zoho" || selectedSource == "Office365" || selectedSource == "Fastmail"
                    || selectedSource == "Ymail" || selectedSource == "GMX" || selectedSource == "Amazon"
                    || selectedSource == "Icloud" || selectedSource == "Inbox" || selectedSource == "Shortmail"
                    || selectedSource == "Rediffmail" || selectedSource == "Mail.com" || selectedSource == "Mail.ru"
                    || selectedSource == "Outlook")
                {
                    // These providers share the Yahoo-style fallbacks: first the host without
                    // "imap.", then the domain after "@" in the address. The names must match the
                    // listed strings exactly, including case and punctuation such as "Mail.ru".
                    try
                    {
                        imapClient = new ImapClient(Tab1SourceHost, port, Tab1SourceEmail, Tab1SourcePass);
                        imapClient.Timeout = 30000;

                    }
                    catch (Exception ex) //การล็อกอิน วิธีแรกที่ได้ผลไม่ได้ใส่ใน else
                    {

                        string ErrorText = string.Format($"{ex}");
                        Boolean flag = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText + LogDll.kangthio());
                        try
                        {
                            imapClient?.Dispose();
                            string newStr = Tab1SourceHost;
                            newStr = newStr.Replace("imap.", "");
                            imapClient = new ImapClient(newStr, port, Tab1SourceEmail, Tab1SourcePass);
                            imapClient.Timeout = 30000;

                        }
                        catch (Exception ex2) //การล็อกอิน วิธีที่สอง
                        {
                            string ErrorText2 = string.Format($"{ex2}");
                            Boolean flag2 = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText2 + LogDll.atmmArr());
                            try
                            {
                                imapClient?.Dispose();
                                string ServerStr = Tab1SourceHost;
                                int index = Tab1SourceEmail.IndexOf("@");
                                if (index != -1)
                                {
                                    ServerStr = Tab1SourceEmail.Substring(index + 1);
                                }

                                imapClient = new ImapClient(ServerStr, port, Tab1SourceEmail, Tab1SourcePass);
                                imapClient.Timeout = 30000;

                            }
                            catch (Exception ex3) //การล็อกอิน วิธีที่สาม
                            {
                                string ErrorText3 = string.Format($"{ex3}");
                                Boolean flag3 = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText3 + LogDll.mad());
                                imapClient?.Dispose();

                                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    return 3;

                                }
                                else if (ErrorText.IndexOf("OAuth", 0, StringComparison.OrdinalIgnoreCase) != -1) //เอาไว้เรียกออพชั่น OAuth
                                {
                                    return 5;
                                }

                                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    return 3;

                                }
                                return -1;



                            }
                        }
                    }
                }
                else
                {

                    // Any other provider gets a single attempt with SecurityOptions set to Auto
                    // after construction, and no Timeout is set. A failure here returns at once,
                    // with the 3, 5 or -1 code taken from this one exception.
                    try
                    {
                        imapClient = new ImapClient(Tab1SourceHost, port, Tab1SourceEmail, Tab1SourcePass);
                        imapClient.SecurityOptions = SecurityOptions.Auto;

                    }
                    catch (Exception ex) //การล็อกอิน วิธีแรก
                    {
                        string ErrorText = string.Format($"{ex}");
                        Boolean flag = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText + LogDll.jaa());
                        if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            return 3;

                        }
                        else if (ErrorText.IndexOf("OAuth", 0, StringComparison.OrdinalIgnoreCase) != -1) //เอาไว้เรียกออพชั่น OAuth
                        {
                            return 5;
                        }

                        if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            return 3;

                        }
                        return -1;
                    }
                    //ตรวจสอบอีกรอบเพราะบางครั้งติด security ตอน login เป็น Clear จะหลุดมารอบสอง
                    try
                    {
                        // Reading AccessToken serves only as a probe. The value is discarded, and
                        // an exception is logged without stopping the login.
                        string test = imapClient.AccessToken;

                    }
                    catch (Exception ex2)
                    {
                        string ErrorText = string.Format($"{ex2}");
                        Boolean flag = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText + LogDll.jakaa());

                    }

                    try
                    {
                        // The discard reads CurrentConnection to confirm the client can report a
                        // connection. An exception here is logged and returns 7, which tells this
                        // failure apart from a construction failure.
                        _ = imapClient.CurrentConnection;
                    }
                    catch (Exception ex3)
                    {
                        string ErrorText = string.Format($"{ex3}");
                        Boolean flag = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText + LogDll.jakb());


                        return 7;
                    }

                    // A null client returns 9. Only the fixed LogDll.boomM() text is logged,
                    // because no exception exists to include.
                    if (imapClient == null)
                    {
                        Boolean flag2 = LogDll.WriteErrorLog(LogDll.boomM());
                        return 9;
                    }

                }//end else อื่นๆๆๆ

                // Only paths that did not return earlier reach this point. The class field is set
                // to true here, and this method never sets it back to false, so a later failed
                // call leaves an earlier true in place.
                sourceLoginFlag = true;
                return 0;
            }
            catch (Exception ex)
            {
                // Exceptions not handled in the provider branches land here. Its text is logged
                // with the LogDll.jakM() suffix and then mapped in the same order: disabled gives
                // 3, OAuth gives 5, anything else gives -1.
                string ErrorText = string.Format($"{ex}");
                Boolean flag = LogDll.WriteErrorLog(LogDll.atmm() + ErrorText + LogDll.jakM());

                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return 3;

                }
                else if (ErrorText.IndexOf("OAuth", 0, StringComparison.OrdinalIgnoreCase) != -1) //เอาไว้เรียกออพชั่น OAuth
                {
                    return 5;
                }

                if (ErrorText.IndexOf("IMAP access is disabled", 0, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return 3;

                }
                return -1;
            }

        }
    }
}

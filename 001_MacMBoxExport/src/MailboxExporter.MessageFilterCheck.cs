/*
 * Decides whether one mailbox message should be exported by testing it against up to eight
 * optional filters, each switched on by one of the boolean parameters: a date range, sender text,
 * To, CC and BCC lists, subject text, body text and a size limit on the message saved as EML. Each
 * enabled filter adds one to a count of active filters and, if the message meets it, one to a
 * count of passed filters. The method returns true only when at least one filter is enabled and
 * every enabled filter passed, so the filters combine as a logical AND. Each filter runs in its
 * own try block with exceptions swallowed, so an error inside one filter counts as that filter not
 * passing instead of stopping the check. The recipient and body filters read the class members
 * ToList, CcList, BccList, BodyListSource and BodyList, and all text matching goes through
 * FilterContains, so those members must be ready before the call.
 */
using System;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// date is the message date tested against nsDate1 and nsDate2; strFromCtrl and strSubCtrl
        /// are the sender and subject filter texts; dTab3Check1SizeCheckDouble with
        /// iTab3Check1SizeCheckType gives the size limit.
        /// </summary>
        public bool CheckMessageSave(DateTime date, Aspose.Email.MailMessage mailMessage, bool T3C11,DateTime nsDate1,DateTime nsDate2,bool T3C12,string strFromCtrl,bool T3C13,bool T3C14,bool T3C15,bool T3C16,bool T3C17,bool T3C18,string strSubCtrl,double dTab3Check1SizeCheckDouble,int iTab3Check1SizeCheckType)
        {           
            string strFromAdd = string.Empty;
            string strSubject = string.Empty;

            // If From or Subject is null, the exception is swallowed and the string stays empty,
            // which later makes an enabled sender or subject filter fail.
            try
            {
                strFromAdd = mailMessage.From.ToString();
            }
            catch { }
            try
            {
                strSubject = mailMessage.Subject.ToString();
            }
            catch { }

            // iExportFlagCount counts enabled filters and iFunctionChkCount counts passed ones;
            // the final decision compares the two.
            int iExportFlagCount = 0;
            int iFunctionChkCount = 0;

            try
            {
                DateTime dt1;
                DateTime dt2;
                if (T3C11 == true)
                {
                    // The count is raised before any step that can throw, so an exception in this
                    // block still leaves the filter counted as enabled but not passed.
                    iExportFlagCount = iExportFlagCount + 1;

                    // The time of day is dropped from the start bound, so the range begins at
                    // midnight of the start day.
                    dt1 = new DateTime(nsDate1.Year, nsDate1.Month, nsDate1.Day);
                    if (DateTime.Compare(date, dt1) >= 0)
                    {
                        // The end bound is midnight of the day after nsDate2 and the test is
                        // strictly less than, so the whole end day is included: a range from day 5
                        // to day 7 accepts any time from day 5 00:00 up to but not including day 8
                        // 00:00.
                        dt2 = new DateTime(nsDate2.Year, nsDate2.Month, nsDate2.Day).AddDays(1);
                        if (DateTime.Compare(date, dt2) < 0)
                        {
                            iFunctionChkCount = iFunctionChkCount + 1;
                        }
                    }
                }
            }
            catch { }

            try
            {
                if (T3C12 == true)
                {
                    iExportFlagCount = iExportFlagCount + 1;
                    if (strFromAdd.Length > 0)
                    {
                        String strFromAdd1 = strFromAdd.Trim();
                    }

                    string strFrom = strFromCtrl;
                    // An empty sender string or empty filter text leaves the filter unpassed while
                    // still counted, so the whole check returns false.
                    if (strFromAdd.Length > 0)
                    {
                        if (strFrom.Length > 0)
                        {
                            if (FilterContains(strFromAdd, strFrom))
                            {
                                iFunctionChkCount = iFunctionChkCount + 1;
                            }
                        }
                    }                    
                }
            }
            catch { }

            try
            {
                if (T3C13 == true)
                {
                    iExportFlagCount = iExportFlagCount + 1;
                    // iFlag records whether any pair matched; one match is enough and later pairs
                    // cannot clear it.
                    int iFlag = 0;
                    Aspose.Email.MailAddressCollection mailAddressTo = new Aspose.Email.MailAddressCollection();
                    mailAddressTo = mailMessage.To;                    
                    // Every filter entry is tried against every To address, so an empty ToList or
                    // a message with no To addresses fails this filter.
                    foreach (string item in ToList)
                    {
                        foreach (Aspose.Email.MailAddress item1 in mailAddressTo)
                        {
                            string strToAdd = item1.ToString();
                            if (strToAdd.Length > 0)
                            {
                                String strToAdd1 = strToAdd.Trim();
                                strToAdd = strToAdd.Replace(Convert.ToChar(0x3C), ' ');
                                strToAdd = strToAdd.Replace(Convert.ToChar(0x3E), ' ');
                                strToAdd = strToAdd.Replace(Convert.ToChar(0x40), ' ');
                                strToAdd = strToAdd.Replace(Convert.ToChar(0x2C), ' ');
                                strToAdd = strToAdd.Replace(Convert.ToChar(0x21), ' ');
                                strToAdd = strToAdd.Replace(Convert.ToChar(0x23), ' ');
                                strToAdd = strToAdd.Replace(Convert.ToChar(0x24), ' ');
                                strToAdd = strToAdd.Replace(Convert.ToChar(0x25), ' ');
                                strToAdd = strToAdd.Replace(Convert.ToChar(0x5E), ' ');
                                strToAdd = strToAdd.Replace(Convert.ToChar(0x26), ' ');
                                strToAdd = strToAdd.Replace(Convert.ToChar(0x7C), ' ');
                            }
                            // The match uses the address's own ToString text as the first argument
                            // and the filter entry as the second.
                            if (FilterContains(item1.ToString(), item))
                            {
                                iFlag = 1;
                            }

                        }
                    }
                    if (iFlag == 1)
                    {
                        iFunctionChkCount = iFunctionChkCount + 1;
                    }
                }
            }
            catch { }

            try
            {
                if (T3C14 == true)
                {
                    iExportFlagCount = iExportFlagCount + 1;

                    // The subject has a fixed set of characters replaced by spaces before
                    // matching, so filter text containing those characters cannot match them in
                    // the subject.
                    if (strSubject.Length > 0)
                    {
                        strSubject.Trim();
                        strSubject = strSubject.Replace(Convert.ToChar(0x3C), ' ');
                        strSubject = strSubject.Replace(Convert.ToChar(0x3E), ' ');
                        strSubject = strSubject.Replace(Convert.ToChar(0x40), ' ');
                        strSubject = strSubject.Replace(Convert.ToChar(0x2C), ' ');
                        strSubject = strSubject.Replace(Convert.ToChar(0x21), ' ');
                        strSubject = strSubject.Replace(Convert.ToChar(0x23), ' ');
                        strSubject = strSubject.Replace(Convert.ToChar(0x24), ' ');
                        strSubject = strSubject.Replace(Convert.ToChar(0x5E), ' ');
                        strSubject = strSubject.Replace(Convert.ToChar(0x26), ' ');
                        strSubject = strSubject.Replace(Convert.ToChar(0x7C), ' ');
                        strSubject = strSubject.Replace(Convert.ToChar(0x2F), ' ');
                    }

                    string strSub = strSubCtrl;
                    if (strSubject.Length > 0)
                    {
                        // As with the sender filter, an empty subject or empty filter text leaves
                        // this filter unpassed.
                        if (strSub.Length > 0)
                        {
                            if (FilterContains(strSubject, strSub))
                            {
                                iFunctionChkCount = iFunctionChkCount + 1;
                            }
                        }
                    }                    
                }
            }
            catch { }

            try
            {
                if (T3C15 == true)
                {
                    iExportFlagCount = iExportFlagCount + 1;
                    int iFlag = 0;
                    Aspose.Email.MailAddressCollection mailAddressCC = new Aspose.Email.MailAddressCollection();
                    mailAddressCC = mailMessage.CC;
                    
                    // Same any-pair matching as the To filter, here between CcList entries and the
                    // message's CC addresses.
                    foreach (string item in CcList)
                    {
                        foreach (Aspose.Email.MailAddress item1 in mailAddressCC)
                        {
                            string strCcAdd = item1.ToString();
                            if (strCcAdd.Length > 0)
                            {
                                String strCcAdd1 = strCcAdd.Trim();
                                strCcAdd = strCcAdd.Replace(Convert.ToChar(0x3C), ' ');
                                strCcAdd = strCcAdd.Replace(Convert.ToChar(0x3E), ' ');
                                strCcAdd = strCcAdd.Replace(Convert.ToChar(0x40), ' ');
                                strCcAdd = strCcAdd.Replace(Convert.ToChar(0x2C), ' ');
                                strCcAdd = strCcAdd.Replace(Convert.ToChar(0x21), ' ');
                                strCcAdd = strCcAdd.Replace(Convert.ToChar(0x23), ' ');
                                strCcAdd = strCcAdd.Replace(Convert.ToChar(0x24), ' ');
                                strCcAdd = strCcAdd.Replace(Convert.ToChar(0x25), ' ');
                                strCcAdd = strCcAdd.Replace(Convert.ToChar(0x5E), ' ');
                                strCcAdd = strCcAdd.Replace(Convert.ToChar(0x26), ' ');
                                strCcAdd = strCcAdd.Replace(Convert.ToChar(0x7C), ' ');
                            }

                            if (FilterContains(item1.ToString(), item))
                            {
                                iFlag = 1;
                            }
                        }
                    }
                    if (iFlag == 1)
                    {
                        iFunctionChkCount = iFunctionChkCount + 1;
                    }
                }
            }
            catch { }

            try
            {
                if (T3C16 == true)
                {
                    iExportFlagCount = iExportFlagCount + 1;
                    int iFlag = 0;
                    Aspose.Email.MailAddressCollection mailAddressBcc = new Aspose.Email.MailAddressCollection();
                    mailAddressBcc = mailMessage.Bcc;
                    
                    // Same any-pair matching, here between BccList entries and the message's BCC
                    // addresses.
                    foreach (string item in BccList)
                    {
                        foreach (Aspose.Email.MailAddress item1 in mailAddressBcc)
                        {
                            string strBccAdd = item1.ToString();
                            if (strBccAdd.Length > 0)
                            {
                                String strCcAdd1 = strBccAdd.Trim();
                                strBccAdd = strBccAdd.Replace(Convert.ToChar(0x3C), ' ');
                                strBccAdd = strBccAdd.Replace(Convert.ToChar(0x3E), ' ');
                                strBccAdd = strBccAdd.Replace(Convert.ToChar(0x40), ' ');
                                strBccAdd = strBccAdd.Replace(Convert.ToChar(0x2C), ' ');
                                strBccAdd = strBccAdd.Replace(Convert.ToChar(0x21), ' ');
                                strBccAdd = strBccAdd.Replace(Convert.ToChar(0x23), ' ');
                                strBccAdd = strBccAdd.Replace(Convert.ToChar(0x24), ' ');
                                strBccAdd = strBccAdd.Replace(Convert.ToChar(0x25), ' ');
                                strBccAdd = strBccAdd.Replace(Convert.ToChar(0x5E), ' ');
                                strBccAdd = strBccAdd.Replace(Convert.ToChar(0x26), ' ');
                                strBccAdd = strBccAdd.Replace(Convert.ToChar(0x7C), ' ');
                            }

                            if (FilterContains(item1.ToString(), item))
                            {
                                iFlag = 1;
                            }
                        }
                    }
                    if (iFlag == 1)
                    {
                        iFunctionChkCount = iFunctionChkCount + 1;
                    }
                }
            }
            catch { }
            try
            {
                if (T3C17 == true)
                {
                    iExportFlagCount = iExportFlagCount + 1;
                    int iFlag = 0;
                    // This call runs before the loops read BodyListSource and BodyList, so any
                    // state it sets on those members is in place for the matching below.
                    GetEmailFromMessageBody(mailMessage.Body);
                    foreach (string itemSource in BodyListSource)
                    {
                        // Each BodyList entry is passed as the first argument and each
                        // BodyListSource entry as the second; one matching pair passes the filter.
                        foreach (string itemInput in BodyList)
                        {
                            if (FilterContains(itemInput, itemSource))
                            {
                                iFlag = 1;
                            }                            
                        }
                    }
                    if (iFlag == 1)
                    {
                        iFunctionChkCount = iFunctionChkCount + 1;
                    }
                }
            }
            catch { }

            try
            {
                if ((T3C18 == true))
                {
                    iExportFlagCount = iExportFlagCount + 1;
                    int iFlag = 0;

                    System.IO.MemoryStream stream = new System.IO.MemoryStream();

                    // The limit is compared against the length of the message serialized as EML
                    // into memory, not against any size field of the message.
                    mailMessage.Save(stream, Aspose.Email.SaveOptions.DefaultEml);
                    System.Int64 streamLenght = stream.Length;

                    // The limit starts as the value times 1024; type 1 multiplies by 1024 again
                    // and type 2 by 1024 twice more, and any other type keeps the first step. For
                    // example 2.5 with type 1 gives 2.5 × 1024 × 1024 = 2621440 bytes.
                    double dSize = dTab3Check1SizeCheckDouble * 1024;

                    if (iTab3Check1SizeCheckType == 1)
                    {
                        dSize = dSize * 1024;
                    }
                    if (iTab3Check1SizeCheckType == 2)
                    {
                        dSize = dSize * 1024 * 1024;
                    }
                    // Convert.ToInt64 rounds the product to a whole number and throws on overflow,
                    // for example with a very large value and type 2; the exception is swallowed
                    // and the filter counts as failed.
                    System.Int64 iSize = Convert.ToInt64(dSize);
                    // The test is strictly smaller, so a message exactly at the limit fails this
                    // filter.
                    if (streamLenght<iSize)
                    {
                        iFlag = 1;
                    }
                    if (iFlag == 1)
                    {
                        iFunctionChkCount = iFunctionChkCount + 1;
                    }
                }
            }
            catch { }
            
            // With no filter enabled the message is not exported, even though nothing rejected it.
            if (iExportFlagCount == 0)
            {
                return false;
            }
            // Both counts must match: for example, three enabled filters with two passed gives 3 ≠
            // 2 and returns false.
            if (iFunctionChkCount > 0 && iExportFlagCount == iFunctionChkCount)
            {
                return true;
            }
            return false;
        }
    }
}

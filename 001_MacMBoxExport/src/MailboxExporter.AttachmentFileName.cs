/*
 * Builds the output file name for one mail attachment by joining the sender address, subject and a
 * timestamp with the attachment's base name, in an order picked by a numeric naming option.
 * Subject, sender, attachment name and timestamp are each extracted in their own try block, so a
 * failure in one is logged and leaves only that piece empty or defaulted. The extension is split
 * off early and appended last, so the naming patterns never place text after it. The timestamp
 * comes from the MAPI message, with the MailMessage date as a fallback.
 */
using Aspose.Email.Mapi;
using System;
using System.Linq;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// mapiMessage supplies the delivery or submit time, mailMessages supplies subject, sender
        /// and the fallback date, and iFileNo appears only in the placeholder name used when
        /// nothing usable remains; the result is the assembled name plus the original extension.
        /// </summary>
        public string GetAttName(Aspose.Email.Mapi.MapiMessage mapiMessage, Aspose.Email.MailMessage mailMessages, string strAttachmentName, int iFileNo, int SelectedNamingCon)
        {
            // Get the Attachment Name and Replce invalid Chars
            string strFinalFileName = string.Empty;
            string strSub = string.Empty;
            string strFrom = string.Empty;

            string strName = string.Empty;
            string strExt = string.Empty;

            string strDay = string.Empty;
            string strMonth = string.Empty;
            string strYear = string.Empty;
            string strHour = string.Empty;
            string strMin = string.Empty;
            string strSec = string.Empty;

            #region 5 sub extract subject and from

            try
            {
                if (mailMessages.Subject != null)
                {
                    // Subjects of five characters or fewer, such as "Hi", leave strSub empty, so
                    // case 0 with attachment "Invoice.pdf" yields "_Invoice.pdf" because the
                    // leading underscore is not trimmed.
                    if (mailMessages.Subject.ToString().Length > 5)
                    {
                        strSub = mailMessages.Subject.ToString().Trim();
                        strSub = ReplaceInvalidChars(strSub); // Call function to replace invalid chars
                    }
                }
            }
            catch (Exception ex)
            {
                string logmeessage = string.Format("Exception :", ex);
                // The log result is not used; strSub keeps whatever value it had before the
                // failure, usually empty.
                bool blnLog = LogDll.WriteErrorLog("Error in GetAttName Error: " + logmeessage + " when the item processing.");
            }

            try
            {
                if (mailMessages.From != null)
                {
                    // The length test is on the whole From text, but only the bare address is kept
                    // for the name.
                    if (mailMessages.From.ToString().Length > 5)
                    {
                        strFrom = mailMessages.From.Address.ToString().Trim();
                        strFrom = ReplaceInvalidChars(strFrom); // Call function to replace invalid chars
                    }
                }
            }
            catch (Exception ex)
            {
                string logmeessage = string.Format("Exception :", ex);
                bool blnLog = LogDll.WriteErrorLog("Error in GetAttName Error: " + logmeessage + " when the item processing.");
            }
            #endregion

            #region 1 extract the exactly attachment name
            //Extract the exactly attachment name.
            try
            {
                if (strAttachmentName != null && strAttachmentName.Trim().Length > 0)
                {
                    string str = strAttachmentName.Trim();
                    str = ReplaceInvalidChars(str); // Call function to replace invalid chars
                    // LastIndexOf means only the final dot splits, so "report.final.pdf" becomes
                    // name "report.final" and extension ".pdf".
                    int iExtPos = str.LastIndexOf('.');

                    // Requiring a position above zero keeps a leading-dot name such as ".profile"
                    // whole, with no extension.
                    if (iExtPos > 0)
                    {
                        // A trailing dot, as in "notes.", has no extension after it, so the whole
                        // string stays the name.
                        if (iExtPos < str.Length - 1)
                        {
                            strName = str.Substring(0, iExtPos);
                            strExt = str.Substring(iExtPos);
                        }
                        else
                        {
                            strName = str;
                            strExt = string.Empty;
                        }
                    }
                    else
                    {
                        strName = str;
                        strExt = string.Empty;
                    }
                }
                // Covers null, blank and whitespace-only attachment names, e.g. iFileNo 3 gives
                // "NoAttachmentName-3".
                if (strName.Length == 0)
                {
                    strName = "NoAttachmentName-"+ iFileNo.ToString();
                }
            }
            catch (Exception ex)
            {
                string strMsg = string.Format("Exception :", ex);
                // On any failure while splitting, the placeholder name is used and the extension
                // is dropped.
                strName = "NoAttachmentName-" + iFileNo.ToString();
                strExt = string.Empty;

                bool blnLog = LogDll.WriteErrorLog("Error in GetAttName Error: " + strMsg + " when the attatchment processing.");
            }
            #endregion

            #region 2 extract year,mouth,day from the date of email

            try
            {
                DateTime dt = mapiMessage.DeliveryTime;

                // Only an iDateType of 1 switches to the client submit time; every other value
                // keeps the delivery time.
                if (ConstantsDll.iDateType == 1)
                {
                    dt = mapiMessage.ClientSubmitTime;
                }

                strDay = dt.Day.ToString();
                if (strDay.Length == 1)
                {
                    strDay = strDay.Insert(0, "0");
                }

                strMonth = dt.Month.ToString();
                if (strMonth.Length == 1)
                {
                    strMonth = strMonth.Insert(0, "0");
                }

                // Years are padded to four digits, so year 987 becomes "0987"; day, month, hour,
                // minute and second are padded to two.
                strYear = dt.Year.ToString();
                if (strYear.Length == 1)
                {
                    strYear = strYear.Insert(0, "000");
                }
                else if (strYear.Length == 2)
                {
                    strYear = strYear.Insert(0, "00");
                }
                else if (strYear.Length == 3)
                {
                    strYear = strYear.Insert(0, "0");
                }
                strHour = dt.Hour.ToString();
                if (strHour.Length == 1)
                {
                    strHour = strHour.Insert(0, "0");
                }

                strMin = dt.Minute.ToString();
                if (strMin.Length == 1)
                {
                    strMin = strMin.Insert(0, "0");
                }
                strSec = dt.Second.ToString();
                if (strSec.Length == 1)
                {
                    strSec = strSec.Insert(0, "0");
                }
            }
            catch (Exception ex)
            {
                string logmeessage = string.Format("Exception :", ex);
                // Same padding rules as above, but reading MailMessage.Date; an exception thrown
                // here is not caught in this method and reaches the caller.
                strDay = mailMessages.Date.Day.ToString();
                if (strDay.Length == 1)
                {
                    strDay = strDay.Insert(0, "0");
                }

                strMonth = mailMessages.Date.Month.ToString();
                if (strMonth.Length == 1)
                {
                    strMonth = strMonth.Insert(0, "0");
                }

                strYear = mailMessages.Date.Year.ToString();
                if (strYear.Length == 1)
                {
                    strYear = strYear.Insert(0, "000");
                }
                else if (strYear.Length == 2)
                {
                    strYear = strYear.Insert(0, "00");
                }
                else if (strYear.Length == 3)
                {
                    strYear = strYear.Insert(0, "0");
                }
                strHour = mailMessages.Date.Hour.ToString();
                if (strHour.Length == 1)
                {
                    strHour = strHour.Insert(0, "0");
                }

                strMin = mailMessages.Date.Minute.ToString();
                if (strMin.Length == 1)
                {
                    strMin = strMin.Insert(0, "0");
                }
                strSec = mailMessages.Date.Second.ToString();
                if (strSec.Length == 1)
                {
                    strSec = strSec.Insert(0, "0");
                }

                bool blnLog = LogDll.WriteErrorLog("Error in GetAttName Error: " + logmeessage + " when the msg processing, default useing msg.date.");
            }

            // Order is day, month, year, hour, minute, second, so 5 March 2021 09:07:03 gives
            // "05_03_2021_09_07_03".
            string strDateYMDHMS = strDay + "_" + strMonth + "_" + strYear + "_" + strHour + "_" + strMin + "_" + strSec;
            #endregion

            // Assemble Filename according to the user's selection
            switch (SelectedNamingCon)
            {
                // Options 0 to 2 put one field before the name, 3 to 5 put it after, and 6 to 11
                // put sender, subject and date in six orders before the name; empty fields still
                // leave their underscores.
                case 0:
                    // SubJect
                    strFinalFileName = strSub + "_" + strName;
                    break;

                case 1:
                    // From
                    strFinalFileName = strFrom + "_" + strName;
                    break;

                case 2:
                    // Date
                    strFinalFileName = strDateYMDHMS + "_" + strName;
                    break;

                case 3:

                    strFinalFileName = strName + "_" + strSub;
                    break;

                case 4:

                    strFinalFileName = strName + "_" + strFrom;
                    break;

                case 5:

                    strFinalFileName = strName + "_" + strDateYMDHMS;
                    break;

                case 6:

                    strFinalFileName = strFrom + "_" + strSub + "_" + strDateYMDHMS + "_" + strName;
                    break;

                case 7:

                    strFinalFileName = strFrom + "_" + strDateYMDHMS + "_" + strSub + "_" + strName;
                    break;

                case 8:

                    strFinalFileName = strDateYMDHMS + "_" + strFrom + "_" + strSub + "_" + strName;
                    break;

                case 9:

                    strFinalFileName = strDateYMDHMS + "_" + strSub + "_" + strFrom + "_" + strName;
                    break;

                case 10:

                    strFinalFileName = strSub + "_" + strFrom + "_" + strDateYMDHMS + "_" + strName;
                    break;

                case 11:

                    strFinalFileName = strSub + "_" + strDateYMDHMS + "_" + strFrom + "_" + strName;
                    break;

                // Any option outside 0 to 11 uses the attachment name alone.
                default:

                    strFinalFileName = strName;
                    break;
            }

            // Only dots and spaces are trimmed from both ends, before the extension is added; a
            // name of "..." trims to empty and falls back to the placeholder.
            char[] charsToTrim = { '.', ' ' };
            strFinalFileName = strFinalFileName.Trim(charsToTrim);
            if (strFinalFileName.Length == 0)
            {
                strFinalFileName = "NoAttachmentName-" + iFileNo.ToString();
            }
            // The extension is appended after trimming, so its own dot is kept.
            strFinalFileName = strFinalFileName + strExt;

            return strFinalFileName;
        }
    }
}

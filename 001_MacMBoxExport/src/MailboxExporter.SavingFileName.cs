/*
 * Builds an output file name for one mail message from its subject, sender, delivery date and a
 * running file number, according to a numeric naming choice. Subject and sender text have
 * file-name-hostile characters turned into spaces, and date parts are zero-padded. Each part is
 * read in its own try block, so a failure there is logged and the part stays empty while the other
 * parts are still built. The date comes from the MAPI message's delivery time, or from the mail
 * message's Date if reading it throws.
 */
using System;
using Aspose.Email;
using Aspose.Email.Mapi;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the name without extension; SelectedNamingCon picks one of ten layouts, 0 to 9,
        /// and iFileNo is used only by layout 9.
        /// </summary>
        public string GetSavingName(MapiMessage mapiMessage, MailMessage mailMessages, int iFileNo, int SelectedNamingCon)
        {
            // Stays empty and is returned as-is when SelectedNamingCon is outside 0 to 9.
            string SavingNameFormate = string.Empty;
            string TitleName = string.Empty;
            string FromEmail = string.Empty;
            string strDateDay = string.Empty;
            string strDateMonth = string.Empty;
            string strDateYear = string.Empty;
            string strDateHour = string.Empty;
            string strDateMin = string.Empty;
            string strDateSec = string.Empty;


            // If reading the subject throws, for example when it is null, the error is logged and
            // TitleName stays empty, so layouts that use it get an empty part.
            try
            {
                if (mailMessages.Subject.ToString().Length > 0)
                {
                    TitleName = mailMessages.Subject.ToString();
                    string splitSubject1 = TitleName.Trim();
                    // Each of \ / : * ? < > | # % & becomes one space, so the length is kept; "Re:
                    // A/B" becomes "Re  A B", with two spaces where ": " was.
                    TitleName = TitleName.Replace(@"\", " ");// replace special characters
                    TitleName = TitleName.Replace(@"/", " ");
                    TitleName = TitleName.Replace(@":", " ");
                    TitleName = TitleName.Replace(@"*", " ");
                    TitleName = TitleName.Replace(@"?", " ");
                    TitleName = TitleName.Replace(@"<", " ");
                    TitleName = TitleName.Replace(@">", " ");
                    TitleName = TitleName.Replace(@"|", " ");
                    TitleName = TitleName.Replace(@"#", " ");
                    TitleName = TitleName.Replace(@"%", " ");
                    TitleName = TitleName.Replace(@"&", " ");
                }
            }
            catch (Exception Log)
            {
                // Logged and swallowed so the remaining name parts are still built.
                string mesg = String.Format("{0}", Log);
                LogDll.WriteErrorLog("Error in MboxToPdfM->" + mesg + "->Error in Script But Can Continue");
            }
            // The sender's string form gets the same character replacement as the subject, so
            // angle brackets around an address turn into spaces.
            try
            {
                if ((mailMessages.From).ToString().Length > 0)
                {
                    FromEmail = (mailMessages.From).ToString();
                    string splitSubject2 = FromEmail.Trim();
                    FromEmail = FromEmail.Replace(@"\", " ");// replace special characters
                    FromEmail = FromEmail.Replace(@"/", " ");
                    FromEmail = FromEmail.Replace(@":", " ");
                    FromEmail = FromEmail.Replace(@"*", " ");
                    FromEmail = FromEmail.Replace(@"?", " ");
                    FromEmail = FromEmail.Replace(@"<", " ");
                    FromEmail = FromEmail.Replace(@">", " ");
                    FromEmail = FromEmail.Replace(@"|", " ");
                    FromEmail = FromEmail.Replace(@"#", " ");
                    FromEmail = FromEmail.Replace(@"%", " ");
                    FromEmail = FromEmail.Replace(@"&", " ");
                }
            }
            catch (Exception Log)
            {
                string mesg = String.Format("{0}", Log);
                bool b1 = LogDll.WriteErrorLog("Error in MboxToPdfM->" + mesg + "->Error in Script But Can Continue");
            }
            // Pads each date part to a fixed width: two digits for day, month, hour, minute and
            // second, and four digits for the year.
            try
            {
                strDateDay = mapiMessage.DeliveryTime.Day.ToString();
                if (strDateDay.Length == 1)
                {
                    strDateDay = strDateDay.Insert(0, "0");
                }
                strDateMonth = mapiMessage.DeliveryTime.Month.ToString();
                if (strDateMonth.Length == 1)
                {
                    strDateMonth = strDateMonth.Insert(0, "0");
                }
                strDateYear = mapiMessage.DeliveryTime.Year.ToString();
                // Left-pads the year to four digits: year 5 gives "0005" and year 99 gives "0099".
                if (strDateYear.Length == 1)
                {
                    strDateYear = strDateYear.Insert(0, "000");
                }
                else if (strDateYear.Length == 2)
                {
                    strDateYear = strDateYear.Insert(0, "00");
                }
                else if (strDateYear.Length == 3)
                {
                    strDateYear = strDateYear.Insert(0, "0");
                }

                strDateHour = mapiMessage.DeliveryTime.Hour.ToString();
                if (strDateHour.Length == 1)
                {
                    strDateHour = strDateHour.Insert(0, "0");
                }
                strDateMin = mapiMessage.DeliveryTime.Minute.ToString();
                if (strDateMin.Length == 1)
                {
                    strDateMin = strDateMin.Insert(0, "0");
                }
                strDateSec = mapiMessage.DeliveryTime.Second.ToString();
                if (strDateSec.Length == 1)
                {
                    strDateSec = strDateSec.Insert(0, "0");
                }
            }
            catch (Exception Log)
            {
                // This fallback uses mailMessages.Date without padding, so 7 March gives day "7"
                // and month "3" rather than "07" and "03".
                string mesg = String.Format("{0}", Log);
                strDateDay = mailMessages.Date.Day.ToString();
                strDateMonth = mailMessages.Date.Month.ToString();
                strDateYear = mailMessages.Date.Year.ToString();
                strDateHour = mailMessages.Date.Hour.ToString();
                strDateMin = mailMessages.Date.Minute.ToString();
                strDateSec = mailMessages.Date.Second.ToString();
                bool b1 = LogDll.WriteErrorLog("Error in MboxToPdfM->" + mesg + "->Error in Script But Can Continue");
            }

            // Underscores separate the name parts, and hyphens separate the date fields.
            if (SelectedNamingCon == 0)//Subject+Date
            {
                SavingNameFormate = TitleName + '_' + strDateDay + '-' + strDateMonth + '-' + strDateYear;
            }
            else if (SelectedNamingCon == 1)//From+Subject+Year+Month+Day
            {
                SavingNameFormate = FromEmail + '_' + TitleName + '_' + strDateYear + '-' + strDateMonth + '-' + strDateDay;
            }
            else if (SelectedNamingCon == 2)//From+Subject+Date
            {
                SavingNameFormate = FromEmail + '_' + TitleName + '_' + strDateDay + '-' + strDateMonth + '-' + strDateYear;
            }
            else if (SelectedNamingCon == 3)//Date+From+Subject
            {
                SavingNameFormate = strDateDay + '-' + strDateMonth + '-' + strDateYear + '_' + FromEmail + '_' + TitleName;
            }
            else if (SelectedNamingCon == 4)//Year+Month+Day+Time+From+Subject
            {
                // For delivery time 7 March 2024 09:05:03 this gives "2024-03-07_09_05_03_"
                // followed by the sender and then the subject.
                SavingNameFormate = strDateYear + '-' + strDateMonth + '-' + strDateDay + '_' + strDateHour + '_' + strDateMin + '_' + strDateSec + '_' + FromEmail + '_' + TitleName;
            }
            else if (SelectedNamingCon == 5)//Year+Month+Day+Hour+Minute
            {
                // Hour and minute are joined without a separator, so 09:05 becomes "0905" and the
                // name is "2024-03-07-0905".
                SavingNameFormate = strDateYear + '-' + strDateMonth + '-' + strDateDay + '-' + strDateHour + strDateMin;
            }
            else if (SelectedNamingCon == 6)//From+Year+Month+Day+Hour+Minute
            {
                SavingNameFormate = FromEmail + '_' + strDateYear + '-' + strDateMonth + '-' + strDateDay + '-' + strDateHour + strDateMin;
            }
            else if (SelectedNamingCon == 7)//Month+Day+Year+Subject+From
            {
                SavingNameFormate = strDateMonth + '-' + strDateDay + '-' + strDateYear + '_' + TitleName + '_' + FromEmail;
            }
            else if (SelectedNamingCon == 8)//Year+Month+Day+From+Subject
            {
                SavingNameFormate = strDateYear + '-' + strDateMonth + '-' + strDateDay + '_' + FromEmail + '_' + TitleName;
            }
            else if (SelectedNamingCon == 9)//File number
            {
                // Uses only the running number, so a message with iFileNo 12 is named "12".
                SavingNameFormate = Convert.ToString(iFileNo);
            }
            // The caller gets the bare name, or an empty string when no layout matched.
            return SavingNameFormate;
        }


    }
}

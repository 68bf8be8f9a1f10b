/*
 * Builds export paths and bridges MailBee IMAP messages into Aspose mail objects. PrepareCsvPaths
 * derives a CSV file path and an attachment folder under the root DFP from a folder item, then
 * creates both directories. OpenThunderbirdMboxWriter opens a new mbox file with a writer over it.
 * A MailBee folder is selected and counted, and a message is re-read as an Aspose message through
 * a caller-supplied MemoryStream. Results return through ref parameters; only the mbox opener can
 * return 1.
 */
using System;
using System.IO;
using Aspose.Email.Storage.Mbox;
using MailBee.ImapMail;
using MailBee.Mime;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        public int PrepareCsvPaths(ref string strCsvFileName, ref string strCsvAttDir, string strTempItem, string DFP)
        {
            try
            {
                int intPosTempItem = 0;

                // LastIndexOf returns -1 when the separator is absent, and Substring(0) then
                // yields the whole item, so "Inbox" still gives DFP+TEN+"Inbox"+TEN+"Inbox"+CSV.
                intPosTempItem = strTempItem.LastIndexOf(ConstantsDll.TEN);
                if (intPosTempItem != 0)
                {
                    string strForlderName = "";
                    strForlderName = strTempItem.Substring(intPosTempItem + 1);
                    strCsvFileName = DFP + ConstantsDll.TEN + strTempItem + ConstantsDll.TEN + strForlderName + ConstantsDll.CSV;
                }
                else
                {
                    strCsvFileName = DFP + ConstantsDll.TEN + strTempItem + ConstantsDll.TEN + strTempItem + ConstantsDll.CSV;
                }

          try {
            strCsvAttDir = DFP + ConstantsDll.TEN + strTempItem + ConstantsDll.FINAL_EXP;
            // If either directory can't be created, both outputs fall back to the DFP root
            // instead, so callers still get usable paths.
            Directory.CreateDirectory(Path.GetDirectoryName(strCsvFileName));
            DirectoryInfo durseInfo = Directory.CreateDirectory(strCsvAttDir);
          } catch (System.Exception exx) {
            string exStr = string.Format(ConstantsDll.TWELVE, exx);
            bool returnValue = LogDll.WriteErrorLog(ConstantsDll.ONE_SEVEN_SIX + exStr + ConstantsDll.ERROR_PrepareCsvPaths);
            strCsvAttDir = DFP;
            strCsvFileName = DFP + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.CSV;
          }
            }
            catch (System.Exception ex)
            {
                string exStr = string.Format(ConstantsDll.TWELVE, ex);
                bool returnValue = LogDll.WriteErrorLog(ConstantsDll.ONE_SEVEN_SIX + exStr + ConstantsDll.ERROR_OpenThunderbirdMboxWriter);
            }

            // Always 0, even after a logged failure; callers must check the paths themselves.
            return 0;
        }

        public int OpenThunderbirdMboxWriter(ref FileStream writeStreamTB, String fileNameTB, ref MboxrdStorageWriter mboxrdStorageWriterTB)
        {
            try
            {
                // CreateNew throws if the file already exists, which lands in the catch and
                // returns 1.
                writeStreamTB = new FileStream(fileNameTB, FileMode.CreateNew, FileAccess.ReadWrite);
                mboxrdStorageWriterTB = new MboxrdStorageWriter(writeStreamTB, false);
            }
            catch (Exception ex)
            {
                string exStr = string.Format(ConstantsDll.ONE_THREE_FIVE, ex);
                bool returnValue = LogDll.WriteErrorLog(ConstantsDll.ONE_SEVEN_SIX + exStr + ConstantsDll.ERROR_OpenThunderbirdMboxWriter_M);

                return 1;
            }

            return 0;
        }

        public int SelectMailBeeFolderAndCount(ref Imap imapClientObjMailBee, ref int iTotMailBeeCount, string item)
        {
            bool ret1 = imapClientObjMailBee.SelectFolder(item);

            // MessageCount is read after SelectFolder, so it counts the folder just selected.
            iTotMailBeeCount = imapClientObjMailBee.MessageCount;

            return 0;
        }

        public int LoadMailBeeMessageAsAspose(ref MailMessage mailMessageMailBee, ref Aspose.Email.MailMessage mailMessage, ref MemoryStream streamMailBee)
        {
            bool ret3 = mailMessageMailBee.SaveMessage(streamMailBee);
            // SaveMessage leaves the position at the end; without rewinding, Load would read
            // nothing.
            streamMailBee.Position = 0;
            mailMessage = Aspose.Email.MailMessage.Load(streamMailBee);
            return 0;
        }

        private bool FilterContains(string text, string filter)
        {
            // An empty filter matches nothing rather than everything.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(filter))
            {
                return false;
            }

            return (text.IndexOf(filter, FilterCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) != -1);
        }
    }
}

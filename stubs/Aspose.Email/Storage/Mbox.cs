// Stand-in for Aspose.Email.Storage.Mbox (MboxStorageWriter, MboxrdStorageWriter): own code; MimeKit writes each message, the "From " lines and >From quoting are written here; not Aspose's code.
using System;
using System.IO;
using System.Text;
using MimeKit;

namespace Aspose.Email.Storage.Mbox
{
    // Writes an mbox file: each message after a "From sender date" line, ending with an empty line.
    public class MboxStorageWriter : IDisposable
    {
        readonly Stream stream;
        readonly bool leaveOpen;
        // mboxrd quotes every ">*From " line; plain mbox (mboxo) only "From " lines.
        readonly bool quoteQuoted;

        protected MboxStorageWriter(Stream stream, bool leaveOpen, bool quoteQuoted)
        {
            this.stream = stream;
            this.leaveOpen = leaveOpen;
            this.quoteQuoted = quoteQuoted;
        }

        public void WriteMessage(MailMessage message)
        {
            using var ms = new MemoryStream();
            var options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Unix;
            message.ToMimeMessage().WriteTo(options, ms);
            var sender = message.From?.Address;
            var date = message.Date == DateTime.MinValue ? DateTime.Now : message.Date;
            var sb = new StringBuilder();
            sb.Append("From ").Append(string.IsNullOrEmpty(sender) ? "MAILER-DAEMON" : sender.Replace(' ', '_')).Append(' ')
              .Append(date.ToUniversalTime().ToString("ddd MMM d HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
            var text = Encoding.Latin1.GetString(ms.ToArray());
            foreach (var line in text.Split('\n'))
            {
                int i = 0;
                while (quoteQuoted && i < line.Length && line[i] == '>')
                {
                    i++;
                }
                if (string.CompareOrdinal(line, i, "From ", 0, 5) == 0)
                {
                    sb.Append('>');
                }
                sb.Append(line).Append('\n');
            }
            if (!text.EndsWith("\n"))
            {
                sb.Append('\n');
            }
            var bytes = Encoding.Latin1.GetBytes(sb.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        public void Dispose()
        {
            stream.Flush();
            if (!leaveOpen)
            {
                stream.Dispose();
            }
        }
    }

    public class MboxrdStorageWriter : MboxStorageWriter
    {
        public MboxrdStorageWriter(Stream stream, bool leaveOpen) : base(stream, leaveOpen, true)
        {
        }
    }
}

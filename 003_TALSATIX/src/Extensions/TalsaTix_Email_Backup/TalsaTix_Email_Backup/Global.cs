using AppKit;
using MailBee.Mime;
using MailBee.POP3Mail;
using MailBee.SmtpMail;

namespace MacMBoxExport
{
	public delegate void UpDateProgressGlobal();
}

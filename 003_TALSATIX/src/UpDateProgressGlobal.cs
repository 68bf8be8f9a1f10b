/*
 * Declares a delegate type for callbacks taking no arguments and returning nothing.
 */
using AppKit;
using MailBee.Mime;

namespace MacMBoxExport
{
	public delegate void UpDateProgressGlobal();
}

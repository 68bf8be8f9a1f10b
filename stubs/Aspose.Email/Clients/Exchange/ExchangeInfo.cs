// Stand-in for Aspose.Email (Aspose.Email.Clients.Exchange: folder, message, page and mailbox info types): own code; not Aspose's code.
using System;
using System.Collections.Generic;

namespace Aspose.Email.Clients.Exchange
{
    public enum MessageInfoType
    {
        EMail,
        Contact,
        Appointment,
        Task
    }

    public enum DeletionOptions
    {
        MoveToDeletedItems
    }

    public interface IExchangeClientBase : IDisposable
    {
        // Milliseconds a request may take.
        int Timeout { get; set; }
    }

    public class ExchangeFolderInfo
    {
        public string Uri { get; internal set; }
        public string DisplayName { get; internal set; }
        public int TotalCount { get; internal set; }
    }

    public class ExchangeFolderInfoCollection : List<ExchangeFolderInfo>
    {
    }

    public class ExchangeMessageInfo
    {
        public string UniqueUri { get; internal set; }
        public MessageInfoType MessageInfoType { get; internal set; }
        public string Subject { get; internal set; }
        public MailAddress From { get; internal set; }
        public DateTime Date { get; internal set; }
        public bool IsRead { get; internal set; }
    }

    public class ExchangeMessageInfoCollection : List<ExchangeMessageInfo>
    {
    }

    public class ExchangeMessagePageInfo : PageInfo
    {
        internal ExchangeMessagePageInfo(int itemsPerPage, int pageOffset) : base(itemsPerPage, pageOffset)
        {
        }

        public ExchangeMessageInfoCollection Items { get; } = new ExchangeMessageInfoCollection();
    }

    public class ExchangeMailboxInfo
    {
        public string RootUri { get; internal set; }
        public string ContactsUri { get; internal set; }
        public string CalendarUri { get; internal set; }
        public string TasksUri { get; internal set; }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    // Shared objects of the app: the one MailboxExporter it works through, and the VB line breaks.
    public static class Constants
    {
        public static MailboxExporter class1Obj = new MailboxExporter();

        // Microsoft.VisualBasic.Constants.vbCrLf / vbLf, which this class shadows.
        public const string vbCrLf = "\r\n";
        public const string vbLf = "\n";

        // Graph well-known name of the mailbox root folder (its child folders are the top-level folders).
        public const string REQ_CHILD_FOLDER_ID = "msgfolderroot";

        // Folder ids of the folders chosen for the run (parallel to class1Obj.inputListFin).
        public static List<string> inputListFinFID = new List<string>();

        // The ViewController that started the running upload (BeginInvokeOnMainThread target).
        public static object nSObject;

        // State of the unused folder-migration code (movedrop*).
        public static int iToCloud = 0;
        public static int cmbSelectedIndex = 0;
        public static int iRecordsRemaining = 0;
        public static List<Microsoft.Identity.Client.AuthenticationResult> inputListuser = new List<Microsoft.Identity.Client.AuthenticationResult>();
        public static Microsoft.Graph.GraphServiceClient client;

        // One message of a folder being migrated.
        public class MailItem
        {
            public bool isRead;
            public Stream fileEntity;
            public Task task;
        }

        // Walks the messages of a folder being migrated.
        public class MailEnumerator
        {
            public List<MailItem> Items = new List<MailItem>();
            public int currentIndex = -1;

            public MailItem Current
            {
                get { return currentIndex >= 0 && currentIndex < Items.Count ? Items[currentIndex] : null; }
            }

            public bool MoveNext()
            {
                currentIndex++;
                return currentIndex < Items.Count;
            }
        }
    }
}

/*
 * Forwards the caller's message, flag and folder ID to CreateMessageMSGraphCore, adding two extra
 * arguments read from lookup tables.
 */
using System.Threading.Tasks;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        public async Task<Message> CreateMessageMSGraph(Aspose.Email.MailMessage mailMessage, bool flag, string folderID)
        {
            // Any nonzero integer read from the lookup becomes true.
            return await CreateMessageMSGraphCore(mailMessage, flag, folderID, LookupTables.IntLookup.ReadInt32(23846) != 0, LookupTables.StringLiterals.ReadString(84920));
        }
    }
}

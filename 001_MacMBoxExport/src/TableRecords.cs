/*
 * Two plain row holders for the incremental-backup tables: each constructor copies its arguments,
 * unchecked, into the public fields of the same names, so nulls and any integers are stored as
 * given.
 */
namespace MacMBoxExport
{
    // A row of the incremental-backup FolderTable (one backed-up folder of one run).
    public class FolderTableRecord
    {
        public string fName;
        public int fKey;
        public int totMess;
        public int messSaved;
        public int cmessSaved;
        public int messFailed;
        public int uidNext;
        public int status;

        /// <summary>
        /// Seven of the eight arguments are ints matched only by position, so swapping two of them
        /// still compiles and stores each value in the wrong field.
        /// </summary>
        public FolderTableRecord(string fName, int fKey, int totMess, int messSaved, int cmessSaved, int messFailed, int uidNext, int status)
        {
            this.fName = fName;
            this.fKey = fKey;
            this.totMess = totMess;
            this.messSaved = messSaved;
            this.cmessSaved = cmessSaved;
            this.messFailed = messFailed;
            this.uidNext = uidNext;
            this.status = status;
        }
    }

    // A row of the incremental-backup RootTable (one licence, source account, saving type and destination).
    public class RootTableRecord
    {
        public string licEmail;
        public string source;
        public string sourceEmail;
        public string exportType;
        public string destEmail;
        public string ipAddress;

        /// <summary>
        /// All six arguments are strings, so the same order rule holds: callers must pass them in
        /// the order the fields are declared.
        /// </summary>
        public RootTableRecord(string licEmail, string source, string sourceEmail, string exportType, string destEmail, string ipAddress)
        {
            this.licEmail = licEmail;
            this.source = source;
            this.sourceEmail = sourceEmail;
            this.exportType = exportType;
            this.destEmail = destEmail;
            this.ipAddress = ipAddress;
        }
    }
}

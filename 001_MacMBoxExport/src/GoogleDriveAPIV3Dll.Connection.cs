namespace MacMBoxExport
{
    public partial class GoogleDriveAPIV3Dll
    {
        // Signs in to Google Drive (browser consent, token kept in TokFile) and creates the Drive service.
        private static bool GoogleDriveConnection()
        {
            // createDriveService runs only after getCredential has succeeded.
            return getCredential() && createDriveService();
        }
    }
}

namespace MacMBoxExport
{
	// Destinations that the batch-mode start (Tab2StartBackupClickBatchMode) tests, with the numbers
	// that GetSelectedExportType gives them and that Tab2StartBackupClick uses for the same branches.
	public enum ExportType
	{
		IMAP = 13,
		GMAIL = 14,
		GMAIL_OAUTH = 15,
		FOS = 16,
		OUTLOOK = 17,
		REDIFFMAIL = 18,
		YAHOOMAIL = 19,
		ONEDRIVE = 22,
		OFFLINE_OUTLOOK = 23,
		SHAREPOINT = 26,
		HTML = 27
	}
}

namespace MacMBoxExport
{
	// The account and destination of a migration run (movedropMailsMailBee).
	public class Deployment
	{
		public string strAzureEmail;   // the account's name (the part before '@')
		public int iDestType;          // 1 = to the cloud, otherwise to local files
	}
}

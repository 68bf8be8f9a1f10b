namespace MacMBoxExport
{
	// Logging and arguments of the unused folder-migration code (movedrop*, ProcessMailItems).
	public static class GenericHelpers
	{
		// Writes a message with its level (DEBUG, INFO...) to the app's log.
		public static void LogMessage(string message, string level)
		{
			LogDll.WriteMessageInfo(level + ": " + message);
		}

		// Token and Graph client of the source account, for reading the next batch of a folder.
		public class DemoArgs
		{
			public string aAccessToken;
			public Microsoft.Graph.GraphServiceClient aClient;
		}
	}
}

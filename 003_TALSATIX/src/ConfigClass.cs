using System;

namespace MacMBoxExport
{
	// Settings of the unused folder-migration code (movedropMailsMailBee).
	public class ConfigClass
	{
		// Folder of the app's files (Mail_Data/... beside the program).
		public string AppPath = AppContext.BaseDirectory.TrimEnd('/');
	}
}

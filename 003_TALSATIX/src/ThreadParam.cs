namespace MacMBoxExport
{
	// Argument of the BackgroundWorker that writes a folder's lines to the saving log (UpdateLog).
	public class ThreadParam
	{
		public string text;
		public int index;
		public int flag;

		public ThreadParam(string text, int index, int flag)
		{
			this.text = text;
			this.index = index;
			this.flag = flag;
		}
	}
}

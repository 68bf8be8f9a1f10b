using System;

namespace MacMBoxExport
{
	// Diagnostics of the unused folder-migration code (movedrop*): one shared instance.
	public class DiagnosticsObj
	{
		private static readonly DiagnosticsObj instance = new DiagnosticsObj();

		public static DiagnosticsObj GetInstance()
		{
			return instance;
		}

		// Bytes of managed memory in use, for the caller to print.
		public long PrintTotalMemoryInBytes()
		{
			return GC.GetTotalMemory(false);
		}
	}
}

namespace MacMBoxExport
{
	// Counters of the unused folder-migration code (movedrop*).
	public static class MigratorStatusProp
	{
		// Items of folders that could not be created at the destination.
		public static long countdisplay11 = 0;
	}
}

using System.IO;
using System.Text;

namespace MacMBoxExport
{
	// File helpers of the unused folder-migration code (movedrop*).
	public static class MigratorObj
	{
		// The name with every character that a file name may not hold (control characters and \/:*?"<>|) replaced by '_'.
		public static string ConvertToLegalFileName(string name)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in name ?? string.Empty)
			{
				sb.Append(c < ' ' || "\\/:*?\"<>|".IndexOf(c) >= 0 ? '_' : c);
			}
			return sb.ToString();
		}

		// Copies the files and folders under source into target (created if missing), overwriting files.
		public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
		{
			target.Create();
			foreach (DirectoryInfo dir in source.GetDirectories())
			{
				CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
			}
			foreach (FileInfo file in source.GetFiles())
			{
				file.CopyTo(Path.Combine(target.FullName, file.Name), true);
			}
		}
	}
}

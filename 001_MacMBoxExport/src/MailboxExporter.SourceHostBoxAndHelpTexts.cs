/*
 * Chooses two integers and up to two strings for a selected source by matching it against groups
 * of embedded string literals, and hands them back through ref parameters. Three first resets ih
 * and iuh to embedded defaults. It then walks an else-if chain in which the first group containing
 * the source decides which outputs are overwritten. SourceIs does each group's matching.
 */
using EmbeddedData;

namespace MacMBoxExport
{
	public partial class MailboxExporter
	{
		/// <summary>
		/// ih and iuh are reset on every call, even for a null source, while th and th1 keep
		/// whatever the caller passed unless a matching branch assigns them.
		/// </summary>
		public void Three(string selectedSource, ref int ih, ref int iuh, ref string th, ref string th1)
		{
			ih = EmbeddedBlob.ReadInt32(9721);
			iuh = EmbeddedBlob.ReadInt32(9725);
			// A null source ends with only the two defaults set, which is the same outcome as a
			// source that matches no group.
			if (selectedSource == null)
			{
				return;
			}
			// Only the first matching group applies, so a literal listed in two groups would never
			// reach the later one.
			if (SourceIs(selectedSource, 17264, 13908, 17366, 17373, 17380))
			{
				ih = EmbeddedBlob.ReadInt32(10013);
				th = EmbeddedStringReader.ReadString(19390);
			}
			else if (SourceIs(selectedSource, 17387))
			{
				ih = EmbeddedBlob.ReadInt32(10017);
				th = EmbeddedStringReader.ReadString(19485);
				th1 = EmbeddedStringReader.ReadString(19610);
			}
			else if (SourceIs(selectedSource, 14903))
			{
				// The static flag ConstantsDll.bEnableHostG decides this branch, and when it is
				// set only iuh changes, leaving ih and th as they were.
				if (ConstantsDll.bEnableHostG)
				{
					iuh = EmbeddedBlob.ReadInt32(10021);
				}
				else
				{
					ih = EmbeddedBlob.ReadInt32(10025);
					th = EmbeddedStringReader.ReadString(19390);
				}
			}
			else if (SourceIs(selectedSource, 17281, 17394, 17408, 17419, 17441, 15130, 17468, 17509, 14962, 14884, 17575, 17690, 17840))
			{
				ih = EmbeddedBlob.ReadInt32(10029);
				th = EmbeddedStringReader.ReadString(19390);
			}
			else if (SourceIs(selectedSource, 17298, 17991, 14618, 17715, 15002))
			{
				ih = EmbeddedBlob.ReadInt32(10033);
				th = EmbeddedStringReader.ReadString(19390);
			}
			else if (SourceIs(selectedSource, 18217, 18254, 17598, 17855))
			{
				// This group overwrites iuh rather than ih, so ih keeps its default.
				iuh = EmbeddedBlob.ReadInt32(10037);
				th = EmbeddedStringReader.ReadString(19390);
			}
			else if (SourceIs(selectedSource, 17621))
			{
				th = EmbeddedStringReader.ReadString(19822);
				th1 = EmbeddedStringReader.ReadString(19954);
				iuh = EmbeddedBlob.ReadInt32(10041);
			}
			else if (SourceIs(selectedSource, 11978, 11989))
			{
				ih = EmbeddedBlob.ReadInt32(10045);
				th = EmbeddedStringReader.ReadString(20160);
				th1 = EmbeddedStringReader.ReadString(19954);
			}
			else if (SourceIs(selectedSource, 17315, 17332, 17401, 17430, 14920, 17915, 14939, 17644, 17740, 14194, 17870, 14448, 18070, 18091, 15166))
			{
				ih = EmbeddedBlob.ReadInt32(10049);
				th = EmbeddedStringReader.ReadString(19390);
			}
			else if (SourceIs(selectedSource, 18112))
			{
				ih = EmbeddedBlob.ReadInt32(10053);
				th = EmbeddedStringReader.ReadString(19390);
			}
			else if (SourceIs(selectedSource, 18317, 18366, 17349, 17450, 18004, 18017, 15064, 17542, 17934, 17953, 17972, 15143, 17667, 17765, 17790, 17815, 17885, 17900, 18043, 12038, 14981, 18133, 18154, 19369, 15029))
			{
				ih = EmbeddedBlob.ReadInt32(10057);
				th = EmbeddedStringReader.ReadString(19390);
			}
			else if (SourceIs(selectedSource, 18419, 18196))
			{
				ih = EmbeddedBlob.ReadInt32(10061);
				th = EmbeddedStringReader.ReadString(20290);
				th1 = EmbeddedStringReader.ReadString(19954);
			}
			else if (SourceIs(selectedSource, 18030))
			{
				ih = EmbeddedBlob.ReadInt32(10065);
				th = EmbeddedStringReader.ReadString(20420);
				th1 = EmbeddedStringReader.ReadString(19954);
			}
			else if (SourceIs(selectedSource, 17459, 12342, 15105))
			{
				ih = EmbeddedBlob.ReadInt32(10069);
				th = EmbeddedStringReader.ReadString(19390);
			}
		}

		/// <summary>
		/// Reads each listed literal on every call and compares it to the source with
		/// case-sensitive ordinal equality, stopping at the first match; an empty id list yields
		/// false.
		/// </summary>
		private static bool SourceIs(string selectedSource, params int[] literalIds)
		{
			foreach (int literalId in literalIds)
			{
				if (selectedSource == EmbeddedStringReader.ReadString(literalId))
				{
					return true;
				}
			}
			return false;
		}
	}
}

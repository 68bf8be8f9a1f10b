/*
 * Maps an export-type label to an integer export-type code. Both the labels and the codes are read
 * from embedded data by offset rather than written as literals. The result is stored in a shared
 * static field and also returned to the caller.
 */
using System.Security.Cryptography.X509Certificates;
using EmbeddedData;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Compares str against each embedded label, top to bottom, and takes the code paired with
        /// the first label that matches. If two labels were equal, the earlier branch would win, so
        /// the order of the branches matters. A null or unrecognised str leaves the default code in
        /// place.
        /// </summary>
        public int GetSelectedExportType(string str)
        {
            // The default code is read before any comparison, so the method returns this value
            // whenever no branch matches. The code offsets step by four from one branch to the
            // next, one Int32 width apart.
            int _iType = EmbeddedBlob.ReadInt32(5513);
            // String == compares ordinally and is case-sensitive, so str must match a label
            // exactly, including letter case and whitespace. Each label is read again from the
            // embedded data every time its branch is tested.
            if (str == EmbeddedStringReader.ReadString(11856))
                _iType = EmbeddedBlob.ReadInt32(5609);
            else if (str == EmbeddedStringReader.ReadString(11863))
                _iType = EmbeddedBlob.ReadInt32(5613);
            else if (str == EmbeddedStringReader.ReadString(11870))
                _iType = EmbeddedBlob.ReadInt32(5617);
            else if (str == EmbeddedStringReader.ReadString(11879))
                _iType = EmbeddedBlob.ReadInt32(5621);
            else if (str == EmbeddedStringReader.ReadString(11886))
                _iType = EmbeddedBlob.ReadInt32(5625);
            else if (str == EmbeddedStringReader.ReadString(11895))
                _iType = EmbeddedBlob.ReadInt32(5629);
            else if (str == EmbeddedStringReader.ReadString(11904))
                _iType = EmbeddedBlob.ReadInt32(5633);
            else if (str == EmbeddedStringReader.ReadString(11911))
                _iType = EmbeddedBlob.ReadInt32(5637);
            else if (str == EmbeddedStringReader.ReadString(11918))
                _iType = EmbeddedBlob.ReadInt32(5641);
            else if (str == EmbeddedStringReader.ReadString(11941))
                _iType = EmbeddedBlob.ReadInt32(5645);
            else if (str == EmbeddedStringReader.ReadString(11948))
                _iType = EmbeddedBlob.ReadInt32(5649);
            else if (str == EmbeddedStringReader.ReadString(11955))
                _iType = EmbeddedBlob.ReadInt32(5653);
            else if (str == EmbeddedStringReader.ReadString(11962))
                _iType = EmbeddedBlob.ReadInt32(5657);
            else if (str == EmbeddedStringReader.ReadString(11969))
                _iType = EmbeddedBlob.ReadInt32(5661);
            else if (str == EmbeddedStringReader.ReadString(11978))
                _iType = EmbeddedBlob.ReadInt32(5665);
            else if (str == EmbeddedStringReader.ReadString(11989))
                _iType = EmbeddedBlob.ReadInt32(5669);
            else if (str == EmbeddedStringReader.ReadString(12004))
                _iType = EmbeddedBlob.ReadInt32(5673);
            else if (str == EmbeddedStringReader.ReadString(12023))
                _iType = EmbeddedBlob.ReadInt32(5677);
            else if (str == EmbeddedStringReader.ReadString(12038))
                _iType = EmbeddedBlob.ReadInt32(5681);
            else if (str == EmbeddedStringReader.ReadString(12059))
                _iType = EmbeddedBlob.ReadInt32(5685);
            else if (str == EmbeddedStringReader.ReadString(12070))
                _iType = EmbeddedBlob.ReadInt32(5689);
            else if (str == EmbeddedStringReader.ReadString(12085))
                _iType = EmbeddedBlob.ReadInt32(5693);
            else if (str == EmbeddedStringReader.ReadString(12108))
                _iType = EmbeddedBlob.ReadInt32(5697);
            else if (str == EmbeddedStringReader.ReadString(12139))
                _iType = EmbeddedBlob.ReadInt32(5701);
            else if (str == EmbeddedStringReader.ReadString(12154))
                _iType = EmbeddedBlob.ReadInt32(5705);
            else if (str == EmbeddedStringReader.ReadString(12203))
                _iType = EmbeddedBlob.ReadInt32(5709);
            else if (str == EmbeddedStringReader.ReadString(12246))
                _iType = EmbeddedBlob.ReadInt32(5713);
            else if (str == EmbeddedStringReader.ReadString(12291))
                _iType = EmbeddedBlob.ReadInt32(5717);
            else if (str == EmbeddedStringReader.ReadString(12342))
                _iType = EmbeddedBlob.ReadInt32(5721);
            // The chosen code is written to the static ConstantsDll.iExportTypeG before it is
            // returned, so that value stays set after this call. This happens on every call,
            // including those that fall back to the default.
            ConstantsDll.iExportTypeG = _iType;
            return _iType;
        }
    }
}

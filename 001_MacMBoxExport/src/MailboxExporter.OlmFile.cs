/*
 * Packs every file and folder under a source folder into one output file, using two passes over
 * the same recursive listing. The first pass writes a header for each entry, holding a checksum,
 * sizes and a slash-separated relative name. File entries are followed by their raw bytes, and the
 * start of each header is recorded in lstFolderPtr. The second pass writes one directory record
 * per entry, repeating checksum, size and name and ending with the matching header offset taken
 * from lstFolderPtr. A closing block then stores the entry count, the directory's size and start,
 * and where the closing block itself begins. Errors are logged through LogDll and never rethrown,
 * so an entry that throws is abandoned where it stopped and the loop moves on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EmbeddedData;
namespace MacMBoxExport
{
public partial class MailboxExporter
{

/// <summary>
/// Takes the folder to pack and the output path, and returns nothing: the result shows only in the
/// written file and the log. strFolderPath must not end in a separator, because each relative name
/// is cut by removing strFolderPath.Length + 1 characters. File.Create overwrites any existing file
/// at strOLMPath.
/// </summary>
public void CreateOLMFile(string strFolderPath, string strOLMPath)
{
    try
    {
        // Holds the start offset of each entry's header, in listing order. The second pass reads
        // it back by position, so index i must belong to strData[i].
        List<Int64> lstFolderPtr = new List<Int64>();
        // Lists folders as well as files, recursively, and both passes walk this same array so
        // their orders match. An empty source folder gives an empty array, so only the closing
        // block is written, with a count of zero.
        string[] strData = Directory.GetFileSystemEntries(strFolderPath, "*", SearchOption.AllDirectories);
        FileStream fs = File.Create(strOLMPath);
        byte[] bcc = new byte[] { 0x50, 0x4B, 0x03, 0x04, 0x2D, 0x00, 0x00, 0x08 };
        // First pass: for each entry, writes a header and, for a file, its contents.
        for (int iFiles = 0; iFiles < strData.Length; iFiles++)
        {
            var path = strData[iFiles];
            try
            {
                // Attributes is read again for each directory test below; a folder and a file take
                // different paths at the checksum, the size and the contents.
                FileInfo fileReaded = new FileInfo(path);
                string name = String.Empty; ;
                // Example: strFolderPath "/tmp/exp" (8 characters) and path "/tmp/exp/Inbox/a.eml"
                // remove 9 characters and leave "Inbox/a.eml". On Windows the backslashes are
                // turned into '/' the same way.
                name = path.Remove(0, strFolderPath.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                // Folders get a trailing '/', as in "Inbox/", and later receive a zero checksum,
                // zero sizes and no contents.
                if ((fileReaded.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    name += '/';
                }
                // Recorded before any header byte is written, so it points at the header's first
                // byte. The second pass copies this value into the entry's directory record.
                Int64 d = fs.Position;
                lstFolderPtr.Add(d);
                fs.Write(bcc, 0, 8);
                try
                {
                    byte[] bMagic = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x21, 0x00 };
                    fs.Write(bMagic, 0, 6);
                }
                catch (Exception exPathEx)
                {
                    string strErrorEx = string.Format("{0}", exPathEx);
                    bool bLogWrittenEx = LogDll.WriteErrorLog("The files are not generated" + strErrorEx + "GenerateOlmFileLocallyPath");
                }
                // Stays 0 for folders and for files whose read failed, so their sizes below are
                // written as zero.
                int iFileLength = 0;
                try
                {
                    if ((fileReaded.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
                    {
                        // The whole file is loaded into memory. A file too large for a single byte
                        // array makes this throw, and the catch below logs it.
                        byte[] fileContent = File.ReadAllBytes(path);
                        var crc = Crc32.CountCrc(fileContent);
                        byte[] crcs = new byte[4];
                        // The checksum is stored low byte first: 0x12345678 becomes 78 56 34 12.
                        crcs[3] = (byte)(crc >> 24 & 0xFF);
                        crcs[2] = (byte)(crc >> 16 & 0xFF);
                        crcs[1] = (byte)(crc >> 8 & 0xFF);
                        crcs[0] = (byte)(crc & 0xFF);
                        fs.Write(crcs, 0, 4);
                        iFileLength = fileContent.Length;
                    }
                    else
                    {
                        byte[] bcrc = new byte[4]
                        {
                        0x00, 0x00, 0x00, 0x00
                        };
                        fs.Write(bcrc, 0, 4);
                    }
                }
                catch (Exception ex)
                {
                    string strError = string.Format("{0}", ex);
                    bool bLogWritten = LogDll.WriteErrorLog("The files are not generated" + strError + "GenerateOlmFileLocallyReadFile");
                    fs.Write(new byte[4], 0, 4);   // the entry keeps its CRC field, as for a folder
                }
                // Writes the size twice, each time as 4 bytes low byte first. For example, 300
                // bytes gives 2C 01 00 00 2C 01 00 00.
                byte[] b1 = new byte[] {
                            (byte)iFileLength, (byte)(iFileLength >> 8), (byte)(iFileLength >> 16), (byte)(iFileLength >> 24), (byte)iFileLength, (byte)(iFileLength >> 8), (byte)(iFileLength >> 16), (byte)(iFileLength >> 24)
                        };
                fs.Write(b1, 0, b1.Length);
                string str = name;
                // This is the name's length in UTF-8 bytes, not characters, written low byte
                // first. "Inbox/a.eml" gives 0B 00, and a letter such as 'é' counts as two bytes.
                short nLen = (short)System.Text.Encoding.UTF8.GetByteCount(str);
                byte c = (byte)(nLen >> 0);
                fs.WriteByte(c);
                byte e = (byte)(nLen >> 8);
                fs.WriteByte(e);
                byte[] para08 = new byte[] { 0x00, 0x00 };
                fs.Write(para08, 0, 2);
                // The name bytes follow with no terminator, so the length written above is the
                // only marker of where they end.
                byte[] bByte = System.Text.Encoding.UTF8.GetBytes(str);
                fs.Write(bByte, 0, bByte.Length);
                byte[] paraZero = new byte[] { 0x0D, 0xC4, 0x93, 0x63, 0x00, 0x20, 0x56, 0x00, 0x00, 0x00, 0x00, 0x00 };

                byte[] bIlen = new byte[4]
                {
                            (byte)(iFileLength >> 24 & 0xff),
                            (byte)(iFileLength >> 16 & 0xff),
                            (byte)(iFileLength >> 8 & 0xff),
                            (byte)(iFileLength >> 0 & 0xff)
                };
                byte[] paraZero34 = new byte[] {
                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                        };


                // Reads the file a second time and writes it unchanged right after the name, so
                // the stored size equals the content length recorded above.
                if ((fileReaded.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
                {
                    byte[] para = File.ReadAllBytes(path);
                    fs.Write(para, 0, para.Length);
                }
            }
            catch (Exception ex)
            {
                string strError = string.Format("{0}", ex);
                bool bLogWritten = LogDll.WriteErrorLog("The files are not generated" + strError + "GenerateOlmFileLocallyGotStrData");
            }
        }

        // Offset where the directory records begin; the closing block stores it together with the
        // directory's size.
        Int64 iPostion2 = fs.Position;
        byte[] bb = new byte[] { 0x50, 0x4B, 0x01, 0x02 };
        // Position in lstFolderPtr. It advances only when a record completes, which keeps pointer
        // i paired with entry i while no record throws.
        int iPos = 0;
        for (int iIdx = 0; iIdx < strData.Length; iIdx++)
        {
            var pth = strData[iIdx];
            try
            {
                FileInfo fileReaded = new FileInfo(pth);
                string name = string.Empty;
                name = pth.Remove(0, strFolderPath.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                if ((fileReaded.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    name += '/';
                }
                // Each directory record repeats the first-pass data in a longer layout and ends
                // with that entry's header offset.
                fs.Write(bb, 0, 4);
                try
                {
                    // The buffer size comes from EmbeddedBlob.ReadInt32, and CopyBlock fills it
                    // from the offset four past the one holding the size. The same size-then-bytes
                    // pattern recurs for the blocks below.
                    byte[] bEntryMagic = new byte[EmbeddedBlob.ReadInt32(2166)];
                    EmbeddedBlob.CopyBlock(bEntryMagic, 2170);
                    fs.Write(bEntryMagic, 0, bEntryMagic.Length);
                }
                catch (Exception exEntry)
                {
                    string strErrorEntry = string.Format("{0}", exEntry);
                    bool bLogWrittenEntry = LogDll.WriteErrorLog("The files are not generated" + strErrorEntry + EmbeddedStringReader.ReadString(6504));
                }
                int iFileLen = 0;
                try
                {
                    if ((fileReaded.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
                    {
                        byte[] bFile = File.ReadAllBytes(pth);
                        // The checksum is recomputed rather than kept from the first pass, so
                        // every file is read a third time here.
                        var crc = Crc32.CountCrc(bFile);
                        byte[] crcs = new byte[4];
                        crcs[3] = (byte)(crc >> 24 & 0xFF);
                        crcs[2] = (byte)(crc >> 16 & 0xFF);
                        crcs[1] = (byte)(crc >> 8 & 0xFF);
                        crcs[0] = (byte)(crc & 0xFF);
                        fs.Write(crcs, 0, 4);
                        iFileLen = bFile.Length;
                    }
                    else
                    {
                        byte[] bcrc = new byte[4]
                        {
                        0x00, 0x00, 0x00, 0x00
                        };
                        fs.Write(bcrc, 0, 4);
                    }
                }
                catch (Exception exPath)
                {
                    string strErrorPath = string.Format("{0}", exPath);
                    bool bLogWrittenPath = LogDll.WriteErrorLog("The files are not generated" + strErrorPath + "GenerateOlmFileLocallyWriteChachingFile");
                    fs.Write(new byte[4], 0, 4);   // the entry keeps its CRC field, as for a folder
                }

                byte[] bsomeData = new byte[] {
                            0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF
                        };
                fs.Write(bsomeData, 0, 8);
                string str = name;
                short nLen = (short)System.Text.Encoding.UTF8.GetByteCount(str);
                byte c = (byte)(nLen >> 0);
                fs.WriteByte(c);
                byte e = (byte)(nLen >> 8);
                fs.WriteByte(e);
                byte[] para08 = new byte[] { 0x1C, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                fs.Write(para08, 0, 8);
                // This buffer is only sized from EmbeddedBlob and never filled, so the write emits
                // that many zero bytes.
                byte[] bZeroName = new byte[EmbeddedBlob.ReadInt32(2304)];
                fs.Write(bZeroName, 0, bZeroName.Length);
                byte[] bNameHeader = new byte[EmbeddedBlob.ReadInt32(2316)];
                EmbeddedBlob.CopyBlock(bNameHeader, 2320);
                fs.Write(bNameHeader, 0, bNameHeader.Length);
                byte[] bByte = System.Text.Encoding.UTF8.GetBytes(str);
                fs.Write(bByte, 0, bByte.Length);
                byte[] bByte2 = new byte[] {
                            0x01, 0x00, 0x18, 0x00
                        };
                fs.Write(bByte2, 0, 4);
                // The size as 4 bytes, low byte first. Each copy is followed by 4 zero bytes,
                // which together form an 8-byte value written twice; for example, 300 gives 2C 01
                // 00 00 00 00 00 00.
                byte[] bIlen = new byte[4]
                {
                            (byte)(iFileLen >> 0 & 0xff),
                            (byte)(iFileLen >> 8 & 0xff),
                            (byte)(iFileLen >> 16 & 0xff),
                            (byte)(iFileLen >> 24 & 0xff)
                };
                fs.Write(bIlen, 0, 4);

                byte[] bZero = new byte[] {
                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                        };
                // Only the first 4 of bZero's 8 bytes are written; they serve as the high half of
                // the size.
                fs.Write(bZero, 0, 4);
                fs.Write(bIlen, 0, 4);
                fs.Write(bZero, 0, 4);
                // This entry's header offset from the first pass, written as 8 bytes low byte
                // first. For example, 0x1234 gives 34 12 00 00 00 00 00 00.
                var Ptr = lstFolderPtr[iPos];
                byte[] offSet = new byte[] {
                            (byte)(Ptr >> 0 & 0xff),
                            (byte)(Ptr >> 8 & 0xff),
                            (byte)(Ptr >> 16 & 0xff),
                            (byte)(Ptr >> 24 & 0xff),
                            (byte)(Ptr >> 32 & 0xff),
                            (byte)(Ptr >> 40 & 0xff),
                            (byte)(Ptr >> 48 & 0xff),
                            (byte)(Ptr >> 56 & 0xff)
                        };
                fs.Write(offSet, 0, 8);
                iPos++;
            }
            catch (Exception exPos)
            {
                string strErrorPos = string.Format("{0}", exPos);
                bool bLogWrittenPos = LogDll.WriteErrorLog("The files are not generated" + strErrorPos + "GenerateOlmFileLocallyPos");
            }
        }
        // Marks the end of the directory records and the start of the closing block; this offset
        // is written again near the end of the file.
        Int64 iPostion3 = fs.Position;
        byte[] bChh = new byte[]
    {
                    0x50, 0x4B, 0x06, 0x06, 0x2C, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x2D, 0x00, 0x2D, 0x00,
                    0x00, 0x00, 0x00, 0x00
    };
        try
        {
            fs.Write(bChh, 0, bChh.Length);
        }
        catch (Exception exChh)
        {
            string strErrorChh = string.Format("{0}", exChh);
            bool bLogWrittenChh = LogDll.WriteErrorLog("The files are not generated" + strErrorChh + "GenerateOlmFileLocallyChh");
        }
        // Reused for every 4-byte run of zeros in the closing block.
        byte[] bDelimit = new byte[4];
        fs.Write(bDelimit, 0, 4);
        // Counts the entries that reached the offset record in the first pass, not the finished
        // directory records. It is written twice, with 4 zero bytes before, between and after.
        int iCount = lstFolderPtr.Count;
        byte[] pCount = new byte[] {
                    (byte)(iCount >> 0 & 0xff),
                    (byte)(iCount >> 8 & 0xff),
                    (byte)(iCount >> 16 & 0xff),
                    (byte)(iCount >> 24 & 0xff)
        };
        fs.Write(pCount, 0, 4);
        fs.Write(bDelimit, 0, 4);
        fs.Write(pCount, 0, 4);
        fs.Write(bDelimit, 0, 4);
        // The size of the directory block: records spanning offsets 5000 to 5600 give 600, written
        // as 8 bytes low byte first.
        byte[] pfs3 = new byte[] {
                    (byte)(iPostion3 - iPostion2 >> 0 & 0xff),
                    (byte)(iPostion3 - iPostion2 >> 8 & 0xff),
                    (byte)(iPostion3 - iPostion2 >> 16 & 0xff),
                    (byte)(iPostion3 - iPostion2 >> 24 & 0xff),
                    (byte)(iPostion3 - iPostion2 >> 32 & 0xff),
                    (byte)(iPostion3 - iPostion2 >> 40 & 0xff),
                    (byte)(iPostion3 - iPostion2 >> 48 & 0xff),
                    (byte)(iPostion3 - iPostion2 >> 56 & 0xff)
        };
        fs.Write(pfs3, 0, 8);
        byte[] l2 = new byte[] {
                    (byte)(iPostion2 >> 0 & 0xff),
                    (byte)(iPostion2 >> 8 & 0xff),
                    (byte)(iPostion2 >> 16 & 0xff),
                    (byte)(iPostion2 >> 24 & 0xff),
                    (byte)(iPostion2 >> 32 & 0xff),
                    (byte)(iPostion2 >> 40 & 0xff),
                    (byte)(iPostion2 >> 48 & 0xff),
                    (byte)(iPostion2 >> 56 & 0xff)
        };
        // The start of the directory block, as 8 bytes low byte first.
        fs.Write(l2, 0, 8);
        byte[] bEndRecord = new byte[EmbeddedBlob.ReadInt32(2888)];
        EmbeddedBlob.CopyBlock(bEndRecord, 2892);
        try
        {
            fs.Write(bEndRecord, 0, bEndRecord.Length);
        }
        catch (Exception exEnd)
        {
            string strErrorEnd = string.Format("{0}", exEnd);
            bool bLogWrittenEnd = LogDll.WriteErrorLog("The files are not generated" + strErrorEnd + EmbeddedStringReader.ReadString(6556));
        }
        fs.Write(bDelimit, 0, 4);
        // The start of the closing block itself, so the end of the file points back to it.
        l2 = new byte[] {
                    (byte)(iPostion3 >> 0 & 0xff),
                    (byte)(iPostion3 >> 8 & 0xff),
                    (byte)(iPostion3 >> 16 & 0xff),
                    (byte)(iPostion3 >> 24 & 0xff),
                    (byte)(iPostion3 >> 32 & 0xff),
                    (byte)(iPostion3 >> 40 & 0xff),
                    (byte)(iPostion3 >> 48 & 0xff),
                    (byte)(iPostion3 >> 56 & 0xff)
        };
        fs.Write(l2, 0, 8);
        // The byte cast keeps only the low 8 bits of the embedded value.
        fs.WriteByte((byte)EmbeddedBlob.ReadInt32(3009));
        byte[] bLocator = new byte[EmbeddedBlob.ReadInt32(3021)];
        EmbeddedBlob.CopyBlock(bLocator, 3025);
        try
        {
            fs.Write(bLocator, 0, bLocator.Length);
        }
        catch (Exception exLocator)
        {
            string strErrorLocator = string.Format("{0}", exLocator);
            bool bLogWrittenLocator = LogDll.WriteErrorLog("The files are not generated" + strErrorLocator + EmbeddedStringReader.ReadString(6569));
        }
        byte[] bTrailer = new byte[EmbeddedBlob.ReadInt32(3034)];
        EmbeddedBlob.CopyBlock(bTrailer, 3038);
        try
        {
            fs.Write(bTrailer, 0, bTrailer.Length);
        }
        catch (Exception exTrailer)
        {
            string strErrorTrailer = string.Format("{0}", exTrailer);
            LogDll.WriteErrorLog("The files are not generated" + strErrorTrailer + EmbeddedStringReader.ReadString(6582));
        }
        // Flushes and releases the output. It is reached only when nothing escapes to the outer
        // catch.
        fs.Close();
    }
    catch (Exception exEx)
    {
        // Any exception not handled per entry or per block, such as File.Create failing, ends the
        // method here after logging.
        string strError = string.Format("{0}", exEx);
        bool bLogWritten = LogDll.WriteErrorLog("The files are not generated" + strError + "GenerateOlmFileLocal");
    }
}

}
}

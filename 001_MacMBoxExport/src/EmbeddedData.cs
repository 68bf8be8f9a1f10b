// Own code: the literal tables that the library reads by offset (strings, numbers and byte blocks).
// The values live in EmbeddedData.txt, which the library ships as the embedded resource "EmbeddedData.txt",
// one entry a line: "s <offset> <text>", "i <offset> <int>", "b <offset> <hex bytes>"; "#" starts a comment.
// In a text, \\ \t \n \r and \s (a space, used where a text ends in one) are escapes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace EmbeddedData
{
    /// <summary>
    /// Tables filled once, on first use of any member, from the embedded resource; later lookups
    /// never touch the file.
    /// </summary>
    internal static class EmbeddedTables
    {
        internal static readonly Dictionary<int, string> Strings = new Dictionary<int, string>();
        internal static readonly Dictionary<int, int> Ints = new Dictionary<int, int>();
        internal static readonly Dictionary<int, byte[]> Blocks = new Dictionary<int, byte[]>();

        /// <summary>
        /// Any bad line throws here. The exception surfaces as a TypeInitializationException, and
        /// every later use of the tables fails the same way.
        /// </summary>
        static EmbeddedTables()
        {
            // A missing resource gives a null stream, which makes the StreamReader constructor
            // throw.
            using (Stream stream = typeof(EmbeddedTables).Assembly.GetManifestResourceStream("EmbeddedData.txt"))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0 || line[0] == '#')
                    {
                        continue;
                    }
                    // A limit of 3 keeps every space after the offset inside the value, so texts
                    // and spaced hex survive whole.
                    string[] parts = line.Split(new[] { ' ' }, 3);
                    // A line with no space after its type letter has no parts[1] and throws.
                    int offset = int.Parse(parts[1], CultureInfo.InvariantCulture);
                    string value = parts.Length > 2 ? parts[2] : string.Empty;
                    if (parts[0] == "s")
                    {
                        // Dictionary.Add throws on a repeated offset, so each offset may appear
                        // once per table.
                        Strings.Add(offset, Unescape(value));
                    }
                    else if (parts[0] == "i")
                    {
                        Ints.Add(offset, int.Parse(value, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // Any type letter other than "s" or "i" is read as a byte block.
                        Blocks.Add(offset, Convert.FromHexString(value.Replace(" ", "")));
                    }
                }
            }
        }

        private static string Unescape(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // A backslash as the last character has nothing to escape and is kept as it is.
                if (c == '\\' && i + 1 < text.Length)
                {
                    i++;
                    switch (text[i])
                    {
                        case 't': c = '\t'; break;
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 's': c = ' '; break;
                        // Any other escaped character stands for itself, which is how \\ yields
                        // one backslash.
                        default: c = text[i]; break;
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public static class EmbeddedStringReader
    {
        public static string ReadString(int offset)
        {
            string value;
            if (!EmbeddedTables.Strings.TryGetValue(offset, out value))
            {
                throw new KeyNotFoundException("EmbeddedData.txt has no string at offset " + offset);
            }
            return value;
        }
    }

    public static class EmbeddedBlob
    {
        public static int ReadInt32(int offset)
        {
            int value;
            if (!EmbeddedTables.Ints.TryGetValue(offset, out value))
            {
                throw new KeyNotFoundException("EmbeddedData.txt has no number at offset " + offset);
            }
            return value;
        }

        // Fills the whole of block (its length is the number stored just before the block) from the bytes at offset.
        public static void CopyBlock(byte[] block, int offset)
        {
            byte[] value;
            if (!EmbeddedTables.Blocks.TryGetValue(offset, out value))
            {
                throw new KeyNotFoundException("EmbeddedData.txt has no byte block at offset " + offset);
            }
            // A block longer than the stored bytes makes BlockCopy throw; a shorter one receives
            // only the leading bytes.
            Buffer.BlockCopy(value, 0, block, 0, block.Length);
        }
    }
}

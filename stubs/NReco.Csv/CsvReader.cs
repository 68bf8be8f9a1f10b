// Stand-in for NReco.Csv (CsvReader): a small RFC-4180 reader of own code; not NReco's code.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NReco.Csv
{
    /// <summary>
    /// Reads records one at a time: fields split by the delimiter, quoted fields may hold the delimiter,
    /// line breaks and doubled quotes; records end at CRLF, LF or CR.
    /// </summary>
    public class CsvReader
    {
        private readonly TextReader reader;
        private readonly string delimiter;
        private readonly List<string> fields = new List<string>();

        public CsvReader(TextReader reader, string delimiter)
        {
            this.reader = reader;
            this.delimiter = delimiter;
        }

        /// <summary>A field of the current record.</summary>
        public string this[int index]
        {
            get { return fields[index]; }
        }

        /// <summary>Moves to the next record; false at the end of the input.</summary>
        public bool Read()
        {
            fields.Clear();
            if (reader.Peek() < 0)
            {
                return false;
            }
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            int quotedLength = 0;
            while (true)
            {
                int c = reader.Read();
                if (quoted)
                {
                    if (c < 0)
                    {
                        break;
                    }
                    if (c == '"')
                    {
                        if (reader.Peek() == '"')
                        {
                            reader.Read();
                            field.Append('"');
                        }
                        else
                        {
                            quoted = false;
                            quotedLength = field.Length;
                        }
                    }
                    else
                    {
                        field.Append((char)c);
                    }
                    continue;
                }
                if (c < 0 || c == '\n')
                {
                    break;
                }
                if (c == '\r')
                {
                    if (reader.Peek() == '\n')
                    {
                        reader.Read();
                    }
                    break;
                }
                if (c == '"')
                {
                    quoted = true;
                    continue;
                }
                field.Append((char)c);
                if (field.Length - delimiter.Length >= quotedLength && EndsWithDelimiter(field))
                {
                    field.Length -= delimiter.Length;
                    fields.Add(field.ToString());
                    field.Clear();
                    quotedLength = 0;
                }
            }
            fields.Add(field.ToString());
            return true;
        }

        private bool EndsWithDelimiter(StringBuilder field)
        {
            for (int i = 0; i < delimiter.Length; i++)
            {
                if (field[field.Length - delimiter.Length + i] != delimiter[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}

// Stand-in for NReco.Csv (CsvReader): own code that hands the reading on to CsvHelper; not NReco's code.
using System.IO;
using CsvHelper;

namespace NReco.Csv
{
    /// <summary>Reads records one at a time with CsvHelper (RFC 4180): no header, empty lines kept, a missing field throws.</summary>
    public class CsvReader
    {
        private readonly CsvHelper.CsvReader reader;

        public CsvReader(TextReader reader, string delimiter)
        {
            // Only the delimiter's first character is used here, while NReco.Csv matches the whole
            // delimiter string.
            this.reader = CsvHelper.CsvReader.Create(reader, new CsvReaderOptions { Separator = delimiter[0], HasHeader = false, SkipEmptyLines = false, MissingField = CsvMissingFieldHandling.Throw });
        }

        /// <summary>A field of the current record.</summary>
        public string this[int index]
        {
            get { return reader.GetString(index); }
        }

        /// <summary>Moves to the next record; false at the end of the input.</summary>
        public bool Read()
        {
            return reader.Read();
        }
    }
}

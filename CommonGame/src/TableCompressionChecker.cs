/*
 * Measures how many bits each table adds to the packed and compressed diff between two snapshots
 * taken from a history. CalcCompressedTablesSizes sizes the full diff once. Then, for each table,
 * it empties that table in both snapshots, sizes the diff again, and records the difference as
 * that table's share. JSON formats the latest results. Every measurement reuses the two buffers
 * given to the constructor.
 */
using System.Linq;
using System.Reflection;
using System.Text;

using Compressor;
using ES;

namespace Common.Game
{
    public class TableCompressionChecker<T> where T : TableSet<T>, new()
    {
        private FieldInfo[] tableFields;
        private int from;
        private int to;

        /// <summary>
        /// Bit counts for one table, or for the whole set as the total. count is the table's row
        /// count in the later snapshot.
        /// </summary>
        private struct TableStats
        {
            public int count;
            public int packed;
            public int compressed;
        }

        private TableStats[] tables;
        private TableStats total;

        private RLE0 compressor;
        private TablePacker tablePacker;
        private byte[] packerBuffer;
        private byte[] compressionBuffer;

        public TableCompressionChecker(RLE0 compressor, TablePacker tablePacker, byte[] packerBuffer, byte[] compressionBuffer)
        {
            this.compressor = compressor;
            this.tablePacker = tablePacker;
            this.packerBuffer = packerBuffer;
            this.compressionBuffer = compressionBuffer;

            tableFields = TableSetPackerFunctions<T>.GetTableFields().ToArray();
            tables = new TableStats[tableFields.Length];
        }

        /// <summary>
        /// Packs the diff from ts1 to ts2 into packerBuffer, compresses that many bytes into
        /// compressionBuffer, and returns both bit lengths. Any exception gives -1 for both.
        /// </summary>
        private TableStats CalcSize(T ts1, T ts2)
        {
            try
            {
                BitPacker tableSetPacker = new BitPacker(packerBuffer);
                TableSetPacker.Diff<T>(tablePacker, ts1, ts2, tableSetPacker);
                BitPacker compressedPacker = new BitPacker(compressionBuffer);
                compressor.Compress(packerBuffer, tableSetPacker.Length, compressedPacker);

                return new TableStats { packed = tableSetPacker.BitLength, compressed = compressedPacker.BitLength };
            }
            catch
            {
                return new TableStats { packed = -1, compressed = -1 };
            }
        }

        /// <summary>
        /// Returns false when either snapshot is missing from history, and in that case leaves the
        /// earlier results as they were.
        /// </summary>
        public bool CalcCompressedTablesSizes(HistoryTableSet<T> history, int from, int to)
        {
            var ts1 = history.Get(from);
            if (ts1 == null) return false;
            var ts2 = history.Get(to);
            if (ts2 == null) return false;

            this.from = from;
            this.to = to;
            // The size with every table in place is the baseline that each table's reduced size is
            // subtracted from.
            this.total = CalcSize(ts1, ts2);

            for (var i = 0; i < tableFields.Length; i++)
            {
                var info = tableFields[i];
                var t1 = (ITable)info.GetValue(ts1);
                var t2 = (ITable)info.GetValue(ts2);

                var c1 = t1.Count;
                var c2 = t2.Count;

                // Setting Count to 0 hides the table's rows from the packer. The counts are
                // restored afterwards, so the snapshots in history end unchanged. Example: a total
                // of 1000 bits, and 700 with this table emptied, gives the table 300.
                t1.Count = 0;
                t2.Count = 0;

                tables[i] = CalcSize(ts1, ts2);

                tables[i].packed = total.packed - tables[i].packed;
                tables[i].compressed = total.compressed - tables[i].compressed;
                tables[i].count = c2;

                t1.Count = c1;
                t2.Count = c2;
            }

            return true;
        }

        /// <summary>
        /// Keys are written without quotes and every table entry ends with a comma. Before any
        /// successful call, all counts and sizes are zero.
        /// </summary>
        public string JSON()
        {
            var result = new StringBuilder();


            result.Append("{\n");
            result.Append("\tfrom:" + from + ",\n");
            result.Append("\tto:" + to + ",\n");
            result.Append("\ttables:{\n");
            for (var i = 0; i < tableFields.Length; i++)
            {
                result.Append("\t\t" + tableFields[i].Name + ":{count:" + tables[i].count + ",packed:" + tables[i].packed + ",compressed:" + tables[i].compressed + "},\n");
            }
            result.Append("\t}\t");
            result.Append("}");

            return result.ToString();
        }
    }
}

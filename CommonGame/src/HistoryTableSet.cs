/*
 * Keeps the most recent versions of a table set in a fixed ring indexed by version, so older
 * versions can serve as baselines for bit-packed diffs. A slot is valid only while its stored
 * Version equals the version asked for, and pushing a newer version that maps to the same slot
 * evicts the older one. A version of 1 or below means no baseline, and diffs are then taken
 * against an empty table set.
 */
using System;
using Common.Debug;
using ES;

namespace Common.Game
{
    public class HistoryTableSet<T> where T : TableSet<T>, new()
    {
        public int MaxHistoryCount { get; private set; }
        public int MaxHistoryMask { get; private set; }

        private T[] history;
        private T emptyTS;
        private ILogger log;
        private TablePacker tablePacker;

        public HistoryTableSet(int maxHistoryCount, ILogger log, TablePacker tablePacker)
        {
            // The size must be a power of two of at least 2 so that version & MaxHistoryMask picks
            // a slot; e.g. with 8 slots, versions 5 and 13 both use slot 5.
            if (maxHistoryCount < 2 || (maxHistoryCount & (maxHistoryCount - 1)) != 0)
            {
                throw new Exception("HistoryTableSet maxHistoryCount: " + maxHistoryCount + " is not power of two!");
            }
            
            MaxHistoryCount = maxHistoryCount;
            MaxHistoryMask = maxHistoryCount - 1;

            this.log = log;
            this.tablePacker = tablePacker;

            history = new T[MaxHistoryCount];
            emptyTS = new T();

            for (int p = 0; p < MaxHistoryCount; p++)
            {
                history[p] = new T();
            }
        }

        public void Clear()
        {
            for (int p = 0; p < MaxHistoryCount; p++)
            {
                history[p].Clear();
                // -1 makes every slot miss lookups for any non-negative version.
                history[p].Version = -1;
            }
        }

        public T Get(int version)
        {
            T ts = history[version & MaxHistoryMask];
            // Returns null when the slot now holds a different version, e.g. asking for 5 after 13
            // was pushed into an 8-slot history.
            return (ts != null && ts.Version == version) ? ts : default(T);
        }

        public bool Exists(int version)
        {
            T ts = history[version & MaxHistoryMask];
            return ts != null ? (ts.Version == version) : false;
        }

        public void PushRecordByRef(T record)
        {
            // Stores the caller's instance itself, so later changes to record show up in the
            // history.
            history[record.Version & MaxHistoryMask] = record;
        }

        public void PushRecordCopy(T record)
        {
            T ts = history[record.Version & MaxHistoryMask];
            // Copies only when the slot holds another version; pushing the same version twice
            // keeps the first contents.
            if (ts.Version != record.Version)
            {
                ts.Copy(record);
                ts.Version = record.Version;
            }
        }

        public void PackDiff(int from, int to, BitPacker packer)
        {
            T toTS = history[to & MaxHistoryMask];
            if (toTS.Version != to)
            {
                throw new Exception("HistoryTableSet[" + typeof(T).Name + "]: PackDiff to version not found: " + to);
            }

            // A from of 1 or below packs the whole set as a diff from the empty set.
            if (from <= 1)
            {
                // full
                TableSetPacker.Diff(tablePacker, emptyTS, toTS, packer);
                return;
            }

            T fromTS = history[from & MaxHistoryMask];
            if (fromTS.Version != from)
            {
                throw new Exception("HistoryTableSet[" + typeof(T).Name + "]: PackDiff from version not found: " + from);
            }

            TableSetPacker.Diff(tablePacker, fromTS, toTS, packer);
        }

        /// <summary>
        /// Unlike PackDiff, a missing baseline is logged and reported as false instead of throwing,
        /// and outTables is then left untouched.
        /// </summary>
        public bool ApplyDiff(int from, BitPacker packer, T outTables)
        {
            if (from <= 1)
            {
                // full
                TableSetPacker.Apply(tablePacker, emptyTS, outTables, packer);
                return true;
            }

            T fromTS = history[from & MaxHistoryMask];
            if (fromTS.Version != from)
            {
                log.Log(LogTag.Main, "HistoryTableSet[" + typeof(T).Name + "]: ApplyDiff version not found: " + from, 0);
                return false;
            }

            TableSetPacker.Apply(tablePacker, fromTS, outTables, packer);
            return true;
        }



    }
}

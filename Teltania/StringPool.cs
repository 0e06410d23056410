/*
 * Keeps static state for the assembly's stored strings: a StringCache of strings keyed by int, a
 * DataReader over a stream, and a record of which code first started the type's initialization.
 * The static constructor runs once. It builds a cache for 99 entries, looks one frame up the stack
 * to classify the caller into callerKind, and folds a matching constant into checksum. DataReader
 * reads little-endian 16-bit and 32-bit values and runs of bytes from a stream. StringCache is a
 * linear-probing hash table whose size is a power of two and which doubles once more than half its
 * slots are used.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Teltania
{
    /// <summary>
    /// Holds the stored strings of the assembly and records who loaded them.
    /// </summary>
    internal static partial class StringPool
    {
        private static StringCache cache;
        private static int count;
        private static short version;
        private static int offset;
        private static DataReader reader;
        private static CallerKind callerKind;
        private static byte[] data;
        private static int checksum;
        private static byte[] buffer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static StringPool()
        {
            // Asking for 99 entries gives a 256-slot table; StringCache(int) shows how that size
            // is chosen.
            cache = new StringCache(99);

            // Skipping one frame drops the static constructor itself, so frame 0 is the code whose
            // first use of StringPool started initialization. GetFrame returns null when no such
            // frame exists.
            StackTrace trace = new StackTrace(1, false);
            StackFrame frame = trace.GetFrame(0);
            // check starts from a fixed seed, and each observation below XORs in its own constant.
            // The final value therefore reflects whether a frame existed and which caller kind was
            // found.
            int check = 0x5C69E921;
            MethodBase method = frame == null ? null : frame.GetMethod();
            if (frame != null)
            {
                check ^= 0x12BA0000;
            }

            // Exactly one of the four branches below runs, adding one CallerKind flag and one
            // constant.
            Type callerType = method == null ? null : method.DeclaringType;
            if (callerType == typeof(RuntimeMethodHandle))
            {
                callerKind |= CallerKind.Reflection;
                check ^= 0x327;
            }
            else if (callerType == null)
            {
                callerKind |= CallerKind.NoCaller;
                check ^= 0x90B6;
            }
            else if (callerType.Assembly != typeof(StringPool).Assembly)
            {
                callerKind |= CallerKind.ForeignAssembly;
                check ^= 0x2B2A72E9;
            }
            else
            {
                callerKind |= CallerKind.OwnAssembly;
                check ^= 0x5DE4;
            }

            // checksum is still at its default of zero here, so it ends equal to check.
            checksum = check + checksum;
        }

        private sealed class DataReader
        {
            private Stream stream;
            private byte[] buffer;

            public DataReader(Stream stream)
            {
                this.stream = stream;
                // Every ReadInt16 and ReadInt32 call reuses this four-byte buffer, so two reads at
                // the same time would overwrite each other's bytes.
                this.buffer = new byte[4];
            }

            public Stream GetStream()
            {
                return this.stream;
            }

            public short ReadInt16()
            {
                this.FillBuffer(2);
                // Little-endian order: the bytes 0x34, 0x12 give 0x1234.
                return (short)(this.buffer[0] | this.buffer[1] << 8);
            }

            public int ReadInt32()
            {
                this.FillBuffer(4);
                // Same little-endian order over four bytes. A top byte of 0x80 or higher makes the
                // result negative, because its shift lands in the sign bit.
                return this.buffer[0] | this.buffer[1] << 8 | this.buffer[2] << 16 | this.buffer[3] << 24;
            }

            private void ThrowEndOfStream()
            {
                throw new EndOfStreamException();
            }

            private void FillBuffer(int length)
            {
                int position = 0;
                int read = 0;

                // Single-byte requests use ReadByte, whose return of -1 marks the end of the
                // stream.
                if (length == 1)
                {
                    read = this.stream.ReadByte();
                    if (read == -1)
                    {
                        this.ThrowEndOfStream();
                    }

                    this.buffer[0] = (byte)read;
                    return;
                }

                // Read may return fewer bytes than asked, so the loop keeps filling the rest of
                // the buffer. It throws only when the stream reports zero bytes before the buffer
                // is full.
                do
                {
                    read = this.stream.Read(this.buffer, position, length - position);
                    if (read == 0)
                    {
                        this.ThrowEndOfStream();
                    }

                    position += read;
                }
                while (position < length);
            }

            public void Close()
            {
                // Clearing the field before closing means a repeated Close finds null and does
                // nothing.
                Stream current = this.stream;
                this.stream = null;
                if (current != null)
                {
                    current.Close();
                }

                this.buffer = null;
            }

            public byte[] ReadBytes(int length)
            {
                if (length < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // Unlike FillBuffer, running out of data is not an error here. The loop stops on a
                // zero read and the result is trimmed to what arrived: asking for 10 bytes with 6
                // left yields a 6-byte array, and a length of zero yields an empty array.
                byte[] result = new byte[length];
                int position = 0;

                do
                {
                    // length counts the bytes still wanted, so each Read asks only for the space
                    // that remains after position.
                    int read = this.stream.Read(result, position, length);
                    if (read == 0)
                    {
                        break;
                    }

                    position += read;
                    length -= read;
                }
                while (length > 0);

                if (position != result.Length)
                {
                    byte[] trimmed = new byte[position];
                    Buffer.BlockCopy(result, 0, trimmed, 0, position);
                    result = trimmed;
                }

                return result;
            }
        }

        /// <summary>
        /// An open addressing table of strings by their numeric key.
        /// </summary>
        internal sealed class StringCache
        {
            private Entry[] entries;
            private int count;

            public StringCache()
            {
                this.entries = new Entry[16];
            }

            public StringCache(int capacity)
            {
                // Capacity is doubled so that the table starts at most half full. For example, 99
                // becomes 198, and size doubles from 16 up to 256, the first power of two not
                // below 198.
                int size = 16;
                capacity <<= 1;

                // The size > 0 test stops the doubling once size wraps past int.MaxValue; the
                // check below then falls back to 16 slots.
                while (size < capacity && size > 0)
                {
                    size <<= 1;
                }

                if (size < 0)
                {
                    size = 16;
                }

                this.entries = new Entry[size];
            }

            public int Count
            {
                get
                {
                    return this.count;
                }
            }

            /// <summary>
            /// Rehashes every occupied slot into a table twice the size and recounts the entries.
            /// If the doubled size overflows, the table keeps its current size.
            /// </summary>
            private void Grow()
            {
                Entry[] oldEntries = this.entries;
                int oldSize = oldEntries.Length;
                int newSize = oldSize * 2;

                if (newSize <= 0)
                {
                    return;
                }

                Entry[] newEntries = new Entry[newSize];
                int newCount = 0;

                for (int index = 0; index < oldSize; index++)
                {
                    string value = oldEntries[index].Value;
                    if (value != null)
                    {
                        int key = oldEntries[index].Key;
                        // Sizes are powers of two, so masking with size - 1 picks a slot in range
                        // even for negative keys: key -1 in a 256-slot table lands in slot 255.
                        int slot = key & (newSize - 1);

                        // Linear probing: step forward, wrapping to slot 0, until a free slot is
                        // found. The new table is at most about half full, so a free slot always
                        // exists.
                        while (newEntries[slot].Value != null)
                        {
                            slot++;
                            if (slot >= newSize)
                            {
                                slot = 0;
                            }
                        }

                        newEntries[slot].Value = value;
                        newEntries[slot].Key = key;
                        newCount++;
                    }
                }

                this.entries = newEntries;
                this.count = newCount;
            }

            public string this[int key]
            {
                get
                {
                    Entry[] table = this.entries;
                    int size = table.Length;
                    int slot = key & (size - 1);

                    // Probing stops at the first slot holding the key or at the first empty slot,
                    // so a miss returns null.
                    while (true)
                    {
                        if (table[slot].Key == key)
                        {
                            return table[slot].Value;
                        }

                        if (table[slot].Value == null)
                        {
                            return null;
                        }

                        slot++;
                        if (slot >= size)
                        {
                            slot = 0;
                        }
                    }
                }
                set
                {
                    Entry[] table = this.entries;
                    int size = table.Length;
                    // limit is half the slot count: with 256 slots, the 129th new key triggers
                    // Grow.
                    int limit = size >> 1;
                    int slot = key & (size - 1);

                    while (true)
                    {
                        int existingKey = table[slot].Key;
                        bool empty = table[slot].Value == null;

                        // An existing key has its value replaced without changing count; an empty
                        // slot takes the key and counts as a new entry.
                        if (existingKey == key || empty)
                        {
                            table[slot].Value = value;

                            if (empty)
                            {
                                table[slot].Key = key;
                                this.count++;

                                // Growth happens after the write, so the new entry is already
                                // stored and is carried into the larger table.
                                if (this.count > limit)
                                {
                                    this.Grow();
                                }
                            }

                            return;
                        }

                        slot++;
                        if (slot >= size)
                        {
                            slot = 0;
                        }
                    }
                }
            }

            /// <summary>
            /// A slot counts as empty when Value is null; Key defaults to 0 in empty slots.
            /// </summary>
            internal struct Entry
            {
                public int Key;
                public string Value;
            }
        }
    }
}

/*
 * Round-trips values through ContextWriter and ContextReader over a shared byte stream. It covers
 * numbers in each byte order, strings in each string mode, length-prefixed arrays, multi-byte
 * characters, and the adapter that exposes these readers and writers as a System.IO.Stream. Most
 * tests write everything first, then rewind through ReaderOver and read back; each read must use
 * the same order and mode as its write. Growing and fixed-array streams are checked last.
 */
using System;
using System.IO;
using System.Text;
using Teltania.IO;
using Xunit;

namespace Teltania.Tests.CoreIO
{
	public class ContextIOTests
	{
		private static ContextReader ReaderOver(ContextWriter writer)
		{
			// Writing leaves the stream at its end; rewinding lets the new reader see every byte
			// written.
			writer.Target.Seek(0, SeekFrom.Begin);
			return new ContextReader(writer.Target);
		}

		[Theory]
		[InlineData(NumberMode.LittleEndian)]
		[InlineData(NumberMode.BigEndian)]
		public void NumbersRoundTripInEachByteOrder(NumberMode mode)
		{
			var w = new ContextWriter();
			var guid = Guid.NewGuid();
			var when = new DateTime(2020, 2, 29, 13, 14, 15, 16);
			// The values sit near the edges of their ranges, negative or beyond the signed range,
			// so a wrong byte order or sign shows.
			w.Write((short)-2, mode); w.Write((ushort)65000, mode);
			w.Write(-123456789, mode); w.Write(4000000000u, mode);
			w.Write(long.MinValue + 5, mode); w.Write(ulong.MaxValue - 7, mode);
			w.Write(guid, mode); w.Write(-1.25e300, mode); w.Write(3.5f, mode);
			w.Write(-12345.6789m, mode); w.Write(when, mode);
			w.Write(true); w.Write((byte)200, mode);

			var r = ReaderOver(w);
			Assert.Equal((short)-2, r.ReadInt16(mode));
			Assert.Equal((ushort)65000, r.ReadUInt16(mode));
			Assert.Equal(-123456789, r.ReadInt32(mode));
			Assert.Equal(4000000000u, r.ReadUInt32(mode));
			Assert.Equal(long.MinValue + 5, r.ReadInt64(mode));
			Assert.Equal(ulong.MaxValue - 7, r.ReadUInt64(mode));
			Assert.Equal(guid, r.ReadGuid(mode));
			Assert.Equal(-1.25e300, r.ReadDouble(mode));
			Assert.Equal(3.5f, r.ReadSingle(mode));
			Assert.Equal(-12345.6789m, r.ReadDecimal(mode));
			Assert.Equal(when, r.ReadDateTime(mode));
			Assert.True(r.ReadBoolean());
			Assert.Equal((byte)200, r.ReadByte(mode));
			// No bytes remain after the last read, so nothing extra was written.
			Assert.False(((IContextReaderBase)r).HasMore);
		}

		[Fact]
		public void ByteOrderDecidesTheLayout()
		{
			var w = new ContextWriter();
			// The same int is written big-endian as 1,2,3,4 and then little-endian as 4,3,2,1.
			// After the default turns big-endian, a short written with no mode gives 5,6.
			w.Write(0x01020304, NumberMode.BigEndian);
			w.Write(0x01020304, NumberMode.LittleEndian);
			w.DefaultNumberMode = NumberMode.BigEndian;
			w.Write((short)0x0506);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 4, 3, 2, 1, 5, 6 }, ReaderOver(w).ReadToEnd());
		}

		[Theory]
		[InlineData(NumberMode.Compact)]
		[InlineData(NumberMode.SimpleText)]
		public void TextAndCompactNumbersAreRefused(NumberMode mode)
		{
			var w = new ContextWriter();
			// Compact and SimpleText are refused with NotSupportedException on both the write and
			// the read side.
			Assert.Throws<NotSupportedException>(() => w.Write(5, mode));
			w.Write(5, NumberMode.LittleEndian);
			Assert.Throws<NotSupportedException>(() => ReaderOver(w).ReadInt32(mode));
		}

		[Fact]
		public void StringsRoundTripInEachStringMode()
		{
			var w = new ContextWriter();
			// Includes the empty string and non-ASCII text, so each mode's length or terminator
			// must handle zero length and multi-byte characters.
			string[] texts = { "plain", "", "Tiếng Việt ✓ 日本" };
			foreach (var mode in new[] { StringMode.LengthFirst, StringMode.NullTerminated, StringMode.LineFeed })
				foreach (var t in texts)
					w.Write(t, mode);
			// The encoding given here must be given again at read time to decode the same bytes.
			w.Write("Grüße", StringMode.LengthFirst, Encoding.Unicode);
			w.WriteLine("line one ế");
			w.Write("tail ✓", StringMode.Exact);

			var r = ReaderOver(w);
			foreach (var mode in new[] { StringMode.LengthFirst, StringMode.NullTerminated, StringMode.LineFeed })
				foreach (var t in texts)
					Assert.Equal(t, r.ReadString(mode));
			Assert.Equal("Grüße", r.ReadString(StringMode.LengthFirst, Encoding.Unicode));
			// Exact writes no length or terminator, so ReadString refuses it with
			// ArgumentException; the next reads show the position did not move.
			Assert.Throws<ArgumentException>(() => r.ReadString(StringMode.Exact));
			Assert.Equal("line one ế", ((IContextReaderBase)r).ReadLine(null));
			// Exact text is read back by taking all the bytes that remain.
			Assert.Equal("tail ✓", ((IContextReaderBase)r).ReadToEndAsString(null));
		}

		[Fact]
		public void WriteLineEndsWithCrLf()
		{
			var w = new ContextWriter();
			w.WriteLine("a");
			// WriteLine appends carriage return 13 and line feed 10.
			Assert.Equal(new byte[] { (byte)'a', 13, 10 }, ReaderOver(w).ReadToEnd());
		}

		[Theory]
		[InlineData(ArrayLengthMode.OneByte, 255)]
		[InlineData(ArrayLengthMode.TwoByte, 300)]
		[InlineData(ArrayLengthMode.FourByte, 70000)]
		public void ArraysRoundTripInEachLengthMode(ArrayLengthMode mode, int size)
		{
			// Each size needs its mode: 255 is a byte's maximum, 300 exceeds it and needs two
			// bytes, and 70000 exceeds 65535 and needs four.
			var data = new byte[size];
			// Seeding Random with the size makes the data repeatable.
			new Random(size).NextBytes(data);
			var chars = "ẞ ặ x".ToCharArray();
			var w = new ContextWriter();
			w.Write(data, 0, size, mode);
			w.Write(chars, 0, chars.Length, mode, Encoding.UTF8);
			// A zero-length array writes only its length and reads back empty.
			w.Write(new byte[0], 0, 0, mode);

			var r = ReaderOver(w);
			Assert.Equal(data, r.ReadByteArray(mode));
			Assert.Equal(chars, r.ReadCharArray(mode, Encoding.UTF8));
			Assert.Empty(r.ReadByteArray(mode));
			// One byte cannot hold size+1; for the 255 case that is 256, one past its maximum.
			Assert.Throws<ArgumentOutOfRangeException>(() => w.Write(new byte[size + 1], 0, size + 1, ArrayLengthMode.OneByte));
		}

		[Fact]
		public void DefaultAndNoneLengthModes()
		{
			var w = new ContextWriter();
			// Writes with no mode or with ArrayLengthMode.Default use this writer's default,
			// TwoByte, so every read below names TwoByte.
			w.DefaultArrayLengthMode = ArrayLengthMode.TwoByte;
			w.Write(new byte[] { 7, 8 });
			w.Write(new byte[] { 9 }, 0, 1, ArrayLengthMode.Default);
			w.Write("ab".ToCharArray());
			// None writes only the bytes, so the reader must be given the count, 3, itself.
			w.Write(new byte[] { 1, 2, 3 }, 0, 3, ArrayLengthMode.None);

			var r = ReaderOver(w);
			Assert.Equal(new byte[] { 7, 8 }, r.ReadByteArray(ArrayLengthMode.TwoByte));
			Assert.Equal(new byte[] { 9 }, r.ReadByteArray(ArrayLengthMode.TwoByte));
			Assert.Equal("ab".ToCharArray(), r.ReadCharArray(ArrayLengthMode.TwoByte, Encoding.UTF8));
			var raw = new byte[3];
			Assert.Equal(3, r.ReadBytes(raw, 0, 3));
			Assert.Equal(new byte[] { 1, 2, 3 }, raw);

			// Default reads with the reader's default mode, as it writes with the writer's.
			var d = new ContextWriter();
			d.Write(new byte[] { 4, 5 });
			// Both defaults stay as constructed, so the writer and reader agree without naming a
			// mode.
			Assert.Equal(new byte[] { 4, 5 }, ReaderOver(d).ReadByteArray(ArrayLengthMode.Default));
		}

		[Fact]
		public void PeekingMultiByteCharsKeepsThePosition()
		{
			var w = new ContextWriter();
			// None of these characters is ASCII, so peeking and reading by character must step
			// over multi-byte sequences.
			w.Write("éẞa", StringMode.Exact);
			var r = ReaderOver(w);
			var reader = (IContextReader)r;

			Assert.Equal('é', r.PeekChar());
			Assert.Equal(0, reader.Position);
			var buffer = new char[2];
			// Passing false makes ReadChars leave the position where it was, as the next assert
			// checks.
			Assert.Equal(2, r.ReadChars(buffer, 0, 2, false));
			Assert.Equal("éẞ", new string(buffer));
			Assert.Equal(0, reader.Position);
			Assert.Equal('é', r.ReadChar());
			Assert.Equal("ẞa", new string(r.ReadChars(5)));
			// At the end of the data, ReadChar returns -1.
			Assert.Equal(-1, r.ReadChar());
		}

		[Fact]
		public void GuidAfterALongCharArrayAndSurrogatePairs()
		{
			var guid = Guid.NewGuid();
			var w = new ContextWriter();
			w.Write(new string('z', 40).ToCharArray());
			w.Write(guid, NumberMode.LittleEndian);
			// The emoji is a surrogate pair, two chars, so three chars come back with the a.
			w.Write("\U0001F600a", StringMode.Exact);

			var r = ReaderOver(w);
			// The GUID must start right after the 40 chars, so reading the array must not consume
			// bytes beyond it.
			Assert.Equal(40, r.ReadCharArray().Length);
			Assert.Equal(guid, r.ReadGuid(NumberMode.LittleEndian));
			Assert.Equal("\U0001F600a", new string(r.ReadChars(3)));
		}

		/// <summary>
		/// A reader and a writer of the interfaces that are not ContextReader or ContextWriter.
		/// </summary>
		private sealed class OtherReader : ContextReaderBase, IContextReader
		{
			private readonly IByteStream mStream;
			/// <summary>
			/// Each IContextReader member forwards to the same stream the base class reads from.
			/// </summary>
			public OtherReader(IByteStream stream) : base(stream) { mStream = stream; }
			public bool CanSeek => mStream.CanSeek;
			public void Seek(long offset, SeekFrom origin) => mStream.Seek(offset, origin);
			public long Available => mStream.Available;
			public long Length => mStream.Length;
			public long Position => mStream.Position;
		}

		private sealed class PlainWriter : ContextWriterBase
		{
			public PlainWriter(IByteStreamBase target) : base(target) { }
		}

		[Fact]
		public void ContextToSystemStreamOverOtherReadersAndWriters()
		{
			var stream = new ByteStream();
			// UTF8Encoding(false) writes no byte-order mark, so the ten digits become exactly ten
			// bytes once disposing the StreamWriter flushes them.
			using (var sw = new StreamWriter(new ContextToSystemStream { Target = new PlainWriter(stream) }, new UTF8Encoding(false)))
				sw.Write("0123456789");
			Assert.Equal(10, stream.Length);
			stream.Seek(0, SeekFrom.Begin);

			var adapter = new ContextToSystemStream { Source = new OtherReader(stream) };
			Assert.Equal(10, adapter.Length);
			// Reading 4 bytes moves the adapter's Position to 4.
			Assert.Equal(4, adapter.Read(new byte[4], 0, 4));
			Assert.Equal(4, adapter.Position);
			adapter.Flush();
		}

		[Fact]
		public void ContextToSystemStreamRoundTrip()
		{
			var stream = new ByteStream();
			using (var sw = new StreamWriter(new ContextToSystemStream { Target = new ContextWriter(stream) }, new UTF8Encoding(false)))
				sw.Write("first line ✓\nsecond");
			stream.Seek(0, SeekFrom.Begin);

			var adapter = new ContextToSystemStream { Source = new ContextReader(stream) };
			// The adapter reports the same length as the stream under it.
			Assert.Equal(stream.Length, adapter.Length);
			using (var sr = new StreamReader(adapter))
				Assert.Equal("first line ✓\nsecond", sr.ReadToEnd());
		}

		[Fact]
		public void StreamsGrowAndFixedStreamsWriteIntoTheArray()
		{
			var stream = new ByteStream();
			var w = new ContextWriter(stream);
			for (int i = 0; i < 1000; i++)
				w.Write(i);
			// 1000 ints of four bytes each give 4000 bytes, so the stream has grown to fit them.
			Assert.Equal(4000, stream.Length);
			// Eight bytes back from the end is the next-to-last int, 998.
			stream.Seek(-8, SeekFrom.End);
			Assert.Equal(998, new ContextReader(stream).ReadInt32());
			// A seek past the end is refused.
			Assert.Throws<ArgumentOutOfRangeException>(() => stream.Seek(1, SeekFrom.End));

			var array = new byte[6];
			// The writer fills the caller's array in place: the four bytes land first and the last
			// two stay 0. An eight-byte long does not fit the two bytes left and throws
			// NotSupportedException.
			var fixedWriter = new ContextWriter(array);
			fixedWriter.Write(0x0A0B0C0D, NumberMode.BigEndian);
			Assert.Equal(new byte[] { 10, 11, 12, 13, 0, 0 }, array);
			Assert.Throws<NotSupportedException>(() => fixedWriter.Write(1L));
		}
	}

	internal static class ReaderExtensions
	{
		public static byte[] ReadToEnd(this ContextReader reader)
		{
			// Sized by Available, the bytes left to read, so this returns the rest of the stream.
			var bytes = new byte[((IContextReader)reader).Available];
			reader.ReadBytes(bytes, 0, bytes.Length);
			return bytes;
		}
	}
}

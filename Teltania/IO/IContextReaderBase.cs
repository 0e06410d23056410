/*
 * Reads typed values from a byte source: integers, floating-point numbers, decimals, GUIDs, dates,
 * booleans, bytes, chars and strings. Most numeric reads come in pairs, one without a mode and one
 * taking a NumberMode of little-endian, big-endian, compact or simple text. Array and string reads
 * can take an ArrayLengthMode or a StringMode for how length or end is marked, plus an Encoding
 * for character data.
 */
using System;
using System.Text;

namespace Teltania.IO
{
    public interface IContextReaderBase : ICharReader
    {
        bool HasMore { get; }

        short ReadInt16();
        short ReadInt16(NumberMode mode);
        ushort ReadUInt16();
        ushort ReadUInt16(NumberMode mode);
        int ReadInt32();
        int ReadInt32(NumberMode mode);
        uint ReadUInt32();
        uint ReadUInt32(NumberMode mode);
        long ReadInt64();
        long ReadInt64(NumberMode mode);
        ulong ReadUInt64();
        ulong ReadUInt64(NumberMode mode);
        Guid ReadGuid();
        Guid ReadGuid(NumberMode mode);
        double ReadDouble();
        double ReadDouble(NumberMode mode);
        float ReadSingle();
        float ReadSingle(NumberMode mode);
        decimal ReadDecimal();
        decimal ReadDecimal(NumberMode mode);
        DateTime ReadDateTime();
        DateTime ReadDateTime(NumberMode mode);
        bool ReadBoolean();
        byte ReadByte();
        byte ReadByte(NumberMode mode);
        byte[] ReadByteArray();
        byte[] ReadByteArray(ArrayLengthMode mode);
        int ReadBytes(byte[] buffer, int startIdx, int count);
        char[] ReadCharArray();
        char[] ReadCharArray(ArrayLengthMode mode, Encoding encode);
        string ReadString();
        string ReadString(StringMode mode);
        string ReadString(StringMode mode, Encoding encode);
        /// <summary>
        /// Line, to-end and until reads each come as a string or a char array, decoded with the
        /// given Encoding.
        /// </summary>
        string ReadLine(Encoding encode);
        char[] ReadLineAsChar(Encoding encode);
        string ReadToEndAsString(Encoding encode);
        char[] ReadToEndAsChars(Encoding encode);
        /// <summary>
        /// Reads up to the delimiter byte, which is consumed but not returned.
        /// </summary>
        string ReadUntilAsString(byte value, Encoding encode);
        char[] ReadUntilAsChars(byte value, Encoding encode);
    }
}

/*
 * Writes typed values as the counterpart of IContextReaderBase. Most numeric writes have an
 * overload taking a NumberMode, array writes can take an ArrayLengthMode, and strings can take a
 * StringMode and an Encoding.
 */
using System;
using System.Text;

namespace Teltania.IO
{
    public interface IContextWriterBase
    {
        void Write(short value);
        void Write(short value, NumberMode mode);
        void Write(ushort value);
        void Write(ushort value, NumberMode mode);
        void Write(int value);
        void Write(int value, NumberMode mode);
        void Write(uint value);
        void Write(uint value, NumberMode mode);
        void Write(long value);
        void Write(long value, NumberMode mode);
        void Write(ulong value);
        void Write(ulong value, NumberMode mode);
        void Write(Guid value);
        void Write(Guid value, NumberMode mode);
        void Write(double value);
        void Write(double value, NumberMode mode);
        void Write(float value);
        void Write(float value, NumberMode mode);
        void Write(decimal value);
        void Write(decimal value, NumberMode mode);
        void Write(DateTime value);
        void Write(DateTime value, NumberMode mode);
        void Write(bool value);
        void Write(byte value);
        void Write(byte value, NumberMode mode);
        void Write(byte[] value);
        void Write(byte[] value, int offset, int count, ArrayLengthMode mode);
        /// <summary>
        /// Unlike Write(byte[], int, int, ArrayLengthMode), the WriteBytes overloads take no
        /// ArrayLengthMode.
        /// </summary>
        void WriteBytes(byte[] value);
        void WriteBytes(byte[] value, int offset, int count);
        void Write(char value);
        void Write(char[] value);
        /// <summary>
        /// The mode and Encoding are optional here, defaulting to ArrayLengthMode.Default and null.
        /// </summary>
        void Write(char[] value, int startIndex, int count, ArrayLengthMode mode = ArrayLengthMode.Default, Encoding encode = null);
        void Write(string value);
        void Write(string value, StringMode mode);
        void Write(string value, StringMode mode, Encoding encode);
        void WriteLine(string value);
        void Flush();
    }
}

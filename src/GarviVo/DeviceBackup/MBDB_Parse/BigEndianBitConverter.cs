/*
 * Converts 16-, 32- and 64-bit integers to and from big-endian byte arrays, whatever the host's
 * byte order. Each method checks BitConverter.IsLittleEndian: on a little-endian host it reverses
 * the bytes through ReverseBytes, after encoding or before decoding, and on a big-endian host it
 * uses BitConverter directly.
 */
using System;

namespace GarviVo.DeviceBackup.MBDB_Parse
{
    public class BigEndianBitConverter
    {
        public static byte[] Int16ToBytes(Int16 value)
        {
            if (BitConverter.IsLittleEndian)
            {
                // Example: 0x1234 encodes as {0x34, 0x12} on a little-endian host, and reversing
                // gives {0x12, 0x34}, most significant byte first.
                return ReverseBytes(BitConverter.GetBytes(value), 0, 2);
            }
            return BitConverter.GetBytes(value);
        }
        public static byte[] UInt16ToBytes(UInt16 value)
        {
            if (BitConverter.IsLittleEndian)
            {
                return ReverseBytes(BitConverter.GetBytes(value), 0, 2);
            }
            return BitConverter.GetBytes(value);
        }
        public static byte[] Int32ToBytes(Int32 value)
        {
            if (BitConverter.IsLittleEndian)
            {
                return ReverseBytes(BitConverter.GetBytes(value), 0, 4);
            }
            return BitConverter.GetBytes(value);
        }
        public static byte[] UInt32ToBytes(UInt32 value)
        {
            if (BitConverter.IsLittleEndian)
            {
                return ReverseBytes(BitConverter.GetBytes(value), 0, 4);
            }
            return BitConverter.GetBytes(value);
        }
        public static byte[] Int64ToBytes(Int64 value)
        {
            if (BitConverter.IsLittleEndian)
            {
                return ReverseBytes(BitConverter.GetBytes(value), 0, 8);
            }
            return BitConverter.GetBytes(value);
        }
        public static Int16 ToInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                // Only the bytes at startIndex and startIndex + 1 are reversed into a fresh array,
                // so decoding starts at index 0. Example: {0x00, 0x01} becomes {0x01, 0x00}, which
                // decodes as 1.
                return BitConverter.ToInt16(ReverseBytes(value, startIndex, 2), 0);
            }
            return BitConverter.ToInt16(value, startIndex);
        }
        public static UInt16 ToUInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt16(ReverseBytes(value, startIndex, 2), 0);
            }
            return BitConverter.ToUInt16(value, startIndex);
        }
        public static Int32 ToInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt32(ReverseBytes(value, startIndex, 4), 0);
            }
            return BitConverter.ToInt32(value, startIndex);
        }
        public static UInt32 ToUInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt32(ReverseBytes(value, startIndex, 4), 0);
            }
            return BitConverter.ToUInt32(value, startIndex);
        }
        public static Int64 ToInt64(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt64(ReverseBytes(value, startIndex, 8), 0);
            }
            return BitConverter.ToInt64(value, startIndex);
        }
        /// <summary>
        /// Returns a new array of length count and leaves inArray unchanged. If offset + count runs
        /// past the end of inArray, the indexing throws IndexOutOfRangeException.
        /// </summary>
        private static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            int last = count;
            byte[] reversed = new byte[count];
            for (int i = offset; i < offset + count; i++)
            {
                // Pre-decrementing last puts the first source byte at index count - 1 and the last
                // source byte at index 0.
                reversed[--last] = inArray[i];
            }
            return reversed;
        }
    }
}

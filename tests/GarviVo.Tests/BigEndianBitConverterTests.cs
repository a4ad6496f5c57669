/*
 * Pins the byte order of BigEndianBitConverter for each width. Writes put the most significant
 * byte first. Reads rebuild the value from the bytes at a start index and leave the array
 * unchanged. A read that runs past the end throws IndexOutOfRangeException.
 */
using System;
using GarviVo.DeviceBackup.MBDB_Parse;
using Xunit;

namespace GarviVo.Tests
{
    public class BigEndianBitConverterTests
    {
        [Fact]
        public void Int32GoesToBigEndianBytesAndBack()
        {
            byte[] bytes = BigEndianBitConverter.Int32ToBytes(0x01020304);

            Assert.Equal(new byte[] { 1, 2, 3, 4 }, bytes);
            Assert.Equal(0x01020304, BigEndianBitConverter.ToInt32(bytes, 0));
        }

        [Fact]
        public void EveryWidthPutsTheMostSignificantByteFirst()
        {
            // As a 16-bit two's-complement value, -2 is 0xFFFE, so the sign bits land in the first
            // byte.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, BigEndianBitConverter.Int16ToBytes(-2));
            Assert.Equal(new byte[] { 0x12, 0x34 }, BigEndianBitConverter.UInt16ToBytes(0x1234));
            // The set top bit shows that an unsigned value is written as its full bit pattern,
            // first byte 0x80.
            Assert.Equal(new byte[] { 0x80, 0, 0, 1 }, BigEndianBitConverter.UInt32ToBytes(0x80000001u));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, BigEndianBitConverter.Int64ToBytes(0x0102030405060708L));

            Assert.Equal((short)-2, BigEndianBitConverter.ToInt16(new byte[] { 0xFF, 0xFE }, 0));
            Assert.Equal((ushort)0x1234, BigEndianBitConverter.ToUInt16(new byte[] { 0x12, 0x34 }, 0));
            Assert.Equal(0x80000001u, BigEndianBitConverter.ToUInt32(new byte[] { 0x80, 0, 0, 1 }, 0));
            Assert.Equal(0x0102030405060708L, BigEndianBitConverter.ToInt64(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 0));
        }

        [Fact]
        public void ReadsStartAtTheGivenIndexAndLeaveTheArrayAlone()
        {
            byte[] data = { 9, 0, 0, 1, 0, 7 };

            // Bytes 1 to 4 are 0, 0, 1, 0, which read as 0x00000100, that is 256.
            Assert.Equal(256, BigEndianBitConverter.ToInt32(data, 1));
            Assert.Equal((ushort)0x0007, BigEndianBitConverter.ToUInt16(data, 4));
            Assert.Equal(new byte[] { 9, 0, 0, 1, 0, 7 }, data);
        }

        [Fact]
        public void ReadPastTheEndThrows()
        {
            Assert.Throws<IndexOutOfRangeException>(() => BigEndianBitConverter.ToInt32(new byte[3], 0));
            // Reading eight bytes from index 1 needs nine, so an array of exactly eight still
            // fails once the offset pushes past its end.
            Assert.Throws<IndexOutOfRangeException>(() => BigEndianBitConverter.ToInt64(new byte[8], 1));
        }
    }
}

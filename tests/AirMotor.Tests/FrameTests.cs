/*
 * Checks the byte-level pieces without a device: the command frame layout and checksums, the CRC
 * for YModem blocks, the stick channel mapping, and payloads of the wrong length.
 */
using System;
using System.Linq;
using System.Text;
using AirMotor.Service.Applaction;
using AirMotor.Service.EventData;
using AirMotor.Service.Impl;
using AirMotor.Tools;
using Xunit;

namespace AirMotor.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// A frame is 55 AA, command, data length, data and then two checksums. The first is the
        /// low byte of the sum of command, length and data, and the second is the low byte of the
        /// sum of those running sums.
        /// </summary>
        [Fact]
        public void CommandFramesCarryHeaderLengthDataAndBothChecksums()
        {
            // sum: 0x86; sum1: 0x86 + 0x86 = 0x10C
            Assert.Equal(new byte[] { 0x55, 0xAA, 0x86, 0x00, 0x86, 0x0C }, DataProcess.getCmdBuffer(0x86));
            // running sums 0x86, 0x87, 0x8C; their sum 0x199
            Assert.Equal(new byte[] { 0x55, 0xAA, 0x86, 0x01, 0x05, 0x8C, 0x99 }, DataProcess.getCmdBuffer(0x86, (byte)0x05));
            // little-endian 0x1234; running sums 0x86, 0x88, 0xBC, 0xCE; their sum 0x298
            Assert.Equal(new byte[] { 0x55, 0xAA, 0x86, 0x02, 0x34, 0x12, 0xCE, 0x98 }, DataProcess.getCmdBuffer(0x86, (ushort)0x1234));
        }

        [Fact]
        public void Crc16GivesTheStandardCheckValueHighByteFirst()
        {
            var crc = new Crc16Ccitt(InitialCrcValue.Zeros);
            // The standard nine-digit check input gives 0x31C3 with a zero start, sent as 31 then
            // C3.
            Assert.Equal(new byte[] { 0x31, 0xC3 }, crc.ComputeChecksumBytes(Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void StickChannelsMapRawBytesAndResolveTheBandByTheLastValue()
        {
            var info = new AirMotorInfoData(0x80, 0, new byte[0]);
            var channels = new (Func<byte, sbyte> map, Action<byte> record)[]
            {
                (info.Byte2SbyteCh1, v => ValueRecord.reference1 = v),
                (info.Byte2SbyteCh2, v => ValueRecord.reference2 = v),
                (info.Byte2SbyteCh3, v => ValueRecord.reference3 = v),
                (info.Byte2SbyteCh4, v => ValueRecord.reference4 = v),
            };
            // Values up to 120 pass through, and 137 and above read as signed bytes, so 137 - 256
            // = -119. Inputs from 121 to 136 give 127 or -127 by the channel's stored last value:
            // 0 gives 127, while 137 or 200 gives -127.
            foreach (var channel in channels)
            {
                Assert.Equal(120, channel.map(120));
                Assert.Equal(-119, channel.map(137));
                // 137 was stored, so the band reads as full negative
                Assert.Equal(-127, channel.map(121));
                channel.record(0);
                Assert.Equal(127, channel.map(127));
                Assert.Equal(127, channel.map(136));
                channel.record(200);
                Assert.Equal(-127, channel.map(128));
            }
            // each channel keeps its own record
            ValueRecord.reference1 = 0;
            ValueRecord.reference2 = 200;
            Assert.Equal(127, info.Byte2SbyteCh1(130));
            Assert.Equal(-127, info.Byte2SbyteCh2(130));
        }

        [Fact]
        public void PayloadOfAnotherLengthLeavesEveryFieldZero()
        {
            // These lengths are one byte under and one over those the decoders accept, 27 for
            // telemetry and 12 for settings. They are filled with 0xFF rather than zeros so a
            // decoded field would stand out.
            StandBaseData[] decoded =
            {
                new AirMotorInfoData(0x80, 26, Enumerable.Repeat((byte)0xFF, 26).ToArray()),
                new AirMotorInfoData(0x80, 28, Enumerable.Repeat((byte)0xFF, 28).ToArray()),
                new AirMotorTypeData(0x85, 11, Enumerable.Repeat((byte)0xFF, 11).ToArray()),
                new AirMotorTypeData(0x85, 13, Enumerable.Repeat((byte)0xFF, 13).ToArray()),
            };
            foreach (var data in decoded)
            {
                // Fields declared on StandBaseData are skipped; every other public field must
                // equal its type's default, zero for numbers.
                foreach (var field in data.GetType().GetFields())
                {
                    if (field.DeclaringType == typeof(StandBaseData))
                        continue;
                    Assert.Equal(Activator.CreateInstance(field.FieldType), field.GetValue(data));
                }
            }
        }
    }
}

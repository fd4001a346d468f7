using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using AirMotor.Service.EventData;
using AirMotor.Service.Events;
using AirMotor.Service.Impl;
using Xunit;

namespace AirMotor.Tests
{
    /// <summary>
    /// DataProcess is a singleton, so these run one after another, each against its own stand-in.
    /// </summary>
    public class SerialTests : IDisposable
    {
        /// <summary>
        /// One telemetry command with its 27 data bytes. TELEMETRY_FRAME wraps the same bytes in 55
        /// AA, length 0x1B and two checksum bytes, 33 bytes in all.
        /// </summary>
        private const string TELEMETRY = "80 84 03 6A FF 08 07 14 1E C8 0A 01 02 03 04 D2 04 09 70 D5 60 45 D0 E5 C8 17 7E 02";
        private const string TELEMETRY_FRAME = "55 AA 80 1B 84 03 6A FF 08 07 14 1E C8 0A 01 02 03 04 D2 04 09 70 D5 60 45 D0 E5 C8 17 7E 02 85 19";

        private readonly DeviceStandIn device = new DeviceStandIn();
        private readonly DataProcess dataProcess = (DataProcess)DataProcess.GetInstance();
        private readonly BlockingCollection<StandBaseData> frames = new BlockingCollection<StandBaseData>();

        public SerialTests()
        {
            dataProcess.OnRecivedStandCmd += OnStandCmd;
            dataProcess.ConnectToDevice(device.Link, "115200");
        }

        public void Dispose()
        {
            // The handler comes off first because the singleton outlives this instance and would
            // otherwise keep feeding this queue during later tests.
            dataProcess.OnRecivedStandCmd -= OnStandCmd;
            dataProcess.DisConnectDevice();
            // the read loop disposes the port once it sees the stop
            Thread.Sleep(500);
            device.Dispose();
        }

        private void OnStandCmd(object sender, OnRecivedStandCmdEventArgs e)
        {
            frames.Add(e.Data);
        }

        /// <summary>
        /// The next decoded frame of exactly type T, passing over others (such as repeated telemetry).
        /// </summary>
        private T Next<T>() where T : StandBaseData
        {
            StandBaseData data;
            while (frames.TryTake(out data, 5000))
            {
                // The match is on the exact type, so Next<StandBaseData> passes over the derived
                // telemetry, settings and raw-data frames.
                if (data.GetType() == typeof(T))
                    return (T)data;
            }
            throw new TimeoutException("no " + typeof(T).Name + " arrived");
        }

        [Fact]
        public void ReceiveDecodesEachFrameType()
        {
            device.Send("85 01 02 03 04 F4 01 6F 00 69 00 1E 05");
            var settings = Next<AirMotorTypeData>();
            // The 12-byte settings payload holds four single bytes, three little-endian ushorts
            // (F4 01 is 500) and two more bytes.
            Assert.Equal(new object[] { (byte)0x85, (byte)12, (byte)1, (byte)2, (byte)3, (byte)4, (ushort)500, (ushort)111, (ushort)105, (byte)30, (byte)5 },
                new object[] { settings.Cmd, settings.DataLen, settings.Sensitivity, settings.AttitudeSensitivity, settings.BatteryType, settings.AirType,
                    settings.FlyHeight, settings.WarningVoltage, settings.LandingVoltage, settings.ReturnHeight, settings.ReturnSpeed });

            device.Send("8F 01 02 03");
            var raw = Next<AirMotorStandData>();
            Assert.Equal((0x8f, 3), (raw.Cmd, raw.DataLen));
            Assert.Equal(new byte[] { 1, 2, 3 }, raw.Data);

            device.Send("81 05");
            var other = Next<StandBaseData>();
            Assert.Equal((0x81, 1), (other.Cmd, other.DataLen));

            device.Send(TELEMETRY);
            var info = Next<AirMotorInfoData>();
            Assert.Equal((0x80, 27), (info.Cmd, info.DataLen));
            Assert.Equal(new[] { 90f, -15f, 180f, 123.4f }, new[] { info.Pitch, info.Roll, info.Yaw, info.Alt });
            Assert.Equal(new sbyte[] { -20, 30, -56, -10, 1, 2, 3, 4 },
                new[] { info.Ch1, info.Ch2, info.Ch3, info.Ch4, info.Ch5, info.Ch6, info.Ch7, info.Ch8 });
            Assert.Equal(new[] { 116.3974, 39.9042 }, new[] { info.Lat, info.Lng });
            Assert.Equal(new byte[] { 9, 126, 2 }, new[] { info.Num, info.Voltage, info.FlyStatus });
        }

        [Fact]
        public void ReceiveSkipsBadBytesAndJoinsFramesSentInPieces()
        {
            // garbage with stray headers, then a frame with a wrong checksum, then a good frame
            device.Send("raw 00 13 55 37 55 AA 07 55 AA 81 01 05 00 00");
            device.Send("82 07");
            Assert.Equal(0x82, Next<StandBaseData>().Cmd);

            // split inside the header
            device.Send("raw 55 AA 83");
            // The pause lets the first piece arrive alone, so the decoder must hold a partial
            // frame. 83 01 05 sums to 89, and 0x83 + 0x84 + 0x89 = 0x190 gives 90.
            Thread.Sleep(400);
            device.Send("raw 01 05 89 90");
            Assert.Equal(0x83, Next<StandBaseData>().Cmd);

            // split just before the last checksum byte
            device.Send("raw 55 AA 84 01 05 8A");
            // Only the second checksum is held back here: 84 01 05 sums to 8A, and 0x84 + 0x85 +
            // 0x8A = 0x193 gives 93.
            Thread.Sleep(400);
            device.Send("raw 93");
            Assert.Equal(0x84, Next<StandBaseData>().Cmd);

            StandBaseData extra;
            // No further frame may have been decoded from the garbage or the pieces.
            Assert.False(frames.TryTake(out extra, 300));
        }

        [Fact]
        public void SendReachesTheDevice()
        {
            byte[] buffer = DataProcess.getCmdBuffer(0x86, (ushort)0x1234);
            dataProcess.SendDate(buffer, 0, buffer.Length);
            Assert.Equal("got 86 02 34 12 ok", device.WaitFor("got"));
        }

        private static string WriteFirmware(int size)
        {
            string path = Path.Combine(Path.GetTempPath(), "airmotor-" + Guid.NewGuid().ToString("N"), "firmware.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var bytes = new byte[size];
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void UploadSendsTheFirmwareToTheBootloader()
        {
            string firmware = WriteFirmware(3000);
            string received = Path.Combine(Path.GetDirectoryName(firmware), "received.bin");
            var progress = new List<(int, int, int)>();
            OnRecivedUpdateCmdEventHandler onUpdate = (s, e) => progress.Add((e.Step, e.Value, e.Max));
            dataProcess.OnRecivedUpdateCmd += onUpdate;
            device.Send("boot " + received);

            dataProcess.PauseStandWork();
            // forty telemetry frames (1320 bytes) arrive while the reader is paused and wait in the port
            Thread.Sleep(300);
            // The upload must read past these 1320 buffered bytes to reach the bootloader's
            // replies.
            device.Send("raw " + string.Join(" ", Enumerable.Repeat(TELEMETRY_FRAME, 40)));
            var result = dataProcess.YmodemUploadFile(firmware);
            dataProcess.ResumeStandWork();
            dataProcess.OnRecivedUpdateCmd -= onUpdate;

            Assert.True(result.Status, result.Massage);
            Assert.Equal("received firmware.bin 3000", device.WaitFor("received"));
            Assert.Equal(File.ReadAllBytes(firmware), File.ReadAllBytes(received));
            // Each entry is (step, value, max): step 1 once, step 2 once per block up to the Max
            // of 3 for 3000 bytes, then step 3, then step 4 with zeros.
            Assert.Equal(new[] { (1, 0, 3), (2, 1, 3), (2, 2, 3), (2, 3, 3), (3, 3, 3), (4, 0, 0) }, progress);
        }

        [Fact]
        public void UploadFailsWhenTheDeviceIsNotInTheBootloader()
        {
            device.Send(TELEMETRY);
            dataProcess.PauseStandWork();
            var result = dataProcess.YmodemUploadFile(WriteFirmware(100));
            dataProcess.ResumeStandWork();

            Assert.False(result.Status);
            // The upload returns this fixed message when the answer is telemetry instead of the
            // bootloader.
            Assert.Equal("程序未进入BootLoader模式!", result.Massage);
        }

        [Fact]
        public void DisconnectWhilePausedClosesThePort()
        {
            // Link is a symbolic link to the pseudo-terminal. The port counts as open while any
            // descriptor in /proc/self/fd points at that terminal, which ties this test to Linux.
            string pts = new FileInfo(device.Link).LinkTarget;
            Func<bool> portOpen = () => Directory.GetFiles("/proc/self/fd").Any(fd => new FileInfo(fd).LinkTarget == pts);
            Assert.True(portOpen());

            dataProcess.PauseStandWork();
            Thread.Sleep(300);
            // Even while the reader is paused, disconnecting must close the port within the half
            // second allowed.
            dataProcess.DisConnectDevice();
            Thread.Sleep(500);
            Assert.False(portOpen());
        }

        [Fact]
        public void ComListNamesThePortsOfThisMachine()
        {
            // GetComList must return exactly the names SerialPort.GetPortNames returns, in the
            // same order.
            Assert.Equal(SerialPort.GetPortNames(), SerialPortEntity.GetComList());
        }
    }
}

/*
 * Checks where each value lands in the reply bytes that callers parse. xUnit builds a new
 * instance, and so a new Sensor at 21.5 degrees and 40.0 percent, for every test, while the
 * SerialPair fixture is shared by them. Dispose closes the program's port before the sensor's.
 */
using System;
using SensorStandIn;
using TempHumMonitor_Pro.common;
using TempHumMonitor_Pro.Serivce;
using Xunit;

namespace TempHumMonitor_Pro.Tests
{
    /// <summary>
    /// DevSerivce as the program calls it, on end A of the pair, with the sensor stand-in on end B.
    /// </summary>
    public class DevSerivceTests : IClassFixture<SerialPair>, IDisposable
    {
        private readonly Sensor sensor;

        public DevSerivceTests(SerialPair pair)
        {
            sensor = new Sensor(pair.B, 21.5, 40.0);
            sensor.Start();
            pair.OpenProgramSide();
        }

        public void Dispose()
        {
            SerialCommunicatorSerivce.CloseSerial();
            sensor.Dispose();
            // The 300 ms set by ReadDevInfoTest lives in a static field and would otherwise carry
            // into later tests.
            UtilParam.rev_timeout_general = 3000;
        }

        private static int Register(byte[] revDatas, int b)
        {
            return (revDatas[b] << 8) + revDatas[b + 1];
        }

        private static byte[] ReadInfo(byte addr)
        {
            // 45 bytes is a read-holding reply for 20 registers: address, function and byte count,
            // then 40 data bytes, then two CRC bytes.
            byte[] revDatas = new byte[45];
            Assert.True(DevSerivce.readDevInfo(addr, 45, ref revDatas));
            return revDatas;
        }

        [Fact]
        public void ReadDevInfo_HoldsTheSensorsSettingsAtTheOffsetsTheWindowParses()
        {
            sensor.Holding[3] = 69;
            sensor.Holding[4] = 3;
            sensor.Holding[15] = 5;
            byte[] revDatas = ReadInfo(1);

            // Register n starts at byte 3 + 2n: the address is at 3, parity (register 3) at 9 and
            // LED level (register 15) at 33. The model's characters sit in the low bytes 14 to 28.
            Assert.Equal(1, Register(revDatas, 3));
            Assert.Equal(96, Register(revDatas, 5));
            Assert.Equal(69, Register(revDatas, 9));
            Assert.Equal(3, Register(revDatas, 11));
            Assert.Equal(5, Register(revDatas, 33));
            string model = "";
            for (int i = 14; i < 30; i += 2)
                model += (char)revDatas[i];
            Assert.Equal(Sensor.Model, model);
            string boot = "";
            for (int i = 35; i < 43 && Register(revDatas, i) != 0; i += 2)
                boot += (char)Register(revDatas, i);
            Assert.Equal(Sensor.Firmware, boot);
        }

        [Fact]
        public void DataCollection_BelowZero_ParsesAsThePollingLoopDoes()
        {
            sensor.Temperature = -10.3;
            sensor.Humidity = 55.3;
            byte[] revDatas = new byte[9];
            Assert.True(DevSerivce.dataCollection(1, 9, ref revDatas));

            int humidity = Register(revDatas, 3);
            int temperature = Register(revDatas, 5);
            // -103 travels as 0xFF99, which is 65433 unsigned. ConvertComplementCode gives back
            // -103, and dividing by ten gives -10.3.
            Assert.True(temperature > 32767);
            Assert.Equal(-10.3, Util.ConvertComplementCode(temperature) / 10d, 6);
            Assert.Equal(55.3, humidity / 10d, 6);
        }

        [Fact]
        public void ReadDevInfoTest_AnswersForTheSensorsAddressOnly()
        {
            byte[] revDatas = new byte[7];
            Assert.True(DevSerivce.readDevInfo_test(1, 7, ref revDatas));
            // The sensor ignores frames for address 2, so this call can only time out, and 300 ms
            // keeps that wait short.
            UtilParam.rev_timeout_general = 300;
            Assert.False(DevSerivce.readDevInfo_test(2, 7, ref revDatas));
        }

        [Fact]
        public void DefaultDev_PutsChangedSettingsBack_AndResetDevIsAcknowledged()
        {
            sensor.Holding[0] = 7;
            sensor.Holding[1] = 1152;
            sensor.Holding[3] = 68;
            sensor.Holding[4] = 2;
            sensor.Holding[15] = 2;
            byte[] revDatas = new byte[8];
            // The sensor now answers at 7. The settings it restores include address 1, so the next
            // read goes to 1.
            Assert.True(DevSerivce.defaultDev(7, 8, ref revDatas));

            byte[] info = ReadInfo(1);
            Assert.Equal(new[] { 1, 96, 8, 78, 1 }, new[] { Register(info, 3), Register(info, 5), Register(info, 7), Register(info, 9), Register(info, 11) });
            Assert.Equal(8, Register(info, 33));

            Assert.True(DevSerivce.resetDev(1, 8, ref revDatas));
            Assert.Equal(new byte[] { 1, 0x06, 0x00, 0x20, 0x00, 0x01 }, revDatas[..6]);
        }
    }
}

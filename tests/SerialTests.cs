/*
 * Checks the serial layer and its helpers: that bytes arriving on the program's port land in
 * UtilParam's receive ring, and that a missing port, a closed port and a bad CRC give false. It
 * also checks how the ring buffer wraps, empties and clears beside a second thread, and the sign
 * conversion of 16-bit readings. One SerialPair serves the class, and Dispose closes the port and
 * puts the timeout back after each test.
 */
using System;
using System.IO.Ports;
using System.Threading;
using TempHumMonitor_Pro.common;
using TempHumMonitor_Pro.entity;
using TempHumMonitor_Pro.Serivce;
using Xunit;

namespace TempHumMonitor_Pro.Tests
{
    public class SerialTests : IClassFixture<SerialPair>, IDisposable
    {
        private readonly SerialPair pair;

        public SerialTests(SerialPair pair)
        {
            this.pair = pair;
        }

        public void Dispose()
        {
            SerialCommunicatorSerivce.CloseSerial();
            UtilParam.rev_timeout_general = 3000;
        }

        [Fact]
        public void OpenSerial_PutsReceivedBytesInTheRing_AndCloseSerialClosesThePort()
        {
            pair.OpenProgramSide();
            // Clearing first leaves only the three bytes written below, so the comparison is
            // exact. The wait loop gives them up to 2 s (200 x 10 ms) to arrive.
            UtilParam.ringBufferRev.Clear();
            using (SerialPort other = new SerialPort(pair.B))
            {
                other.Open();
                other.Write(new byte[] { 0x01, 0x03, 0xFF }, 0, 3);
                for (int i = 0; i < 200 && UtilParam.ringBufferRev.Count < 3; i++)
                    Thread.Sleep(10);
            }
            Assert.Equal(new byte[] { 0x01, 0x03, 0xFF }, UtilParam.ringBufferRev.GetAllData());

            Assert.True(SerialCommunicatorSerivce.CloseSerial());
            Assert.False(UtilParam.serialPort.IsOpen);
        }

        [Fact]
        public void OpenSerial_OnAMissingPort_ReturnsFalseAndFlagsThePortError()
        {
            bool isUartException = false;
            Assert.False(SerialCommunicatorSerivce.OpenSerial(pair.A + "-missing", 9600, Parity.None, 8, StopBits.One, ref isUartException));
            Assert.True(isUartException);
        }

        [Fact]
        public void DevSerivce_GivesFalse_ForAWrongCrc_AndForAClosedPort()
        {
            pair.OpenProgramSide();
            UtilParam.rev_timeout_general = 1000;
            using (SerialPort device = new SerialPort(pair.B) { ReadTimeout = 2000 })
            {
                device.Open();
                Thread reply = new Thread(() =>
                {
                    byte[] request = new byte[8];
                    // Reading the whole 8-byte request before replying makes the reply arrive
                    // after request has cleared the ring, which would otherwise discard it.
                    for (int n = 0; n < 8; )
                        n += device.Read(request, n, 8 - n);
                    // A well-formed humidity and temperature reply whose CRC is wrong.
                    device.Write(new byte[] { 0x01, 0x04, 0x04, 0x02, 0x29, 0x00, 0xFA, 0x00, 0x00 }, 0, 9);
                });
                reply.Start();
                byte[] revDatas = new byte[9];
                Assert.False(DevSerivce.dataCollection(1, 9, ref revDatas));
                reply.Join();
                // revDatas has been filled, so the false came from the CRC check after the reply
                // arrived, not from the timeout.
                Assert.Equal(0x04, revDatas[1]);
            }

            SerialCommunicatorSerivce.CloseSerial();
            byte[] again = new byte[9];
            // Writing to a closed SerialPort throws InvalidOperationException, which request turns
            // into false.
            Assert.False(DevSerivce.dataCollection(1, 9, ref again));
        }

        [Fact]
        public void RingBufferRev_WrapsAndDropsItsOldestByteWhenFull()
        {
            RingBufferRev ring = new RingBufferRev(4);
            ring.Enqueue(1);
            ring.Enqueue(2);
            Assert.Equal(1, ring.Dequeue());
            ring.Enqueue(3);
            ring.Enqueue(4);
            ring.Enqueue(5);
            // A ring of size 4 holds at most three bytes. With 2 left in it, enqueuing 3, 4 and 5
            // would make four, so the oldest, 2, is dropped.
            Assert.Equal(3, ring.Count);
            Assert.Equal(new byte[] { 3, 4, 5 }, ring.GetAllData());
            Assert.Equal(5, ring.Tail());
        }

        [Fact]
        public void RingBufferRev_Empty_HasNoData_AndRefusesToDequeue()
        {
            RingBufferRev ring = new RingBufferRev(4);
            ring.Enqueue(1);
            ring.Clear();
            Assert.True(ring.IsEmpty());
            // An empty ring gives null rather than an empty array, so callers must check for null.
            Assert.Null(ring.GetAllData());
            Assert.Throws<InvalidOperationException>(() => ring.Dequeue());
        }

        [Fact]
        public void RingBufferRev_Clear_IsNotUndoneByAConcurrentEnqueueOrDequeue()
        {
            RingBufferRev ring = new RingBufferRev(64);
            int round = 0, done = 0;
            Thread other = new Thread(() =>
            {
                for (int n = 1; n <= 100000; n++)
                {
                    // Spins until the main thread opens round n, so exactly one Enqueue or Dequeue
                    // runs against each second Clear.
                    while (Volatile.Read(ref round) < n) { }
                    try
                    {
                        if (n % 2 == 0) ring.Enqueue(9); else ring.Dequeue();
                    }
                    catch (InvalidOperationException) { }
                    Volatile.Write(ref done, n);
                }
            }) { IsBackground = true };
            other.Start();
            for (int n = 1; n <= 100000; n++)
            {
                ring.Clear();
                // Five bytes give the Dequeue something to take if it runs first, and a Clear that
                // was undone would show as a count of 4 or 5.
                for (byte b = 0; b < 5; b++)
                    ring.Enqueue(b);
                Volatile.Write(ref round, n);
                ring.Clear();
                while (Volatile.Read(ref done) < n) { }
                // Clear before the other call leaves at most the new byte; Clear after it, none.
                Assert.InRange(ring.Count, 0, 1);
            }
        }

        [Fact]
        public void ConvertComplementCode_GivesTheValueBelowZero()
        {
            // 0xFF9C is 65436, and 65436 - 65536 gives -100.
            Assert.Equal(-100, Util.ConvertComplementCode(0xFF9C));
            Assert.Equal(-1, Util.ConvertComplementCode(0xFFFF));
        }
    }
}

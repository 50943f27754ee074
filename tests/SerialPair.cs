using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// The tests share UtilParam's static port and receive ring.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TempHumMonitor_Pro.Tests
{
    /// <summary>
    /// Two ends of a socat pseudo-terminal pair: what is written at one end is read at the other.
    /// </summary>
    public sealed class SerialPair : IDisposable
    {
        public readonly string A;
        public readonly string B;
        private readonly Process socat;

        public SerialPair()
        {
            string dir = Directory.CreateTempSubdirectory("thm-").FullName;
            A = Path.Combine(dir, "ttyA");
            B = Path.Combine(dir, "ttyB");
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + B);
            for (int i = 0; i < 100 && !(File.Exists(A) && File.Exists(B)); i++)
                Thread.Sleep(50);
        }

        /// <summary>Opens end A as the program does, with the settings it uses by default.</summary>
        public void OpenProgramSide()
        {
            bool isUartException = false;
            Assert.True(Serivce.SerialCommunicatorSerivce.OpenSerial(A, 9600, System.IO.Ports.Parity.None, 8,
                System.IO.Ports.StopBits.One, ref isUartException));
        }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
        }
    }
}

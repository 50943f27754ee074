// Stand-in for the temperature and humidity sensor, which we don't have. It opens a serial port
// and answers Modbus RTU requests from its own registers, by the register map that DevSerivce
// names: holding registers (function 03 and 06), input registers (function 04) and the command
// register 0x0020 (1 restart, 2 factory settings).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

namespace SensorStandIn
{
    public class Sensor : IDisposable
    {
        public const string Model = "TH485-SI";
        public const string Firmware = "V1.3";

        // 0 address, 1 baud/100, 2 data bits, 3 parity code, 4 stop-bit code, 5-12 model,
        // 13-14 unused, 15 LED level, 16-19 firmware.
        public readonly ushort[] Holding = new ushort[20];
        public double Temperature;
        public double Humidity;

        private readonly SerialPort port;
        private Thread thread;
        private volatile bool running;

        public Sensor(string portName, double temperature, double humidity)
        {
            Temperature = temperature;
            Humidity = humidity;
            FactorySettings();
            for (int i = 0; i < Model.Length; i++)
                Holding[5 + i] = Model[i];
            for (int i = 0; i < Firmware.Length; i++)
                Holding[16 + i] = Firmware[i];
            port = new SerialPort(portName, Holding[1] * 100, Parity.None, 8, StopBits.One) { ReadTimeout = 20 };
        }

        private void FactorySettings()
        {
            Holding[0] = 1;
            Holding[1] = 96;
            Holding[2] = 8;
            Holding[3] = 78;
            Holding[4] = 1;
            Holding[15] = 8;
        }

        public void Start()
        {
            port.Open();
            running = true;
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        // A pause longer than ReadTimeout ends a frame, as silence does on an RTU line.
        private void Run()
        {
            List<byte> frame = new List<byte>();
            while (running)
            {
                try
                {
                    frame.Add((byte)port.ReadByte());
                }
                catch (TimeoutException)
                {
                    if (frame.Count > 0)
                        Answer(frame.ToArray());
                    frame.Clear();
                }
                catch (Exception)
                {
                    if (running)
                        Thread.Sleep(20);
                }
            }
        }

        private void Answer(byte[] req)
        {
            if (req.Length != 8 || req[0] != Holding[0] || Crc(req, 6) != (req[6] | req[7] << 8))
                return;
            int reg = req[2] << 8 | req[3];
            int value = req[4] << 8 | req[5];
            ushort[] regs;
            switch (req[1])
            {
                case 0x03:
                    regs = Holding;
                    break;
                case 0x04:
                    regs = new ushort[] { (ushort)(short)Math.Round(Humidity * 10), (ushort)(short)Math.Round(Temperature * 10) };
                    break;
                case 0x06:
                    if (reg == 0x0020 && value == 2)
                        FactorySettings();
                    else if (reg <= 4 || reg == 15)
                        Holding[reg] = (ushort)value;
                    else if (reg != 0x0020 || value != 1)
                        return;
                    // A restart keeps the registers; the new line settings only matter on a real line.
                    Send(req, 6);
                    return;
                default:
                    return;
            }
            if (value < 1 || reg + value > regs.Length)
                return;
            byte[] reply = new byte[3 + 2 * value + 2];
            reply[0] = req[0];
            reply[1] = req[1];
            reply[2] = (byte)(2 * value);
            for (int i = 0; i < value; i++)
            {
                reply[3 + 2 * i] = (byte)(regs[reg + i] >> 8);
                reply[4 + 2 * i] = (byte)regs[reg + i];
            }
            Send(reply, reply.Length - 2);
        }

        // Sends the first len bytes of frame followed by their CRC, low byte first.
        private void Send(byte[] frame, int len)
        {
            int crc = Crc(frame, len);
            frame[len] = (byte)crc;
            frame[len + 1] = (byte)(crc >> 8);
            port.Write(frame, 0, len + 2);
        }

        // CRC-16/MODBUS: reflected polynomial 0xA001, start value 0xFFFF.
        private static int Crc(byte[] data, int len)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }

        public void Dispose()
        {
            running = false;
            port.Close();
            thread?.Join();
        }

        // dotnet run --project stubs/SensorStandIn -- <port> <temperature> <humidity>
        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: SensorStandIn <port> <temperature> <humidity>");
                Environment.Exit(2);
            }
            Sensor sensor = new Sensor(args[0], double.Parse(args[1], CultureInfo.InvariantCulture),
                double.Parse(args[2], CultureInfo.InvariantCulture));
            sensor.Start();
            Console.WriteLine("sensor stand-in on " + args[0] + ", address " + sensor.Holding[0] + "; Ctrl+C ends it");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

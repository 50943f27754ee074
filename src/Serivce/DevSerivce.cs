using System;
using System.Diagnostics;
using System.Threading;
using TempHumMonitor_Pro.common;

namespace TempHumMonitor_Pro.Serivce
{
    /// <summary>
    /// Modbus RTU requests to the sensor. Each call clears the receive ring, sends one request
    /// frame, waits up to rev_timeout_general ms for len reply bytes and checks the address, the
    /// function and the CRC. Every exception is turned into a false result, so the polling loop
    /// never ends on one.
    /// </summary>
    class DevSerivce
    {
        public const byte FUNC_READ_HOLDING = 0x03;
        public const byte FUNC_READ_INPUT = 0x04;
        public const byte FUNC_WRITE_SINGLE = 0x06;

        //保持寄存器: 地址,波特率/100,数据位,校验位,停止位,型号(5~12),亮度(15),固件版本(16~19)
        public const ushort REG_ADDR = 0x0000;
        public const ushort REG_BAUD = 0x0001;
        public const ushort REG_DATA_BITS = 0x0002;
        public const ushort REG_PARITY = 0x0003;
        public const ushort REG_STOP_BITS = 0x0004;
        public const ushort REG_MODEL = 0x0005;
        public const ushort REG_LED = 0x000F;
        public const ushort REG_BOOT = 0x0010;
        public const ushort DEV_INFO_COUNT = 20;
        public const ushort DEV_INFO_TEST_COUNT = 1;

        //输入寄存器: 湿度x10,温度x10
        public const ushort REG_HUMIDITY = 0x0000;
        public const ushort DATA_COUNT = 2;

        //命令寄存器: 1 复位, 2 恢复出厂
        public const ushort REG_COMMAND = 0x0020;
        public const ushort CMD_RESET = 1;
        public const ushort CMD_DEFAULT = 2;

        // saveDev writes its six values to these registers, in this order.
        public static readonly ushort[] SAVE_REGS = { REG_ADDR, REG_BAUD, REG_DATA_BITS, REG_PARITY, REG_STOP_BITS, REG_LED };

        public static bool dataCollection(byte slave, int len, ref byte[] revDatas)
        {
            return request(slave, FUNC_READ_INPUT, REG_HUMIDITY, DATA_COUNT, len, ref revDatas);
        }

        public static bool readDevInfo_test(byte addr, int len, ref byte[] revDatas)
        {
            return request(addr, FUNC_READ_HOLDING, REG_ADDR, DEV_INFO_TEST_COUNT, len, ref revDatas);
        }

        public static bool readDevInfo(byte addr, int len, ref byte[] revDatas)
        {
            return request(addr, FUNC_READ_HOLDING, REG_ADDR, DEV_INFO_COUNT, len, ref revDatas);
        }

        public static bool resetDev(byte addr, int len, ref byte[] revDatas)
        {
            return request(addr, FUNC_WRITE_SINGLE, REG_COMMAND, CMD_RESET, len, ref revDatas);
        }

        public static bool defaultDev(byte addr, int len, ref byte[] revDatas)
        {
            return request(addr, FUNC_WRITE_SINGLE, REG_COMMAND, CMD_DEFAULT, len, ref revDatas);
        }

        /// <summary>
        /// Writes { address, baud/100, data bits, parity code, stop-bit code, LED level }. The
        /// device answers to a new address at once, so the writes after it go to that address and
        /// the connection address in the view model follows it.
        /// </summary>
        public static bool saveDev(byte addr, int len, ref byte[] revDatas, uint[] values, MainWindow mainWindow)
        {
            try
            {
                for (int i = 0; i < SAVE_REGS.Length; i++)
                {
                    if (!request(addr, FUNC_WRITE_SINGLE, SAVE_REGS[i], (ushort)values[i], len, ref revDatas))
                    {
                        return false;
                    }
                    if (SAVE_REGS[i] == REG_ADDR)
                    {
                        addr = (byte)values[i];
                        mainWindow.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                mainWindow.viewModel.ConAddr = addr + "";
                            }
                            catch (Exception) { }
                        }));
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends addr, func, the register and the value (or count), then the CRC low byte first,
        /// and waits for a reply of len bytes.
        /// </summary>
        private static bool request(byte addr, byte func, ushort reg, ushort value, int len, ref byte[] revDatas)
        {
            try
            {
                byte[] frame = { addr, func, (byte)(reg >> 8), (byte)reg, (byte)(value >> 8), (byte)value, 0, 0 };
                ushort crc = CRC16(frame, 6);
                frame[6] = (byte)crc;
                frame[7] = (byte)(crc >> 8);

                UtilParam.ringBufferRev.Clear();
                UtilParam.serialPort.Write(frame, 0, frame.Length);

                Stopwatch stopwatch = Stopwatch.StartNew();
                while (UtilParam.ringBufferRev.Count < len)
                {
                    if (stopwatch.ElapsedMilliseconds > UtilParam.rev_timeout_general)
                    {
                        return false;
                    }
                    Thread.Sleep(1);
                }
                for (int i = 0; i < len; i++)
                {
                    revDatas[i] = UtilParam.ringBufferRev.Dequeue();
                }
                crc = CRC16(revDatas, len - 2);
                return revDatas[0] == addr && revDatas[1] == func
                    && revDatas[len - 2] == (byte)crc && revDatas[len - 1] == (byte)(crc >> 8);
            }
            catch (Exception)
            {
                return false;
            }
        }

        //CRC-16/MODBUS
        private static ushort CRC16(byte[] datas, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= datas[i];
                for (int j = 0; j < 8; j++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}

/*
 * Opens and closes the one shared serial port held in UtilParam. Every byte received is copied
 * into the shared ring buffer to be read later.
 */
using System;
using System.IO.Ports;
using TempHumMonitor_Pro.common;

namespace TempHumMonitor_Pro.Serivce
{
    class SerialCommunicatorSerivce
    {
        public static bool OpenSerial(string com, int baud, Parity parity,
               int dataBits, StopBits stopBits, ref bool is_uart_exception)
        {
            try
            {
                // Reset at the start so that true after the call means this attempt failed.
                is_uart_exception = false;
                UtilParam.serialPort = new SerialPort(com, baud, parity,
                       dataBits,
                       stopBits);
                UtilParam.serialPort.ReadBufferSize = UtilParam.serialPortReadBufferSize;
                UtilParam.serialPort.DataReceived += new SerialDataReceivedEventHandler(Serial_Received);
                UtilParam.serialPort.Open();
                return true;
            }
            catch (Exception)
            {
                is_uart_exception = true;
                return false;
            }
        }

        //串口继续通讯的函数
        private static void Serial_Received(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on a SerialPort worker thread, not the UI thread. It reads all bytes available
            // at that moment and enqueues them one by one, so a full ring drops its oldest bytes.
            SerialPort serialPortRev = (SerialPort)sender;
            try
            {
                int bytes = serialPortRev.BytesToRead;
                if (bytes > 0)
                {
                    byte[] data = new byte[bytes];
                    serialPortRev.Read(data, 0, bytes);
                    for (int i = 0; i < bytes; i++)
                    {
                        UtilParam.ringBufferRev.Enqueue(data[i]);
                    }
                }
            }
            catch (Exception) { }
        }

        public static bool CloseSerial()
        {
            try
            {
                // If no port was ever opened, serialPort is null; the resulting exception makes
                // this return false.
                if (UtilParam.serialPort.IsOpen)
                {
                    UtilParam.serialPort.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

/*
 * Helpers to list serial port names, returning null on error, and to turn a 16-bit raw reading
 * into a signed value.
 */
using System;
using System.IO.Ports;

namespace TempHumMonitor_Pro.Serivce
{
    class Util
    {
        public static string[] getComPort()
        {
            try
            {
                return SerialPort.GetPortNames();
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Positive input becomes input minus 65536, so 65436 gives -(65535 - 65436 + 1) = -100;
        /// zero or negative input has 65536 added.
        /// </summary>
        public static int ConvertComplementCode(int OriginalCode)

        {

            int maxPlus = 32767;
            int maxMinus = -32768;//元素的取值范围

            int maxInterval = maxPlus - maxMinus;

            int N = 0;//补码
            //被减数和补码之间相差1
            if (OriginalCode > 0)
            {
                N = -(maxInterval - OriginalCode + 1);
            }
            else
            {
                N = maxInterval + OriginalCode + 1;
            }

            return N;
        }
    }
}

/*
 * Fixed option tables for serial settings: numeric baud rates, plus parity, stop bit and data bit
 * choices as display strings.
 */
using TempHumMonitor_Pro.common;

namespace TempHumMonitor_Pro.entity
{
    class ComParam
    {
        public int[] baudRates = { 600, 1200, 2400, 4800, 9600, 14400, 19200, 38400, 56000, 57600, 115200, 128000, 230400, 256000, 460800, 921600, 1024000 };
        public string[] parityStrs = { "NONE", "ODD", "EVEN" };
        public string[] stopBitStrs = { "1", "1.5", "2" };
        public string[] dataBitStrs = { "7", "8", "9" };
        /// <summary>
        /// Holds only "8", a narrower set than dataBitStrs.
        /// </summary>
        public string[] devDataBitStrs = { "8" };
    }
}

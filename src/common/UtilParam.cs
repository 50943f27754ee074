using System.IO.Ports;
using TempHumMonitor_Pro.entity;

namespace TempHumMonitor_Pro.common
{
    class UtilParam
    {
        public static ComParam comParam = new ComParam();


        public static SerialPort serialPort;
        public static string con_com;
        public static int con_baud;
        public static Parity con_parity;
        public static int con_dataBits;
        public static StopBits con_stopBits;
        /// <summary>
        /// This size is used for both the port read buffer and the receive ring buffer.
        /// The ring buffer holds one slot fewer than this size, because head equal to tail means
        /// empty.
        /// </summary>
        public static int serialPortReadBufferSize = 1024 * 5;
        public static int conStatus = 0;

        public static int workStatus = -1;

        //主带队列
        public static RingBufferRev ringBufferRev = new RingBufferRev(UtilParam.serialPortReadBufferSize);

        public static int rev_timeout_general = 3000;
        
        //软件版本号
        public static string ver = "v1.0.2";
        public static int testBaudIndex = 4;
        public static string Local_Connection_Information_Folder = "C:\\dalvavik";
        public static  string Local_Connection_Information_File = "temphum.ini";

    }
}

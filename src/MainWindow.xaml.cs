/*
 * Configures a serial-connected device from a borderless WPF window. At startup the window fills
 * the view model's drop-down lists, then restores the last connection settings from a key:value
 * text file, and it writes them back when it closes. The connect button opens the port at a fixed
 * baud rate, or starts a worker thread that cycles through baud rates until the device answers a
 * short read. The read, save, reset and factory-default actions each run on their own thread: each
 * stops the data collection thread, sends one device command, then restarts collection. Static
 * UtilParam flags coordinate the threads: conStatus marks an open connection and workStatus marks
 * a device operation in progress, and worker threads change the UI through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TempHumMonitor_Pro.common;
using TempHumMonitor_Pro.entity;
using System.IO;
using System.Windows.Interop;
using System.IO.Ports;
using TempHumMonitor_Pro.Serivce;
using System.Text.RegularExpressions;
using TempHumMonitor_Pro.Tool;
using TempHumMonitor_Pro.View;
using System.Threading;

namespace TempHumMonitor_Pro
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The DataContext of the XAML bindings. Every handler and worker reads settings and writes
        /// the status line through it, and worker threads mostly do so inside Dispatcher.Invoke.
        /// </summary>
        public View.ViewModel viewModel;
        /// <summary>
        /// Holds the automatic baud search thread so that the connect button can abort it. It stays
        /// null until the first AUTO connection, so on the first click the abort attempt in
        /// Btn_con_Click throws, and that exception is swallowed there.
        /// </summary>
        private Thread thread_test_baud;
        /// <summary>
        /// Key/value pairs parsed from the saved connection file, filled by readLocalDevInfo.
        /// Dictionary.Add throws on a repeated key, so a file with a duplicate key, or a second
        /// fill of this same field, stops reading at that line.
        /// </summary>
        private Dictionary<string, string> map = new Dictionary<string, string>();
        public MainWindow()
        {
            // InitializeComponent must run first because the next lines use named controls
            // (windowTitle, myImage) that it creates from the XAML.
            InitializeComponent();
            windowTitle.Text = windowTitle.Text + " " + UtilParam.ver;

            // The logo is loaded from an application resource through an absolute pack URI.
            // BeginInit and EndInit bracket the UriSource assignment, and the finished image is
            // then handed to the Image control.
            string imgPath = "pack://application:,,,/Resource/Img/zaldetec_tr.png";
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri(imgPath, UriKind.Absolute);
            myBitmapImage.EndInit();
            myImage.Source = myBitmapImage;
            // Order matters here. The view model must exist and be the DataContext before
            // initParam fills its lists. initParam must run before readLocalDevInfo, because the
            // restore step selects items in the lists that initParam builds; in the other order,
            // the saved port name would be matched against an empty list.
            this.viewModel = new View.ViewModel();
            this.DataContext = this.viewModel;
            initParam();
            readLocalDevInfo();
            // The Closed handler writes the current connection settings to the file that
            // readLocalDevInfo reads at the next start.
            this.Closed += new EventHandler(Window_Closed);
        }

        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the borderless window be moved by pressing the left button anywhere that raises
            // this preview event. DragMove keeps control until the button is released.
            this.DragMove();
        }

        /// <summary>
        /// 读取上一次的本地连接信息
        /// </summary>
        public void readLocalDevInfo()
        {
            // Any failure outside the inner try blocks, such as being unable to create the folder,
            // ends the restore silently and leaves the defaults from initParam in place.
            try
            {
                /// 读取上一次的本地连接信息
                string path = UtilParam.Local_Connection_Information_Folder + "\\" + UtilParam.Local_Connection_Information_File;
                // The folder and an empty file are created on first run, so the reader below never
                // meets a missing file, and an empty file simply restores nothing.
                if (!Directory.Exists(UtilParam.Local_Connection_Information_Folder))
                {
                    Directory.CreateDirectory(UtilParam.Local_Connection_Information_Folder);
                }
                if (!File.Exists(path))
                {
                    FileStream fs1 = new FileStream(path, FileMode.Create, FileAccess.Write);//创建写入文件 
                    fs1.Flush();
                    fs1.Close();
                }

                String infos = "";
                StreamReader sr = null;
                try
                {
                    sr = new StreamReader(path, Encoding.UTF8);
                    String line;
                    // The file is read line by line until ReadLine returns null. A trailing
                    // newline written by Window_Closed adds no extra line.
                    while ((line = sr.ReadLine()) != null)
                    {

                        infos = line;
                        // Each line is split at its first colon: 'com_Serialport:COM3' gives the
                        // key 'com_Serialport' and the value 'COM3', and any later colons stay in
                        // the value. A line without a colon makes IndexOf return -1, so Substring
                        // throws. That exception, like a duplicate key, ends reading, and the
                        // pairs read so far are kept.
                        map.Add(infos.Substring(0, infos.IndexOf(":")), infos.Substring(infos.IndexOf(":") + 1, infos.Length - infos.IndexOf(":") - 1));
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine(2);
                }
                finally
                {
                    if (sr != null)
                        sr.Close();
                }
                try
                {
                    // infos keeps only the last line read, so this check only tells whether the
                    // file had at least one line. An empty file skips every restore step and keeps
                    // the defaults from initParam.
                    if (!infos.Equals(""))
                    {
                        string comSerialport;
                        // TryGetValue leaves the out value null when the key is missing. Each
                        // block below uses that to skip its own setting, and each block has its
                        // own catch, so one bad value does not stop the others.
                        map.TryGetValue("com_Serialport", out comSerialport);
                        if (comSerialport != null)
                        {
                            try
                            {
                                // The saved port name is matched against the port list that exists
                                // now. If the port is gone, the selection stays at index 0 as set
                                // by initParam. If a name appears more than once, the last match
                                // wins because the loop does not stop.
                                for (int i = 0; i < viewModel.ComPort.Count; i++)
                                {
                                    if (viewModel.ComPort[i].Equals(comSerialport))
                                    {
                                        viewModel.SelectedComPort = i;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        string comBaudRate;
                        map.TryGetValue("com_baudrate", out comBaudRate);
                        if (comBaudRate != null)
                        {
                            try
                            {
                                // The baud rate is restored as the item text, such as '9600' or
                                // 'AUTO', not as an index, matching the way Window_Closed saves
                                // it.
                                viewModel.SelectedConComBaudRate = comBaudRate;
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        string com_DataBits;
                        map.TryGetValue("com_DataBits", out com_DataBits);
                        if (com_DataBits != null)
                        {
                            try
                            {
                                // Data bits, parity and stop bits are saved by Window_Closed as
                                // list indexes, so they come back as integers. For example, a
                                // stored '1' selects the second data-bit item, which Btn_con_Click
                                // turns into 8 data bits. Text that fails to parse is skipped by
                                // the local catch.
                                viewModel.SelectedConComDataBit = Convert.ToInt32(com_DataBits);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        string com_ParityBits;
                        map.TryGetValue("com_ParityBits", out com_ParityBits);
                        if (com_ParityBits != null)
                        {
                            try
                            {
                                viewModel.SelectedConComPrity = Convert.ToInt32(com_ParityBits);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        string com_StopBits;
                        map.TryGetValue("com_StopBits", out com_StopBits);
                        if (com_ParityBits != null)
                        {
                            try
                            {
                                viewModel.SelectedConStopBit = Convert.ToInt32(com_StopBits);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        string com_Addr;
                        map.TryGetValue("com_Addr", out com_Addr);
                        if (com_Addr != null)
                        {
                            try
                            {
                                // The connection address is restored as plain text. Btn_con_Click
                                // and the device workers convert it with Convert.ToByte before
                                // each use.
                                viewModel.ConAddr = com_Addr;
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        string dataCollectionCycle;
                        map.TryGetValue("dataCollectionCycle", out dataCollectionCycle);
                        if (dataCollectionCycle != null)
                        {
                            try
                            {
                                // The saved cycle comes from
                                // DataCollectionSerice.DataCollectionCycle and is restored into
                                // the view model as an unsigned value. A negative or non-numeric
                                // value throws, and the default of 100 set by initParam stays.
                                viewModel.DataCollectionCycle = Convert.ToUInt32(dataCollectionCycle);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Enables or disables the four device-action buttons together. It goes through
        /// Dispatcher.Invoke so that worker threads can call it, and Invoke waits until the UI
        /// thread has applied the change. It is called with false before each worker starts, and
        /// with true on every exit path of the read, reset, save and default workers.
        /// </summary>
        public void setBtnIsEnable(Boolean isenable)
        {
            this.Dispatcher.Invoke(
            new Action(
                delegate
                {
                    try
                    {
                        Btn_readInfo.IsEnabled = isenable;
                        Btn_Save.IsEnabled = isenable;
                        Btn_reset.IsEnabled = isenable;
                        Btn_default.IsEnabled = isenable;
                    }
                    catch (Exception ex)
                    {

                    }
                }));
        }

        /// <summary>
        /// 只能输入数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextInputNumber(object sender, TextCompositionEventArgs e)
        {
            //只允许输入数字
            if (!Regex.IsMatch(e.Text, "^\\d+$"))
            {
                // Marking the event handled keeps the text from reaching the box. Any typed chunk
                // that is not one or more digits is dropped, so '5' passes while '-' or '.' is
                // rejected.
                e.Handled = true;
            }
        }





        /// <summary>
        /// Builds every drop-down list in the view model and sets the defaults shown before any
        /// saved settings are restored. The default indexes chosen here must line up with the
        /// switch statements in Btn_con_Click and in the device read and save workers.
        /// </summary>
        public void initParam()
        {
            //初始化数据
            viewModel.ComPort = new ObservableCollection<string>();
            // A null port list and an empty one both leave the list empty with no selection. Only
            // when at least one port exists is the first one selected.
            string[] comPort = Util.getComPort();
            if (comPort == null)
            {
                viewModel.ComPort.Clear();
            }
            else
            {
                for (int i = 0; i < comPort.Length; i++)
                {
                    viewModel.ComPort.Add(comPort[i]);

                }
                //通过判断长度确定影响下拉项中是否有项目
                if (comPort.Length > 0)
                {
                    viewModel.SelectedComPort = 0;
                }
            }

            // 'AUTO' is placed ahead of the numeric rates and selected by default. Btn_con_Click
            // treats it as a request to start testBaudRate and leaves the fixed baud value at 0.
            viewModel.ConComBaudRate = new ObservableCollection<string>();
            //添加一个特殊项AUTO
            viewModel.ConComBaudRate.Add("AUTO");
            for (int i = 0; i < UtilParam.comParam.baudRates.Length; i++)
            {
                viewModel.ConComBaudRate.Add(UtilParam.comParam.baudRates[i] + "");
            }
            viewModel.SelectedConComBaudRate = "AUTO";

            viewModel.ConComDataBit = new ObservableCollection<string>();
            for (int i = 0; i < UtilParam.comParam.dataBitStrs.Length; i++)
            {
                viewModel.ConComDataBit.Add(UtilParam.comParam.dataBitStrs[i] ?? "");
            }
            // Index 1 is the default because Btn_con_Click maps data-bit indexes 0, 1 and 2 to 7,
            // 8 and 9 bits, so the default connection uses 8 data bits.
            viewModel.SelectedConComDataBit = 1;

            viewModel.ConComPrity = new ObservableCollection<string>();
            for (int i = 0; i < UtilParam.comParam.parityStrs.Length; i++)
            {
                viewModel.ConComPrity.Add(UtilParam.comParam.parityStrs[i] ?? "");
            }
            // Parity index 0 maps to Parity.None, and stop-bit index 0 below maps to StopBits.One,
            // in Btn_con_Click's switch statements.
            viewModel.SelectedConComPrity = 0;

            viewModel.ConStopBit = new ObservableCollection<string>();
            for (int i = 0; i < UtilParam.comParam.stopBitStrs.Length; i++)
            {
                viewModel.ConStopBit.Add(UtilParam.comParam.stopBitStrs[i] ?? "");
            }
            viewModel.SelectedConStopBit = 0;

            // The connection address is kept as text and converted with Convert.ToByte before each
            // device call. It must parse as 0 to 255, or the workers show the address error
            // message and stop.
            viewModel.ConAddr = "1";

            viewModel.StatusText = "...";
            viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0x00));

            // DevInfos holds the device-side settings, separate from the connection settings
            // above. The read worker fills it from the device reply, and the save worker sends its
            // values back to the device.
            viewModel.DevInfos = new DevInfo(viewModel);
            viewModel.DevInfos.Model = "...";
            viewModel.DevInfos.SerialNumber = "...";
            viewModel.DevInfos.Boot = "...";

            viewModel.DevInfos.BaudRate = new ObservableCollection<string>();
            for (int i = 0; i < UtilParam.comParam.baudRates.Length; i++)
            {
                viewModel.DevInfos.BaudRate.Add(UtilParam.comParam.baudRates[i] + "");
            }
            // The device baud rate is selected by item text rather than by index. A later read
            // replaces it with the register value times 100.
            viewModel.DevInfos.SelectedBaudRate = "9600";

            viewModel.DevInfos.DataBit = new ObservableCollection<string>();
            for (int i = 0; i < UtilParam.comParam.devDataBitStrs.Length; i++)
            {
                viewModel.DevInfos.DataBit.Add(UtilParam.comParam.devDataBitStrs[i] ?? "");
            }
            viewModel.DevInfos.SelectedDataBit = 0;

            viewModel.DevInfos.Prity = new ObservableCollection<string>();
            for (int i = 0; i < UtilParam.comParam.parityStrs.Length; i++)
            {
                viewModel.DevInfos.Prity.Add(UtilParam.comParam.parityStrs[i] ?? "");
            }
            viewModel.DevInfos.SelectedPrity = 0;

            viewModel.DevInfos.StopBit = new ObservableCollection<string>();
            for (int i = 0; i < UtilParam.comParam.stopBitStrs.Length; i++)
            {
                viewModel.DevInfos.StopBit.Add(UtilParam.comParam.stopBitStrs[i] ?? "");
            }
            viewModel.DevInfos.SelectedStopBit = 0;

            viewModel.DevInfos.LedBrightness = new ObservableCollection<string>();
            // Brightness items run from '1' to ledGrade, so index n stands for level n+1. The read
            // worker subtracts 1 to convert a level to an index, and the save worker adds 1 to
            // convert back.
            for (int i = 1; i <= viewModel.DevInfos.ledGrade; i++)
            {
                viewModel.DevInfos.LedBrightness.Add(i + "");
            }
            viewModel.DevInfos.SelectedLedBrightness = 0;

            viewModel.DevInfos.Addr = "1";

            viewModel.DataCollectionCycle = 100;

            viewModel.TemperatureHumidityDataShow = new TemperatureHumidityDataShow();
        }

        /// <summary>
        /// 当窗口关闭时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            ///写入本地连接信息
            try
            {
                // Settings are written one key:value pair per line, the same format that
                // readLocalDevInfo splits at the first colon. The port comes from the combo box
                // text and the baud rate as item text, while data bits, parity and stop bits are
                // stored as list indexes. The cycle is taken from DataCollectionSerice, so it is
                // the last number accepted by DataCollectionCycle_TextChanged.
                string WriteString =
                        "com_Serialport:" + ComPort.Text + "\n" +
                        "com_baudrate:" + viewModel.SelectedConComBaudRate + "\n" +
                        "com_DataBits:" + viewModel.SelectedConComDataBit + "\n" +
                        "com_ParityBits:" + viewModel.SelectedConComPrity + "\n" +
                        "com_StopBits:" + viewModel.SelectedConStopBit + "\n" +
                        "dataCollectionCycle:" + DataCollectionSerice.DataCollectionCycle + "\n" +
                        "com_Addr:" + viewModel.ConAddr;

                string path = UtilParam.Local_Connection_Information_Folder + "\\" + UtilParam.Local_Connection_Information_File;
                if (!Directory.Exists(UtilParam.Local_Connection_Information_Folder))
                {
                    Directory.CreateDirectory(UtilParam.Local_Connection_Information_Folder);
                }
                // Both branches open the file with FileMode.Create, which truncates an existing
                // file, so the old contents are fully replaced. Only the second branch adds a
                // trailing newline, and the reader ignores it.
                if (!File.Exists(path))
                {
                    FileStream fs1 = new FileStream(path, FileMode.Create, FileAccess.Write);//创建写入文件 
                    StreamWriter sw = new StreamWriter(fs1);
                    sw.Write(WriteString);
                    sw.Close();
                    fs1.Flush();
                    fs1.Close();
                }
                else
                {
                    FileStream fs1 = new FileStream(path, FileMode.Create, FileAccess.Write);//覆盖文件 
                    StreamWriter sw = new StreamWriter(fs1);
                    sw.WriteLine(WriteString);
                    sw.Close();
                    fs1.Close();
                }
            }
            catch (Exception ex)
            {
                viewModel.StatusText = "写入信息配置失败.";
                viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
            }
        }

        /// <summary>
        /// 最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMin(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// 最大化 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMax(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal, so the same button both maximizes the window
            // and restores it.
            this.WindowState = (System.Windows.WindowState.Maximized == this.WindowState) ? WindowState.Normal : WindowState.Maximized;
        }


        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_close_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closed first, so Window_Closed saves the settings before the process
            // ends.
            this.Close();
            // Environment.Exit ends the whole process, including any worker thread still running.
            // Threads made with new Thread are foreground by default and would otherwise keep the
            // process alive after the window closes.
            Environment.Exit(0);
        }

        /// <summary>
        /// 连接按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_con_Click(object sender, RoutedEventArgs e)
        {
            // Any running baud search is aborted before the button acts. On the first click
            // thread_test_baud is still null, and that exception, like any abort failure, is
            // swallowed.
            try
            {
                if (thread_test_baud.IsAlive)
                {
                    thread_test_baud.Abort();
                }

            }
            catch (Exception ex)
            {

            }
            //没有连接
            if (UtilParam.conStatus == 0)
            {

                // A port can still be open in the unconnected state, for example after a baud
                // search stopped between an open and a close, so it is closed first. A null
                // serialPort throws and is ignored.
                try
                {
                    if (UtilParam.serialPort.IsOpen)
                    {
                        SerialCommunicatorSerivce.CloseSerial();
                    }
                }
                catch (Exception ex)
                {

                }

                // The button label doubles as a state flag. While a baud search runs it reads
                // '关闭尝试', so a click in that state only ends the search (aborted above), restores
                // the open icon and label, reports that the search was stopped, and returns
                // without connecting.
                if (btn_con_text.Text.Equals("关闭尝试"))
                {
                    UIUtil.SetImageSource(btn_con_img, "pack://application:,,,/Resource/Img/con_open.png");
                    btn_con_text.Text = "打开设备";
                    viewModel.StatusText = "已关闭尝试波特率.";
                    viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0xff));

                    return;

                }
                string com = ComPort.Text;

                // Only spaces are removed before the emptiness check, so a blank port name or one
                // made only of spaces is rejected before any port is touched.
                if (com.Replace(" ", "").Equals(""))
                {
                    viewModel.StatusText = "串口号不能为空,请检查.";
                    viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                    return;
                }
                // baud stays 0 for AUTO. The search thread takes its rates from
                // UtilParam.comParam.baudRates instead, so a non-numeric item only fails when a
                // fixed rate is chosen.
                int baud = 0;
                if (!viewModel.SelectedConComBaudRate.Equals("AUTO"))
                {
                    try
                    {
                        baud = Convert.ToInt32(viewModel.SelectedConComBaudRate);
                    }
                    catch (Exception ex)
                    {
                        viewModel.StatusText = "波特率错误,请检查.";
                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                        return;
                    }
                }

                Parity partiy;
                // List indexes become SerialPort settings. For parity, 0 is None, 1 is Odd and 2
                // is Even, and any other index falls back to None.
                switch (viewModel.SelectedConComPrity)
                {
                    case 0:
                        partiy = Parity.None;
                        break;
                    case 1:
                        partiy = Parity.Odd;
                        break;
                    case 2:
                        partiy = Parity.Even;
                        break;
                    default:
                        partiy = Parity.None;
                        break;
                }
                int dataBits = 0;
                // Data-bit indexes 0, 1 and 2 become 7, 8 and 9 bits, and any other index falls
                // back to 7.
                switch (viewModel.SelectedConComDataBit)
                {
                    case 0:
                        dataBits = 7;
                        break;
                    case 1:
                        dataBits = 8;
                        break;
                    case 2:
                        dataBits = 9;
                        break;
                    default:
                        dataBits = 7;
                        break;
                }

                StopBits stopBits;
                // Stop-bit indexes 0, 1 and 2 become One, OnePointFive and Two, and any other
                // index falls back to One.
                switch (viewModel.SelectedConStopBit)
                {
                    case 0:
                        stopBits = StopBits.One;
                        break;
                    case 1:
                        stopBits = StopBits.OnePointFive;
                        break;
                    case 2:
                        stopBits = StopBits.Two;
                        break;
                    default:
                        stopBits = StopBits.One;
                        break;
                }

                //连接参数存储
                UtilParam.con_com = com;
                // The settings go into static UtilParam fields because testBaudRate runs on
                // another thread and reads them there rather than from the controls.
                UtilParam.con_baud = baud;
                UtilParam.con_parity = partiy;
                UtilParam.con_dataBits = dataBits;
                UtilParam.con_stopBits = stopBits;



                // AUTO hands off to testBaudRate on a new thread and returns at once. The label
                // change lets a second click reach the stop-search branch above.
                if (viewModel.SelectedConComBaudRate.Equals("AUTO"))//波特率自动识别
                {
                    UIUtil.SetImageSource(btn_con_img, "pack://application:,,,/Resource/Img/con_ing.png");
                    btn_con_text.Text = "关闭尝试";
                    thread_test_baud = new Thread(new ThreadStart(testBaudRate));
                    thread_test_baud.Start();
                    return;
                }
                else //固定波特率传输
                {
                    Boolean isOpenFailOfErr = false;
                    // OpenSerial also fills isOpenFailOfErr, but this fixed-rate branch uses only
                    // the returned success flag.
                    Boolean isopen = SerialCommunicatorSerivce.OpenSerial(com, baud, partiy, dataBits, stopBits, ref isOpenFailOfErr);
                    if (isopen)
                    {
                        // On success the connection controls are locked so they cannot be edited
                        // while the port is open. conStatus becomes 1, which the read, save, reset
                        // and default buttons require before they do anything.
                        ComPort.IsEnabled = false;
                        ComBaudRate.IsEnabled = false;
                        ComDatabit.IsEnabled = false;
                        ComStopBit.IsEnabled = false;
                        ComPriay.IsEnabled = false;
                        ComAddr.IsEnabled = false;
                        btn_reflash_com.IsEnabled = false;
                        UtilParam.conStatus = 1;
                        UIUtil.SetImageSource(btn_con_img, "pack://application:,,,/Resource/Img/con_close.png");
                        btn_con_text.Text = "断开设备";
                        viewModel.StatusText = "打开完成.";
                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0xff));
                        setBtnIsEnable(true);

                        //读取一遍信息
                        UtilParam.workStatus = 0;
                        // workStatus is cleared just before the direct call because
                        // Btn_readInfo_Click returns at once while it is 1. The call starts the
                        // read worker, which fills the device fields and then restarts data
                        // collection.
                        Btn_readInfo_Click(null, null);
                        return;
                    }
                    else
                    {
                        // On a failed open the controls are unlocked again and conStatus stays 0,
                        // so the user can change the settings and retry.
                        ComPort.IsEnabled = true;
                        ComBaudRate.IsEnabled = true;
                        ComDatabit.IsEnabled = true;
                        ComStopBit.IsEnabled = true;
                        ComPriay.IsEnabled = true;
                        ComAddr.IsEnabled = true;
                        btn_reflash_com.IsEnabled = true;
                        viewModel.StatusText = "打开失败,请检查.";
                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                    }
                }



            }
            else//已连接
            {
                // Disconnecting closes the port and then stops the data collection thread, and
                // both calls always run. Only a successful close sets conStatus back to 0 and
                // unlocks the controls. Otherwise an error is shown and the window stays in the
                // connected state.
                Boolean isClose = SerialCommunicatorSerivce.CloseSerial();
                DataCollectionSerice.end_dataCollection_thread(this);
                if (isClose)
                {
                    UtilParam.conStatus = 0;
                    UIUtil.SetImageSource(btn_con_img, "pack://application:,,,/Resource/Img/con_open.png");
                    btn_con_text.Text = "打开设备";
                    viewModel.StatusText = "关闭完成.";
                    viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0xff));
                    ComPort.IsEnabled = true;
                    ComBaudRate.IsEnabled = true;
                    ComDatabit.IsEnabled = true;
                    ComStopBit.IsEnabled = true;
                    ComPriay.IsEnabled = true;
                    ComAddr.IsEnabled = true;
                    btn_reflash_com.IsEnabled = true;
                }
                else
                {
                    viewModel.StatusText = "关闭失败,请检查.";
                    viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                }
            }
        }

        private void ComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /**
         * 刷新串口信息
         * */

        private void btn_reflash(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A new collection replaces the old one, so the previous selection is dropped. As
                // in initParam, the first port is selected only when at least one exists, and any
                // exception from the port query shows the retry message.
                viewModel.ComPort = new ObservableCollection<string>();
                string[] comPort = Util.getComPort();
                if (comPort == null)
                {
                    viewModel.ComPort.Clear();
                }
                else
                {
                    for (int i = 0; i < comPort.Length; i++)
                    {
                        viewModel.ComPort.Add(comPort[i]);

                    }
                    //通过判断长度确定影响下拉项中是否有项目
                    if (comPort.Length > 0)
                    {
                        viewModel.SelectedComPort = 0;
                    }
                }
                viewModel.StatusText = "刷新串口完成.";
                viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0xff));
            }
            catch (Exception ex)
            {
                viewModel.StatusText = "刷新串口列表失败，请重试.";
                viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
            }
        }

        /// <summary>
        /// 波特率自发识别工作线程
        /// </summary>
        public void testBaudRate()
        {
            try
            {
                // workStatus 1 makes the read, save, reset and default buttons return at once
                // while the search is using the port. Each way out of this method sets it back to
                // 0; on success this happens inside the UI block below.
                UtilParam.workStatus = 1;
                Boolean isOpenFailOfErr = false;
                // The loop resumes at UtilParam.testBaudIndex, so a search that is stopped and
                // restarted picks up at the last rate tried. When i reaches the array length it is
                // reset to 0 before use, so the rates repeat without end. With five rates and a
                // start of 3, it tries 3, 4, 0, 1, 2, 3 and so on, ending only on a device reply,
                // a flagged open error, an exception or an abort.
                for (int i = UtilParam.testBaudIndex; i <= UtilParam.comParam.baudRates.Length; i++)
                {
                    if (i >= UtilParam.comParam.baudRates.Length)
                    {
                        i = 0;
                    }
                    UtilParam.testBaudIndex = i;

                    // Dispatcher.Invoke waits for the UI thread, so the lambda sees the current i
                    // before the loop advances it.
                    this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    viewModel.StatusText = "尝试波特率" + UtilParam.comParam.baudRates[i] + "...";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Colors.Gray);
                                }
                                catch (Exception exx)
                                {

                                }
                            }));
                    // Each attempt reopens the port with the stored parity, data bits and stop
                    // bits, so only the baud rate changes between attempts.
                    Boolean isopen = SerialCommunicatorSerivce.OpenSerial(UtilParam.con_com, UtilParam.comParam.baudRates[i], UtilParam.con_parity, UtilParam.con_dataBits, UtilParam.con_stopBits, ref isOpenFailOfErr);
                    if (isopen)
                    {
                        byte addr = 0;
                        try
                        {
                            // The address is parsed on this worker thread straight from the view
                            // model. A non-numeric value or one above 255 ends the search with the
                            // address message.
                            addr = Convert.ToByte(viewModel.ConAddr);
                        }
                        catch (Exception exx)
                        {
                            this.Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    try
                                    {
                                        viewModel.StatusText = "地址错误.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }));
                            UtilParam.workStatus = 0;
                            return;
                        }
                        //通过读取设备信息判断是否正确连接
                        byte[] revDatas = new byte[7];//读取基本设备信息,7个寄存器
                        // A successful open alone does not end the search; only a successful
                        // seven-register read does. After a failed read the port is closed and the
                        // loop moves on to the next rate at once, without the 1 ms pause used
                        // after a failed open.
                        Boolean isSucRead_DevInfo = DevSerivce.readDevInfo_test(addr, 7, ref revDatas);
                        if (isSucRead_DevInfo)
                        {


                            // The control locking, conStatus and the follow-up read all run on the
                            // UI thread. workStatus is cleared inside this block right before
                            // Btn_readInfo_Click, which would otherwise return at once.
                            this.Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    try
                                    {
                                        ComPort.IsEnabled = false;
                                        ComBaudRate.IsEnabled = false;
                                        ComDatabit.IsEnabled = false;
                                        ComStopBit.IsEnabled = false;
                                        ComPriay.IsEnabled = false;
                                        ComAddr.IsEnabled = false;
                                        btn_reflash_com.IsEnabled = false;
                                        setBtnIsEnable(true);
                                        UtilParam.conStatus = 1;
                                        UIUtil.SetImageSource(btn_con_img, "pack://application:,,,/Resource/Img/con_close.png");
                                        btn_con_text.Text = "断开设备";
                                        viewModel.StatusText = "打开完成.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0xff));


                                        //读取一遍信息
                                        UtilParam.workStatus = 0;
                                        Btn_readInfo_Click(null, null);

                                    }
                                    catch (Exception exx)
                                    {
                                        UtilParam.workStatus = 0;
                                    }
                                }));
                            return;

                        }
                        else
                        {
                            SerialCommunicatorSerivce.CloseSerial();
                        }

                    }
                    else
                    {
                        // OpenSerial's isOpenFailOfErr flag separates failures that end the
                        // search, which reset the connect button and label, from failed opens
                        // after which the next rate is simply tried.
                        if (isOpenFailOfErr)
                        {
                            this.Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    try
                                    {
                                        viewModel.StatusText = "尝试波特率失败,串口连接错误请检查.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Colors.Red);
                                        UIUtil.SetImageSource(btn_con_img, "pack://application:,,,/Resource/Img/con_open.png");
                                        btn_con_text.Text = "打开设备";

                                    }
                                    catch (Exception exx)
                                    {

                                    }
                                }));
                            UtilParam.workStatus = 0;
                            return;
                        }
                        // The 1 ms pause between failed opens keeps the endless loop from spinning
                        // without yielding.
                        Thread.Sleep(1);
                    }
                }

            }
            catch (Exception exx)
            {
                // Any exception ends the search here. workStatus is freed after a short pause so
                // that the buttons work again.
                Thread.Sleep(100);
                UtilParam.workStatus = 0;
                return;
            }
        }

        /// <summary>
        /// 读取当前信息按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_readInfo_Click(object sender, RoutedEventArgs e)
        {
            // workStatus 1 means another device operation or a baud search holds the port, so the
            // click is ignored without a message. Without a connection, a 'not connected' message
            // is shown instead.
            if (UtilParam.workStatus == 1)
            {
                return;
            }
            if (UtilParam.conStatus != 1)
            {
                this.Dispatcher.Invoke(
                new Action(
                    delegate
                    {
                        try
                        {
                            viewModel.StatusText = "设备未连接.";
                            viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                        }
                        catch (Exception ex)
                        {

                        }
                    }));
                return;
            }
            // The buttons are disabled and workStatus is set to 1 on the UI thread before the
            // worker starts, so a second click that arrives before the thread runs is already
            // refused.
            setBtnIsEnable(false);
            UtilParam.workStatus = 1;
            Thread thread = new Thread(new ThreadStart(Btn_readInfo_thread_m));
            thread.Start();
        }

        public void Btn_readInfo_thread_m()
        {
            try
            {
                // Data collection is stopped before each device operation and restarted
                // afterwards. If it cannot be stopped, the read is abandoned, workStatus is
                // cleared and the buttons are released.
                if (!DataCollectionSerice.end_dataCollection_thread(this))
                {
                    this.Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    try
                                    {
                                        viewModel.StatusText = "关闭采集失败，请重新打开程序.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }));
                    UtilParam.workStatus = 0;
                    setBtnIsEnable(true);
                    return;
                }
                this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    viewModel.StatusText = "读取信息中...";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Colors.Gray);
                                }
                                catch (Exception ex)
                                {

                                }
                            }));
                byte addr = 0;
                try
                {
                    // ConAddr belongs to the UI-bound view model, so it is read through the
                    // Dispatcher. A parse failure is passed on to the catch below.
                    this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    addr = Convert.ToByte(viewModel.ConAddr);
                                }
                                catch (Exception ex)
                                {
                                    throw;
                                }
                            }));
                }
                catch (Exception exx)
                {
                    this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {

                                    viewModel.StatusText = "地址错误.";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                }
                                catch (Exception ex)
                                {

                                }
                            }));
                    UtilParam.workStatus = 0;
                    setBtnIsEnable(true);
                    return;
                }

                byte[] revDatas = new byte[45];//读取基本设备信息,45个寄存器
                // The device reply lands in revDatas, and the returned flag chooses between
                // parsing it and showing the failure message.
                Boolean isSucRead_DevInfo = DevSerivce.readDevInfo(addr, 45, ref revDatas);

                if (isSucRead_DevInfo)
                {


                    // Parsing runs on the UI thread because it writes bound properties. Invoke
                    // waits, so collection is restarted only after the fields are updated.
                    this.Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    try
                                    {
                                        // revDataList is a list copy of the reply used for the
                                        // text fields. The numeric fields read revDatas directly.
                                        List<Byte> revDataList = new List<byte>();
                                        for (int i = 0; i < revDatas.Length; i++)
                                        {
                                            revDataList.Add(revDatas[i]);
                                        }

                                        // Register values start at byte 3 of the reply, two bytes
                                        // each with the high byte first, in the order address,
                                        // baud rate, data bits, parity, stop bits. C# evaluates
                                        // the operands left to right, so the first b++ reads the
                                        // high byte. For example, bytes 0x00 0x01 at offsets 3 and
                                        // 4 give address 1.
                                        int b = 3;
                                        int addr_sc = (revDatas[b++] << 8) + revDatas[b++];
                                        viewModel.DevInfos.Addr = addr_sc + "";

                                        int baud_sc = (revDatas[b++] << 8) + revDatas[b++];
                                        // The device keeps the baud rate in hundreds: a register
                                        // value of 96 (0x00 0x60) is shown as '9600'.
                                        // Btn_save_thread_m divides by 100 to go back.
                                        viewModel.DevInfos.SelectedBaudRate = (baud_sc * 100) + "";

                                        int data_sc = (revDatas[b++] << 8) + revDatas[b++];
                                        // Every data-bit register value selects index 0 of the
                                        // device data-bit list.
                                        switch (data_sc)
                                        {
                                            case 8:
                                                viewModel.DevInfos.SelectedDataBit = 0;
                                                break;
                                            default:
                                                viewModel.DevInfos.SelectedDataBit = 0;
                                                break;
                                        }

                                        int parity_c = (revDatas[b++] << 8) + revDatas[b++];
                                        // Parity register codes 78, 68 and 69 select indexes 0, 1
                                        // and 2, and any other code shows index 0.
                                        // Btn_save_thread_m writes the same codes back from these
                                        // indexes.
                                        switch (parity_c)
                                        {
                                            case 78:
                                                viewModel.DevInfos.SelectedPrity = 0;
                                                break;
                                            case 68:
                                                viewModel.DevInfos.SelectedPrity = 1;
                                                break;
                                            case 69:
                                                viewModel.DevInfos.SelectedPrity = 2;
                                                break;
                                            default:
                                                viewModel.DevInfos.SelectedPrity = 0;
                                                break;
                                        }

                                        int stopbit_c = (revDatas[b++] << 8) + revDatas[b++];
                                        // Stop-bit register values 1, 2 and 3 select indexes 0, 1
                                        // and 2, the reverse of the +1 applied when saving. Other
                                        // values show index 0.
                                        switch (stopbit_c)
                                        {
                                            case 1:
                                                viewModel.DevInfos.SelectedStopBit = 0;
                                                break;
                                            case 2:
                                                viewModel.DevInfos.SelectedStopBit = 1;
                                                break;
                                            case 3:
                                                viewModel.DevInfos.SelectedStopBit = 2;
                                                break;
                                            default:
                                                viewModel.DevInfos.SelectedStopBit = 0;
                                                break;
                                        }
                                        // The brightness register sits at offset 33, apart from
                                        // the settings read in sequence above. A value from 1 to
                                        // ledGrade selects index value-1, so level 3 selects item
                                        // '3' at index 2. Anything out of range selects the first
                                        // level.
                                        b = 33;
                                        int led_sc = (revDatas[b++] << 8) + revDatas[b++];
                                        if (led_sc >= 1 && led_sc <= viewModel.DevInfos.ledGrade)
                                        {
                                            viewModel.DevInfos.SelectedLedBrightness = led_sc - 1;
                                        }
                                        else
                                        {
                                            viewModel.DevInfos.SelectedLedBrightness = 0;
                                        }





                                        string modelstr = "";
                                        int k = 0;
                                        // The model text takes every second byte at offsets 14
                                        // through 28, giving eight single-byte characters, and is
                                        // shown after a fixed prefix.
                                        for (int i = 14; i < 30; i += 2)
                                        {
                                            k = revDataList[i];
                                            modelstr += (char)k + "";
                                        }

                                        if (modelstr.Equals(""))
                                        {
                                            modelstr = "...";
                                        }
                                        viewModel.DevInfos.Model = "ZALDETEC-" + modelstr;

                                        string bootstr = "";
                                        k = 0;
                                        // The boot text reads up to four two-byte characters from
                                        // offsets 35 to 42, high byte first. It stops at the first
                                        // zero, so a shorter string is not padded with null
                                        // characters.
                                        for (int i = 35; i < 43; i += 2)
                                        {
                                            k = (revDataList[i] << 8) + revDataList[i + 1];
                                            if (k == 0x00)
                                            {
                                                break;
                                            }
                                            bootstr += (char)k + "";
                                        }

                                        if (bootstr.Equals(""))
                                        {
                                            bootstr = "...";
                                        }
                                        viewModel.DevInfos.Boot = bootstr;


                                        // The success message appears only while still connected,
                                        // so a disconnect during the read leaves the disconnect
                                        // status in place.
                                        if (UtilParam.conStatus == 1)
                                        {
                                            viewModel.StatusText = "读取信息完成.";
                                            viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0xff));
                                        }

                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }));


                    // Collection restarts 200 ms after the reply is parsed. DataCollectionCnt is
                    // then reset and polled, so workStatus stays 1 until the first sample is
                    // counted or about 500 sleeps of at least one millisecond each have passed.
                    Thread.Sleep(200);
                    //开启采集（自动判断是否是关闭状态）
                    DataCollectionSerice.start_dataCollection_thread(this);
                    //等待1秒采集到数据
                    if (DataCollectionSerice.dataCollection_thread != null)
                    {
                        int waittime = 500;
                        DataCollectionSerice.DataCollectionCnt = 0;
                        while (DataCollectionSerice.DataCollectionCnt == 0)
                        {
                            if (waittime < 0)
                            {
                                break;
                            }
                            waittime--;
                            Thread.Sleep(1);
                        }
                    }
                    // workStatus is freed only after the wait, so the other device buttons stay
                    // refused until collection has produced data or timed out.
                    UtilParam.workStatus = 0;

                }
                else
                {
                    // On a failed read, collection is not restarted here, and the failure message
                    // appears only if the port is still marked connected.
                    UtilParam.workStatus = 0;
                    this.Dispatcher.Invoke(
                    new Action(
                        delegate
                        {
                            try
                            {
                                if (UtilParam.conStatus == 1)
                                {
                                    viewModel.StatusText = "读取信息失败.";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }));
                }
                // Both the success and the failure path reach this point, so the buttons come back
                // in either case.
                setBtnIsEnable(true);
            }
            catch (Exception ex)
            {
                // Any exception in the worker clears workStatus and re-enables the buttons, so the
                // window never stays locked after an error.
                this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    if (UtilParam.conStatus == 1)
                                    {
                                        viewModel.StatusText = "读取信息失败.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                }
                                catch (Exception exx)
                                {

                                }
                            }));
                UtilParam.workStatus = 0;
                setBtnIsEnable(true);
                return;
            }
        }

        /// <summary>
        /// 复位按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_reset_Click(object sender, RoutedEventArgs e)
        {
            // Same guard as the read button: busy means ignore silently, and not connected means
            // show a message.
            if (UtilParam.workStatus == 1)
            {
                return;
            }
            if (UtilParam.conStatus != 1)
            {
                this.Dispatcher.Invoke(
                new Action(
                    delegate
                    {
                        try
                        {
                            viewModel.StatusText = "设备未连接.";
                            viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                        }
                        catch (Exception ex)
                        {

                        }
                    }));
                return;
            }
            setBtnIsEnable(false);

            UtilParam.workStatus = 1;
            Thread thread = new Thread(new ThreadStart(Btn_reset_thread_m));
            thread.Start();

        }

        public void Btn_reset_thread_m()
        {
            try
            {
                // The reset worker follows the same stop, command and restart sequence as the read
                // worker, so the device is not busy with collection while the reset command runs.
                if (!DataCollectionSerice.end_dataCollection_thread(this))
                {
                    this.Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    try
                                    {
                                        viewModel.StatusText = "关闭采集失败，请重新打开程序.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }));
                    UtilParam.workStatus = 0;
                    setBtnIsEnable(true);
                    return;
                }

                this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    viewModel.StatusText = "复位中...";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Colors.Gray);
                                }
                                catch (Exception exx)
                                {

                                }
                            }));

                byte[] revDatas = new byte[8];//复位
                byte addr = 0;
                try
                {
                    // Unlike the read worker, this worker parses the address directly from the
                    // view model on its own thread.
                    addr = Convert.ToByte(viewModel.ConAddr);
                }
                catch (Exception exx)
                {
                    this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    viewModel.StatusText = "地址错误.";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                }
                                catch (Exception ex)
                                {

                                }
                            }));
                    UtilParam.workStatus = 0;
                    setBtnIsEnable(true);
                    return;
                }
                // resetDev is given the connection address and an 8-byte reply buffer, and only
                // its success flag is used here.
                Boolean isSucResetDev = DevSerivce.resetDev(addr, 8, ref revDatas);


                if (isSucResetDev)
                {


                    this.Dispatcher.Invoke(
                                 new Action(
                                     delegate
                                     {
                                         try
                                         {
                                             if (UtilParam.conStatus == 1)
                                             {
                                                 viewModel.StatusText = "复位完成.";
                                                 viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0xff));
                                             }
                                         }
                                         catch (Exception ex)
                                         {

                                         }
                                     }));

                    // Same restart-and-wait as after a read: a 200 ms pause, then collection
                    // restarts and the worker polls until the first sample or a timeout before
                    // freeing workStatus.
                    Thread.Sleep(200);
                    //开启采集（自动判断是否是关闭状态）
                    DataCollectionSerice.start_dataCollection_thread(this);
                    Thread.Sleep(1);
                    //等待1秒采集到数据
                    if (DataCollectionSerice.dataCollection_thread != null)
                    {
                        int waittime = 500;
                        DataCollectionSerice.DataCollectionCnt = 0;
                        while (DataCollectionSerice.DataCollectionCnt == 0)
                        {
                            if (waittime < 0)
                            {
                                break;
                            }
                            waittime--;
                            Thread.Sleep(1);
                        }
                    }
                    UtilParam.workStatus = 0;
                }
                else
                {
                    // workStatus is cleared before the failure message so the buttons respond
                    // again as soon as setBtnIsEnable runs below.
                    UtilParam.workStatus = 0;
                    this.Dispatcher.Invoke(
                    new Action(
                        delegate
                        {
                            if (UtilParam.conStatus == 1)
                            {
                                try
                                {
                                    viewModel.StatusText = "复位失败.";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                }
                                catch (Exception exx)
                                {

                                }
                            }
                        }));
                }
                setBtnIsEnable(true);
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    if (UtilParam.conStatus == 1)
                                    {
                                        viewModel.StatusText = "复位失败.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                }
                                catch (Exception exx)
                                {

                                }
                            }));
                UtilParam.workStatus = 0;
                setBtnIsEnable(true);
                return;
            }
        }

        /// <summary>
        /// 保存按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Save_Click(object sender, RoutedEventArgs e)
        {
            if (UtilParam.workStatus == 1)
            {
                return;
            }
            if (UtilParam.conStatus != 1)
            {
                this.Dispatcher.Invoke(
                new Action(
                    delegate
                    {
                        try
                        {
                            viewModel.StatusText = "设备未连接.";
                            viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                        }
                        catch (Exception ex)
                        {

                        }
                    }));
                return;
            }
            // Here workStatus is set before the buttons are disabled. Both happen on the UI thread
            // before the worker starts, so the order does not change what a second click sees.
            UtilParam.workStatus = 1;
            setBtnIsEnable(false);
            Thread thread = new Thread(new ThreadStart(Btn_save_thread_m));
            thread.Start();
        }

        public void Btn_save_thread_m()
        {
            try
            {
                // Collection is stopped before the settings are written. If stopping fails, the
                // save is abandoned with nothing sent to the device.
                if (!DataCollectionSerice.end_dataCollection_thread(this))
                {
                    this.Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    try
                                    {
                                        viewModel.StatusText = "关闭采集失败，请重新打开程序.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }));
                    UtilParam.workStatus = 0;
                    setBtnIsEnable(true);
                    return;
                }
                this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    viewModel.StatusText = "保存中...";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Colors.Gray);
                                }
                                catch (Exception ex)
                                {

                                }
                            }));
                byte[] revDatas = new byte[8];//save 寄存器
                byte addr = 0;
                try
                {
                    addr = Convert.ToByte(viewModel.ConAddr);
                }
                catch (Exception exx)
                {
                    this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    viewModel.StatusText = "地址错误.";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                }
                                catch (Exception ex)
                                {

                                }
                            }));
                    UtilParam.workStatus = 0;
                    setBtnIsEnable(true);
                    return;
                }

                uint dev_addr = 0;
                uint com_baud = 0;
                uint com_dataBits = 0;
                uint com_parityBits = 0;
                uint com_stopBits = 0;
                uint led_grade = 0;
                try
                {
                    // The new device address must be 1 to 255; 0 or anything larger stops the save
                    // with a range message before anything is sent. Non-numeric text throws and
                    // reaches the catch below, which reports a settings error.
                    dev_addr = Convert.ToUInt32(viewModel.DevInfos.Addr);
                    if (dev_addr > 255 || dev_addr < 1)
                    {
                        this.Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    try
                                    {
                                        viewModel.StatusText = "设置设备地址超出最大值(1~255).";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }));
                        UtilParam.workStatus = 0;
                        setBtnIsEnable(true);
                        return;
                    }
                    // The item text is divided by 100 into the hundreds form the device stores, so
                    // '9600' becomes 96, the reverse of the read worker's times 100.
                    com_baud = Convert.ToUInt32(viewModel.DevInfos.SelectedBaudRate) / 100;
                    com_dataBits = Convert.ToUInt32(viewModel.DevInfos.SelectedDataBit);
                    // Indexes 0 to 2 all become 8 data bits, and any other index is sent
                    // unchanged.
                    switch (com_dataBits)
                    {
                        case 0:
                        case 1:
                        case 2:
                            com_dataBits = 8;
                            break;
                    }
                    com_parityBits = Convert.ToUInt32(viewModel.DevInfos.SelectedPrity);
                    // Indexes 0, 1 and 2 become 78, 68 and 69, the codes the read worker maps back
                    // to these indexes. Any other index is sent unchanged.
                    switch (com_parityBits)
                    {
                        case 0:
                            com_parityBits = 78;
                            break;
                        case 1:
                            com_parityBits = 68;
                            break;
                        case 2:
                            com_parityBits = 69;
                            break;
                    }
                    // Adding 1 turns stop-bit index 0 into register value 1 and brightness index 0
                    // into level 1, the reverse of the read worker's conversions.
                    com_stopBits = Convert.ToUInt32(viewModel.DevInfos.SelectedStopBit) + 1;
                    led_grade = Convert.ToUInt32(viewModel.DevInfos.SelectedLedBrightness) + 1;

                }
                catch (Exception exx)
                {
                    this.Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    try
                                    {
                                        if (UtilParam.conStatus == 1)
                                        {
                                            viewModel.StatusText = "设置值错误,请检查.";
                                            viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }));
                    UtilParam.workStatus = 0;
                    setBtnIsEnable(true);
                    return;
                }

                // saveDev receives the values in this fixed order: address, baud in hundreds, data
                // bits, parity code, stop bits, brightness level. It is also passed the connection
                // address, an 8-byte reply buffer and this window.
                uint[] saveValues = { dev_addr, com_baud, com_dataBits, com_parityBits, com_stopBits, led_grade };
                Boolean isSucSaveDev = DevSerivce.saveDev(addr, 8, ref revDatas, saveValues, this);


                if (isSucSaveDev)
                {


                    this.Dispatcher.Invoke(
                                 new Action(
                                     delegate
                                     {
                                         try
                                         {
                                             if (UtilParam.conStatus == 1)
                                             {
                                                 viewModel.StatusText = "保存完成.";
                                                 viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0xff));
                                             }
                                         }
                                         catch (Exception ex)
                                         {

                                         }
                                     }));

                    // After a save the wait before restarting collection is 800 ms, longer than
                    // the 200 ms used after a read, reset or factory default.
                    Thread.Sleep(800);
                    //开启采集（自动判断是否是关闭状态）
                    DataCollectionSerice.start_dataCollection_thread(this);
                    Thread.Sleep(1);
                    //等待1秒采集到数据
                    if (DataCollectionSerice.dataCollection_thread != null)
                    {
                        int waittime = 500;
                        DataCollectionSerice.DataCollectionCnt = 0;
                        while (DataCollectionSerice.DataCollectionCnt == 0)
                        {
                            if (waittime < 0)
                            {
                                break;
                            }
                            waittime--;
                            Thread.Sleep(1);
                        }
                    }
                    UtilParam.workStatus = 0;

                }
                else
                {
                    // On failure, workStatus is cleared first and the message appears only while
                    // still connected, as in the other workers.
                    UtilParam.workStatus = 0;
                    this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    if (UtilParam.conStatus == 1)
                                    {
                                        viewModel.StatusText = "保存失败.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                            }));
                }
                setBtnIsEnable(true);
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    if (UtilParam.conStatus == 1)
                                    {
                                        viewModel.StatusText = "保存失败.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                }
                                catch (Exception exx)
                                {

                                }
                            }));
                UtilParam.workStatus = 0;
                setBtnIsEnable(true);
                return;
            }
        }

        /// <summary>
        /// 恢复出厂按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_default_Click(object sender, RoutedEventArgs e)
        {
            // Same guard as the other device buttons: busy means ignore, and not connected means
            // show a message.
            if (UtilParam.workStatus == 1)
            {
                return;
            }
            if (UtilParam.conStatus != 1)
            {
                this.Dispatcher.Invoke(
                new Action(
                    delegate
                    {
                        try
                        {
                            viewModel.StatusText = "设备未连接.";
                            viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                        }
                        catch (Exception ex)
                        {

                        }
                    }));
                return;
            }
            // Sets the busy flag and disables the buttons on the UI thread before the
            // factory-default worker starts.
            UtilParam.workStatus = 1;
            setBtnIsEnable(false);
            Thread thread = new Thread(new ThreadStart(Btn_defaut_thread_m));
            thread.Start();
        }

        public void Btn_defaut_thread_m()
        {
            try
            {
                if (!DataCollectionSerice.end_dataCollection_thread(this))
                {
                    this.Dispatcher.Invoke(
                            new Action(
                                delegate
                                {
                                    try
                                    {
                                        viewModel.StatusText = "关闭采集失败，请重新打开程序.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }));
                    UtilParam.workStatus = 0;
                    setBtnIsEnable(true);
                    return;
                }
                this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    viewModel.StatusText = "恢复出厂中...";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Colors.Gray);
                                }
                                catch (Exception ex)
                                {

                                }
                            }));
                byte addr = 0;
                try
                {
                    // The address is parsed here on the worker thread, as in the reset and save
                    // workers.
                    addr = Convert.ToByte(viewModel.ConAddr);
                }
                catch (Exception exx)
                {
                    this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    // In this worker the address error is shown only while the
                                    // port is marked connected, while the other workers show it
                                    // unconditionally.
                                    if (UtilParam.conStatus == 1)
                                    {
                                        viewModel.StatusText = "地址错误.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                            }));
                    UtilParam.workStatus = 0;
                    setBtnIsEnable(true);
                    return;
                }
                byte[] revDatas = new byte[8];//default 寄存器?
                // defaultDev is given the connection address and an 8-byte reply buffer. As with
                // reset, only the success flag decides what follows.
                Boolean isSucDefaultDev = DevSerivce.defaultDev(addr, 8, ref revDatas);


                if (isSucDefaultDev)
                {


                    this.Dispatcher.Invoke(
                                 new Action(
                                     delegate
                                     {
                                         try
                                         {
                                             if (UtilParam.conStatus == 1)
                                             {
                                                 viewModel.StatusText = "恢复出厂完成.";
                                                 viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0xff));
                                             }
                                         }
                                         catch (Exception ex)
                                         {

                                         }
                                     }));

                    // The same 200 ms pause, collection restart and bounded wait as after a read
                    // or reset.
                    Thread.Sleep(200);
                    //开启采集（自动判断是否是关闭状态）
                    DataCollectionSerice.start_dataCollection_thread(this);
                    Thread.Sleep(1);
                    //等待1秒采集到数据
                    if (DataCollectionSerice.dataCollection_thread != null)
                    {
                        int waittime = 500;
                        DataCollectionSerice.DataCollectionCnt = 0;
                        while (DataCollectionSerice.DataCollectionCnt == 0)
                        {
                            if (waittime < 0)
                            {
                                break;
                            }
                            waittime--;
                            Thread.Sleep(1);
                        }
                    }
                    UtilParam.workStatus = 0;
                }
                else
                {
                    UtilParam.workStatus = 0;
                    this.Dispatcher.Invoke(
                    new Action(
                        delegate
                        {
                            try
                            {
                                if (UtilParam.conStatus == 1)
                                {
                                    viewModel.StatusText = "恢复出厂失败.";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }));

                }
                setBtnIsEnable(true);
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    if (UtilParam.conStatus == 1)
                                    {
                                        viewModel.StatusText = "恢复出厂失败.";
                                        viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                    }
                                }
                                catch (Exception exx)
                                {

                                }
                            }));
                UtilParam.workStatus = 0;
                setBtnIsEnable(true);
                return;
            }
        }

        /// <summary>
        /// 设置采集周期 实时的
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataCollectionCycle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every text change, so each edit takes effect at once. It sets
            // DataCollectionSerice.DataCollectionCycle, which is separate from the view model's
            // DataCollectionCycle, and Window_Closed saves the service value.
            TextBox tb = (TextBox)sender;
            int num = -1;
            string mStr = tb.Text;
            try
            {
                // Empty or non-numeric text throws and leaves the previous cycle in force, while
                // '250' sets 250.
                num = Convert.ToInt32(mStr);
            }
            catch (Exception exx)
            {
                return;
            }

            // -1 is also the not-parsed marker, so text that parses to -1 changes nothing.
            if (num != -1)
            {
                DataCollectionSerice.DataCollectionCycle = num;
            }

        }


        //测试按钮
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Starts test_m on its own thread so that its sleeps and wait loop do not block the
            // UI.
            Thread thread = new Thread(new ThreadStart(test_m));
            thread.Start();
        }

        public void test_m()
        {
            // Runs the stop-collection, status and restart-collection sequence shared by the
            // device workers, without sending any device command. It neither checks nor sets
            // workStatus when it starts; only the failure path below clears it and re-enables the
            // buttons.
            if (!DataCollectionSerice.end_dataCollection_thread(this))
            {
                this.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                try
                                {
                                    viewModel.StatusText = "关闭采集失败，请重新打开程序.";
                                    viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                                }
                                catch (Exception ex)
                                {

                                }
                            }));
                UtilParam.workStatus = 0;
                setBtnIsEnable(true);
                return;
            }

            this.Dispatcher.Invoke(
                    new Action(
                        delegate
                        {
                            try
                            {
                                viewModel.StatusText = "恢复出厂失败2.";
                                viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00));
                            }
                            catch (Exception exx)
                            {

                            }
                        }));


            // Collection restarts after a 200 ms pause, and the thread then waits for a first
            // sample or a timeout, as in the device workers.
            Thread.Sleep(200);
            //开启采集（自动判断是否是关闭状态）
            DataCollectionSerice.start_dataCollection_thread(this);
            Thread.Sleep(1);
            //等待1秒采集到数据
            if (DataCollectionSerice.dataCollection_thread != null)
            {
                int waittime = 500;
                DataCollectionSerice.DataCollectionCnt = 0;
                while (DataCollectionSerice.DataCollectionCnt == 0)
                {
                    if (waittime < 0)
                    {
                        break;
                    }
                    waittime--;
                    Thread.Sleep(1);
                }
            }

        }


    }
}

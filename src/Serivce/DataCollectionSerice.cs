/*
 * Runs a background polling loop that reads the slave address from the view model, asks DevSerivce
 * for a 9-byte reply, and decodes humidity and temperature into the view model.
 * start_dataCollection_thread first calls end_dataCollection_thread, which aborts any earlier
 * loop, and then starts a new thread. The MainWindow reference is kept in a static field that the
 * loop reads. Every UI read and write goes through the window's Dispatcher, because the loop runs
 * off the UI thread. A failed read shows a red timeout message for two seconds, but only while
 * UtilParam.conStatus is 1.
 */
using System;
using System.Threading;
using System.Windows.Media;
using TempHumMonitor_Pro.common;
using TempHumMonitor_Pro.Tool;
using TempHumMonitor_Pro.View;

namespace TempHumMonitor_Pro.Serivce
{
    class DataCollectionSerice
    {
        /// <summary>
        /// Volatile so the thread that starts the loop and the thread that stops it both see the
        /// latest reference; null until the first start.
        /// </summary>
        public static volatile Thread dataCollection_thread;
        /// <summary>
        /// Assigned by both start and end; the loop reads it on each pass, so it must be set before
        /// the thread starts.
        /// </summary>
        static MainWindow mainWindow_;

        /// <summary>
        /// Stops any running collection thread first and starts none if that fails, so only one
        /// polling loop runs at a time; every exception here is swallowed, so a failed start
        /// leaves no thread running and nothing on screen says so.
        /// </summary>
        public static void start_dataCollection_thread(MainWindow mainWindow)
        {
            try
            {
                if (!end_dataCollection_thread(mainWindow))
                    return;
                mainWindow_ = mainWindow;              
                dataCollection_thread = new Thread(
                    new ThreadStart(() =>
                    {
                        dataCollection_method();
                    })
                );
                dataCollection_thread.Start();           
            }
            catch (Exception) { }
        }

        public static bool end_dataCollection_thread(MainWindow mainWindow)
        {
            try
            {
                mainWindow_ = mainWindow;
                if (dataCollection_thread != null)
                {
                    // Retry budget: cnt is checked before each Abort, so up to 501 aborts about 1
                    // ms apart are tried before giving up.
                    int cnt = 500;
                    while (dataCollection_thread.IsAlive)
                    {
                        if (cnt < 0)
                        {
                            mainWindow_.Dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    mainWindow_.viewModel.StatusText = "采集退出失败,请检查.";
                                    mainWindow_.viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                                }
                                catch (Exception) { }
                            }));
                            // Returns with the old thread still alive, so
                            // start_dataCollection_thread creates no second loop.
                            return false;
                        }
                        dataCollection_thread.Abort();
                        cnt--;
                        Thread.Sleep(1);
                    }
                }
                // Reached when no thread existed or the old one has ended; this also clears any
                // timeout message the loop left.
                mainWindow_.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        mainWindow_.viewModel.StatusText = "";
                    }
                    catch (Exception) { }
                }));
                return true;
            }
            catch (Exception)
            {
                mainWindow_.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        mainWindow_.viewModel.StatusText = "采集退出失败,请检查.";
                        mainWindow_.viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                    }
                    catch (Exception) { }
                }));

                return false;
            }       
        }

        /// <summary>
        /// Pause in milliseconds after each poll, whether it succeeded or failed; a failed poll
        /// first waits an extra 2000 ms.
        /// </summary>
        public static int DataCollectionCycle = 100;
        /// <summary>
        /// Counts finished polls of either outcome; volatile so other threads read its latest
        /// value.
        /// </summary>
        public volatile static int DataCollectionCnt = 0;
        public static void dataCollection_method()
        {
            try
            {
                // Loops until an exception reaches the outer catch, such as the one Abort raises;
                // the thread then ends.
                while (true)
                {
                    // A fresh 9-byte buffer on each pass, passed by ref so DevSerivce can fill or
                    // replace it.
                    byte[] revDatas = new byte[9];
                    // Stays 0 if the address text cannot be converted, because that conversion's
                    // exception is ignored.
                    byte slave = 0;
                    try
                    {
                        mainWindow_.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // Invoke blocks the polling thread until the UI thread has read
                                // the address.
                                slave = Convert.ToByte(mainWindow_.viewModel.ConAddr);
                            }
                            catch (Exception)
                            {
                               
                            }
                        }));
                    }
                    catch (Exception)
                    {
                       
                    }
                    bool ret = DevSerivce.dataCollection(slave, 9, ref revDatas);
                    if (ret)
                    {
                        mainWindow_.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                int i = 3;
                                // Big-endian pairs: bytes 3-4 are humidity and bytes 5-6 are
                                // temperature. The i++ operands evaluate left to right, so bytes
                                // 0x01,0xF4 give 500.
                                Int32 humidityRaw = (revDatas[i++] << 8) + revDatas[i++];
                                Int32 temperatureRaw = (revDatas[i++] << 8) + revDatas[i++];
                                // Above 32767 the value is negative in 16-bit two's complement:
                                // 0xFF9C = 65436 becomes -100, which is shown as -10.0.
                                if (temperatureRaw > 32767)
                                { 
                                    temperatureRaw = Util.ConvertComplementCode(temperatureRaw);

                                }

                                // Dividing by ten turns 500 into 50.0. The "#0.0" format keeps one
                                // decimal place and a leading zero, so 5 shows as 0.5.
                                double temperature = temperatureRaw / 10d;
                                double humidity = humidityRaw / 10d;
                               

                                mainWindow_.viewModel.TemperatureHumidityDataShow.TemperatureCelsius = temperature.ToString("#0.0");
                                mainWindow_.viewModel.TemperatureHumidityDataShow.RelativeHumidity = humidity.ToString("#0.0");
                                
                            }
                            catch (Exception)
                            {
                            }
                        }));
                    }
                    else
                    {
                        mainWindow_.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // The timeout text appears only while conStatus is 1; otherwise a
                                // failed poll leaves the status unchanged.
                                if (UtilParam.conStatus == 1)
                                {
                                    mainWindow_.viewModel.StatusText = "超时.";
                                    mainWindow_.viewModel.StatusTextForeground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                                    
                                }
                            }
                            catch (Exception) { }
                        }));
                        // Keeps the message visible for two seconds and then clears it, before the
                        // normal cycle delay.
                        Thread.Sleep(2000);
                        mainWindow_.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                mainWindow_.viewModel.StatusText = "";
                            }
                            catch (Exception) { }
                        }));
                    }
                    DataCollectionCnt++;
                    Thread.Sleep(DataCollectionCycle);
                }
            }
            catch (Exception) { }
        }

    }
}

/*
 * Holds the state the main window binds to: serial-setting lists with their selections, the device
 * address, a status line and its colour, device information, the polling cycle and the latest
 * reading. Each property pairs a private field with a setter that stores the value and then calls
 * OnPropertyChanged. DevSerivce.saveDev updates ConAddr through the window's Dispatcher after it
 * writes a new device address.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using TempHumMonitor_Pro.entity;

namespace TempHumMonitor_Pro.View
{
    /// <summary>
    /// The main window's data context; each setter raises PropertyChanged under the property's
    /// own name, so worker threads and two-way bindings see every change.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<string> comPort;
        /// <summary>
        /// Adding or removing items raises the collection's own change events. This setter fires
        /// only when a different collection is assigned.
        /// </summary>
        public ObservableCollection<string> ComPort
        {
            get { return comPort; }
            set { comPort = value; this.OnPropertyChanged("ComPort"); }
        }

        private int selectedComPort;
        public int SelectedComPort
        {
            get { return selectedComPort; }
            set { selectedComPort = value; this.OnPropertyChanged("SelectedComPort"); }
        }

        private ObservableCollection<string> conComBaudRate;
        public ObservableCollection<string> ConComBaudRate
        {
            get { return conComBaudRate; }
            set { conComBaudRate = value; this.OnPropertyChanged("ConComBaudRate"); }
        }

        private string selectedConComBaudRate;
        /// <summary>
        /// Unlike the int selections beside it, this is kept as a string, so it has to be parsed
        /// before use as the int baud rate OpenSerial takes. Nothing here rejects text that is not
        /// a number.
        /// </summary>
        public string SelectedConComBaudRate
        {
            get { return selectedConComBaudRate; }
            set { selectedConComBaudRate = value; this.OnPropertyChanged("SelectedConComBaudRate"); }
        }

        private ObservableCollection<string> conComDataBit;
        public ObservableCollection<string> ConComDataBit
        {
            get { return conComDataBit; }
            set { conComDataBit = value; this.OnPropertyChanged("ConComDataBit"); }
        }

        private int selectedConComDataBit;
        public int SelectedConComDataBit
        {
            get { return selectedConComDataBit; }
            set { selectedConComDataBit = value; this.OnPropertyChanged("SelectedConComDataBit"); }
        }

        private ObservableCollection<string> conComPrity;
        public ObservableCollection<string> ConComPrity
        {
            get { return conComPrity; }
            set { conComPrity = value; this.OnPropertyChanged("ConComPrity"); }
        }

        private int selectedConComPrity;
        public int SelectedConComPrity
        {
            get { return selectedConComPrity; }
            set { selectedConComPrity = value; this.OnPropertyChanged("SelectedConComPrity"); }
        }

        private ObservableCollection<string> conStopBit;
        public ObservableCollection<string> ConStopBit
        {
            get { return conStopBit; }
            set { conStopBit = value; this.OnPropertyChanged("ConStopBit"); }
        }

        private int selectedConStopBit;
        public int SelectedConStopBit
        {
            get { return selectedConStopBit; }
            set { selectedConStopBit = value; this.OnPropertyChanged("SelectedConStopBit"); }
        }

        private string conAddr;
        /// <summary>
        /// This is a string, while DevSerivce takes the address as a byte, so it must be parsed for
        /// a request. saveDev assigns addr + "", so writing address 7 leaves "7" here.
        /// </summary>
        public string ConAddr
        {
            get { return conAddr; }
            set { conAddr = value; this.OnPropertyChanged("ConAddr"); }
        }

        private string statusText;
        public string StatusText
        {
            get { return statusText; }
            set { statusText = value; this.OnPropertyChanged("StatusText"); }
        }

        private Brush statusTextForeground;
        public Brush StatusTextForeground
        {
            get { return statusTextForeground; }
            set { statusTextForeground = value; this.OnPropertyChanged("StatusTextForeground"); }
        }

        private DevInfo devInfos;
        /// <summary>
        /// Fires only when another DevInfo reference is assigned. Changing fields of the current
        /// object does not pass through this setter.
        /// </summary>
        public DevInfo DevInfos
        {
            get { return devInfos; }
            set { devInfos = value; this.OnPropertyChanged("DevInfos"); }
        }

        private uint dataCollectionCycle;
        public uint DataCollectionCycle
        {
            get { return dataCollectionCycle; }
            set { dataCollectionCycle = value; this.OnPropertyChanged("DataCollectionCycle"); }
        }

        private TemperatureHumidityDataShow temperatureHumidityDataShow;
        public TemperatureHumidityDataShow TemperatureHumidityDataShow
        {
            get { return temperatureHumidityDataShow; }
            set { temperatureHumidityDataShow = value; this.OnPropertyChanged("TemperatureHumidityDataShow"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The ?. operator reads the event once and calls it only if a handler is attached, so a
        /// setter run before any binding subscribes does nothing instead of throwing. A mistyped
        /// name string in a setter would leave that binding stale without any error.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

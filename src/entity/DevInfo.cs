/*
 * Bindable holder for device settings: model, serial number, boot, address, and a list of choices
 * plus a selection for each of baud rate, parity, stop bit, data bit and LED brightness. Each
 * setter stores the value and raises PropertyChanged with the property's name so WPF bindings
 * refresh. It raises the event even when the new value equals the old one. SelectedBaudRate holds
 * text, while the other selections hold integers.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using TempHumMonitor_Pro.View;

namespace TempHumMonitor_Pro.entity
{
    public class DevInfo : INotifyPropertyChanged
    {
        readonly ViewModel viewModel_this;
        /// <summary>
        /// The view model is stored but no member reads it.
        /// </summary>
        public DevInfo(ViewModel viewModel)
        {
            viewModel_this = viewModel;
        }
        private string model;
        public string Model
        {
            get { return model; }
            set { model = value; this.OnPropertyChanged("Model"); }
        }

        private string serialNumber;
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; this.OnPropertyChanged("SerialNumber"); }
        }

        private string boot;
        public string Boot
        {
            get { return boot; }
            set { boot = value; this.OnPropertyChanged("Boot"); }
        }

        /// <summary>
        /// Replacing the whole collection raises PropertyChanged here, while adding or removing
        /// items notifies through the ObservableCollection's own events.
        /// </summary>
        private ObservableCollection<string> baudRate;
        public ObservableCollection<string> BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; this.OnPropertyChanged("BaudRate"); }
        }

        /// <summary>
        /// Holds the chosen rate as text, unlike SelectedPrity, SelectedStopBit and
        /// SelectedDataBit, which are integers.
        /// </summary>
        private string selectedBaudRate;
        public string SelectedBaudRate
        {
            get { return selectedBaudRate; }
            set { selectedBaudRate = value; this.OnPropertyChanged("SelectedBaudRate"); }
        }

        private ObservableCollection<string> prity;
        public ObservableCollection<string> Prity
        {
            get { return prity; }
            set { prity = value; this.OnPropertyChanged("Prity"); }
        }

        private int selectedPrity;
        public int SelectedPrity
        {
            get { return selectedPrity; }
            set { selectedPrity = value; this.OnPropertyChanged("SelectedPrity"); }
        }
        private ObservableCollection<string> stopBit;
        public ObservableCollection<string> StopBit
        {
            get { return stopBit; }
            set { stopBit = value; this.OnPropertyChanged("StopBit"); }
        }

        private int selectedStopBit;
        public int SelectedStopBit
        {
            get { return selectedStopBit; }
            set { selectedStopBit = value; this.OnPropertyChanged("SelectedStopBit"); }
        }

        private ObservableCollection<string> dataBit;
        public ObservableCollection<string> DataBit
        {
            get { return dataBit; }
            set { dataBit = value; this.OnPropertyChanged("DataBit"); }
        }

        private int selectedDataBit;
        public int SelectedDataBit
        {
            get { return selectedDataBit; }
            set { selectedDataBit = value; this.OnPropertyChanged("SelectedDataBit"); }
        }
        private ObservableCollection<string> ledBrightness;
        public ObservableCollection<string> LedBrightness
        {
            get { return ledBrightness; }
            set { ledBrightness = value; this.OnPropertyChanged("LedBrightness"); }
        }

        private int selectedLedBrightness;
        public int SelectedLedBrightness
        {
            get { return selectedLedBrightness; }
            set { selectedLedBrightness = value; this.OnPropertyChanged("SelectedLedBrightness"); }
        }
        private string addr;
        public string Addr
        {
            get { return addr; }
            set { addr = value; this.OnPropertyChanged("Addr"); }
        }

        /// <summary>
        /// A plain field, so changing it raises no notification; no member here reads it.
        /// </summary>
        public int ledGrade = 8;


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The ?. skips the call when no handler is subscribed. The name string must match the
        /// property name exactly, because bindings look properties up by that string.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

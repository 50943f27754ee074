/*
 * Bindable pair of display strings for the latest temperature and relative humidity. The
 * collection loop sets both on the UI thread, and each setter raises PropertyChanged so bound text
 * updates.
 */
using System.ComponentModel;
using TempHumMonitor_Pro.View;

namespace TempHumMonitor_Pro.entity
{
    public class TemperatureHumidityDataShow : INotifyPropertyChanged
    {
        private string temperatureCelsius;
        public string TemperatureCelsius
        {
            get { return temperatureCelsius; }
            set { temperatureCelsius = value; this.OnPropertyChanged("TemperatureCelsius"); }
        }
        private string relativeHumidity;
        public string RelativeHumidity
        {
            get { return relativeHumidity; }
            set { relativeHumidity = value; this.OnPropertyChanged("RelativeHumidity"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed must match the property exactly for bindings to refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

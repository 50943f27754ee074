/*
 * Defines the WPF application class, whose constructor adds no startup work of its own.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace TempHumMonitor_Pro {
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
        
        public App() {
        }
    }
}

/*
 * Loads a bitmap from a path and shows it in a WPF Image; the path must be an absolute URI, since
 * new Uri throws on a relative one.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace TempHumMonitor_Pro.Tool
{
    class UIUtil
    { 
        public static void SetImageSource(Image image, String path)
        {
            BitmapImage bi = new BitmapImage();

            bi.BeginInit();

            bi.UriSource = new Uri(path);

            bi.EndInit();

            image.Source = bi;
        }
    }
}

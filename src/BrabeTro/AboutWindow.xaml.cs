using System;
using System.Windows;
using System.Windows.Controls;

namespace BrabeTro
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblVersion.Content = "LorreVia, version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Shows a single year when the current year is the start year; otherwise it shows a
            // range from the start year to the current year.
            if (DateTime.Now.Year == 2017)
                lblCopyright.Content = "Copyright © " + System.DateTime.Now.Year.ToString() + ", Example Optics Ltd.";
            else
                lblCopyright.Content = "Copyright © 2017-" + System.DateTime.Now.Year.ToString() + ", Example Optics Ltd.";
        }
    }
}

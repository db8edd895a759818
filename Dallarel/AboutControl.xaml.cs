using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace Vellanex.Dallarel
{
    /// <summary>
    /// Interaction logic for AboutControl.xaml
    /// </summary>
    public partial class AboutControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutControl"/> class.
        /// </summary>
        public AboutControl()
        {
            InitializeComponent();
            
            // The name comes from the PROGID setting and is set once, at construction.
            lblName.Content = Dallarel.Properties.Settings.Default.PROGID;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The version of the executing assembly is refreshed on every Loaded event.
            Versionlabel.Content = "Versão: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}

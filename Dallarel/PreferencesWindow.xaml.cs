/*
 * Edits the proxy and time zone preferences kept in the application settings. The constructor
 * copies the saved values into the controls, decrypting the proxy password and filling the time
 * zone list from the registry, sorted by display name. Window_Closing writes every control back,
 * encrypting the password again, and saves. The proxy test builds its own WebProxy from the text
 * fields without touching the settings, and the checkbox handlers enable or disable the matching
 * panels.
 */
using System;
using System.Net;
using System.Windows;
using System.Linq;


namespace Vellanex.Dallarel
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow
    {
        public PreferencesWindow()
        {
            InitializeComponent();

            ProxyHabilitaCheckbox.IsChecked = Properties.Settings.Default.ProxyEnabled;
            ProxyServerTextbox.Text = Properties.Settings.Default.ProxyServer;
            ProxyLoginTextbox.Text = Properties.Settings.Default.ProxyUsername;
            // The password is held encrypted in the settings and decrypted only for display;
            // Window_Closing encrypts it again with the same false argument.
            ProxySenhaTextbox.Password = Properties.Settings.Default.ProxyPassword.Decrypt(false);

            TimezoneSobrescreveCheckBox.IsChecked = Properties.Settings.Default.CustomTimezoneEnabled;
            TimezonePCTextBox.Text = WindowsTimeZoneInfo.GetLocaltimezoneDisplay();

            IOrderedEnumerable<WindowsTimeZoneInfo> Timezones = WindowsTimeZoneInfo.GetTimeZonesFromRegistry().OrderBy(i => i.DisplayName);
            
            foreach (WindowsTimeZoneInfo TZ in Timezones)
            {
                TimezoneCombobox.Items.Add(TZ);
            }

            if (!String.IsNullOrEmpty(Properties.Settings.Default.CustomTimezone))
            {
                // If no listed zone has the saved key, FirstOrDefault gives null and the combo box
                // is left with no selection.
                WindowsTimeZoneInfo item = Timezones.Where(i => i.Key == Properties.Settings.Default.CustomTimezone).FirstOrDefault();               
                TimezoneCombobox.SelectedItem = item;
            }
        }
        
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // IsChecked is nullable; an indeterminate state is saved as false.
            Properties.Settings.Default.ProxyEnabled = ProxyHabilitaCheckbox.IsChecked ?? false;
            Properties.Settings.Default.ProxyServer = ProxyServerTextbox.Text;
            Properties.Settings.Default.ProxyUsername = ProxyLoginTextbox.Text;
            Properties.Settings.Default.ProxyPassword = ProxySenhaTextbox.Password.Encrypt(false);
                        
            Properties.Settings.Default.CustomTimezoneEnabled = TimezoneSobrescreveCheckBox.IsChecked ?? false;

            // With no selection, the previously saved CustomTimezone is kept as it was.
            if (TimezoneCombobox.SelectedItem != null)
            {
                WindowsTimeZoneInfo item = (WindowsTimeZoneInfo)TimezoneCombobox.SelectedItem;
                Properties.Settings.Default.CustomTimezone = item.Key;
            }

            // Without Save the changes would last only for this run; every close of the window
            // persists them, and there is no cancel path.
            Properties.Settings.Default.Save();
        }
        
        private void ProxyHabilitaCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            ProxyConfigPanel.IsEnabled = true;
        }

        private void ProxyHabilitaCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            ProxyConfigPanel.IsEnabled = false;
        }

        private void ProxyTestarButton_Click(object sender, RoutedEventArgs e)
        {
            string Login = ProxyLoginTextbox.Text;
            string Senha = ProxySenhaTextbox.Password;
            string Proxy = ProxyServerTextbox.Text;

            // An empty ErrorMessage.Text is the success flag read at the end, so it is cleared
            // before each test.
            this.ErrorMessage.Text = "";
            this.ErrorMessage.Visibility = Visibility.Hidden;
            this.OKMessage.Visibility = Visibility.Hidden;

            if (String.IsNullOrEmpty(Proxy))
            {
                this.ErrorMessage.Text = "Digite os dados do proxy antes de executar o teste";
            }
            else
            {
                WebProxy p = new WebProxy(Proxy);

                // Credentials are attached only when a login is given; a password on its own is
                // ignored.
                if (!String.IsNullOrEmpty(Login))
                {
                    p.Credentials = new NetworkCredential(Login, Senha);
                }

                WebClient wc = new WebClient();
                wc.Proxy = p;
                try
                {
                    wc.DownloadString("http://delivery.example/");
                }
                catch (WebException xpt)
                {
                    // Any HTTP response means the proxy answered. Only a 407 is reported as an
                    // error; any other status, for example a 404, leaves the text empty and counts
                    // as a pass.
                    if (xpt.Response is HttpWebResponse)
                    {
                        HttpWebResponse res = (HttpWebResponse)xpt.Response;                        
                        if (res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            ErrorMessage.Text = "Autenticação requerida no proxy";
                        }
                        res.Close();
                    }
                    else
                    {
                        // No response at all, such as a refused connection or an unknown host,
                        // points to a wrong address or port.
                        ErrorMessage.Text = "Servidor proxy inadequado. Favor verificar o endereço e a porta do servidor.";
                    }
                }
                catch
                {
                    ErrorMessage.Text = "Servidor proxy inadequado. Favor verificar o endereço e a porta do servidor.";
                }
                finally
                {
                    wc.Dispose();
                }
            }

            // Each test is logged: as a warning with the error text, or as information with
            // OKMessage's text.
            if (ErrorMessage.Text != "")
            {
                ErrorMessage.Visibility = Visibility.Visible;
                LogProvider.Add(LogProvider.LogEntryType.Warning, "Teste de proxy: " + ErrorMessage.Text);
            }
            else
            {
                OKMessage.Visibility = Visibility.Visible;
                LogProvider.Add(LogProvider.LogEntryType.Information, "Teste de proxy: " + OKMessage.Text);
            }
        }
        
        private void TimezoneSobrescreveCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            TimezoneConfigPanel.IsEnabled = true;
        }

        private void TimezoneSobrescreveCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            TimezoneConfigPanel.IsEnabled = false;
        }
    }
}

/*
 * A login dialog that checks the user's credentials against the delivery HTTP client and then
 * starts its realtime connection. The constructor pre-fills the fields from saved settings, and
 * when saving is enabled the Loaded handler queues an automatic login. The login runs on a
 * BackgroundWorker: it sets up the proxy, initializes the timezone cache, logs in, starts
 * realtime, and stores the credentials in AppDomain data and settings. The completion handler then
 * shows the error or closes the dialog with a true result. Offline mode also closes with true, so
 * callers tell the two apart by the Logged and OfflineMode flags.
 */
using DevComponents.WpfRibbon;
using Vellanex.Lib.Delivery.HTTP.Client;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Net;
using System.Reflection;

namespace Vellanex.Dallarel
{
    public partial class LoginWindow : AdvWindow
    {
        /// <summary>
        /// These are volatile because the worker thread and the UI thread both write Logged. A
        /// caller sets force before showing the window to stop the automatic login.
        /// </summary>
        public volatile bool Logged = false, force = false, OfflineMode = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginWindow"/> class.
        /// </summary>
        public LoginWindow()
        {
            InitializeComponent();
            SalvarSenhaCheckbox.IsChecked = Dallarel.Properties.Settings.Default.SavePassword;

            // Saved values are applied only when the username box is still empty.
            if (Dallarel.Properties.Settings.Default.SavePassword && UsernameTextBox.Text == "")
            {
                UsernameTextBox.Text = Dallarel.Properties.Settings.Default.Username;
                PasswordTextBox.Password = Crypt.Decrypt(Dallarel.Properties.Settings.Default.Password, false);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!force && Dallarel.Properties.Settings.Default.SavePassword)
            {
                // Queues the login instead of calling it directly, so it runs after the Loaded
                // handler returns. The null sender and args are never read.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Threading.ThreadStart(() =>
                {
                    EntrarButton_Click(null, null);
                }));
            }
        }

        private void EntrarButton_Click(object sender, RoutedEventArgs e)
        {
            processingControl.IsContentProcessing = true;

            // Control values are read here on the UI thread, because the DoWork delegate runs on
            // another thread and must not touch controls.
            String Username = UsernameTextBox.Text;
            String Password = PasswordTextBox.Password;

            // An indeterminate (null) checkbox state counts as not saving.
            bool SaveUsernameAndPassword = SalvarSenhaCheckbox.IsChecked.HasValue ? SalvarSenhaCheckbox.IsChecked.GetValueOrDefault() : false;

            BackgroundWorker w = new BackgroundWorker();

            // The worker is started from the UI thread, so this handler runs there and can update
            // controls. A missing result converts to false.
            w.RunWorkerCompleted += delegate(Object o, RunWorkerCompletedEventArgs args)
            {
                processingControl.IsContentProcessing = false;

                Logged = Convert.ToBoolean(args.Result);

                if (Logged == false)
                {
                    ErrorMessage.Visibility = Visibility.Visible;
                    ErrorMessage.Text = HTTPClient.LastErrorMessage;
                    LogProvider.Add(LogProvider.LogEntryType.ERROR, "Falha no login: " + HTTPClient.LastErrorMessage);
                    return;
                }

                LogProvider.Add(LogProvider.LogEntryType.INFO, "Usuário " + UsernameTextBox.Text + " entrou no sistema.");

                // Setting DialogResult closes the dialog, and ShowDialog returns true.
                DialogResult = true;
            };

            w.DoWork += delegate(Object o, DoWorkEventArgs args)
            {
                try
                {
                    Logged = false;

                    // The delivery client gets the proxy. Clearing it otherwise drops a proxy left
                    // from an earlier attempt.
                    if (Dallarel.Properties.Settings.Default.ProxyEnabled)
                    {
                        WebProxy proxy = new WebProxy(Dallarel.Properties.Settings.Default.ProxyServer);

                        if (!String.IsNullOrEmpty(Dallarel.Properties.Settings.Default.ProxyUsername))
                        {
                            proxy.Credentials = new NetworkCredential(Dallarel.Properties.Settings.Default.ProxyUsername, Crypt.Decrypt(Dallarel.Properties.Settings.Default.ProxyPassword, false));
                        }

                        HTTPClient.Proxy = proxy;
                    }
                    else
                    {
                        HTTPClient.Proxy = null;
                    }

                    //Timezone update
                    Timezones.TimezoneCache.Initialize(Timezones.TimezoneCache.SourceUrl, HTTPClient.Proxy);

                    // The assembly version is sent with the login request.
                    String AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    String GUID = Crypt.Decrypt(Dallarel.Properties.Settings.Default.GUID, false);

                    // Logged becomes true only if the login and StartRealtime both succeed. If the
                    // login succeeds but realtime fails, the AppDomain username and password are
                    // already set while Logged stays false.
                    if(HTTPClient.Login(Username, Password, GUID, AppVersion) == true)
                    {
                        AppDomain.CurrentDomain.SetData("Username", Username);
                        AppDomain.CurrentDomain.SetData("Password", Password);

                        if (HTTPClient.StartRealtime() == true)
                        {
                            AppDomain.CurrentDomain.SetData("Logged", true);
                            
                            // Settings are saved only after a full success. Leaving the box
                            // unchecked clears any stored username and password.
                            if (SaveUsernameAndPassword)
                            {
                                Dallarel.Properties.Settings.Default.Username = Username;
                                Dallarel.Properties.Settings.Default.Password = Crypt.Encrypt(Password, false);
                            }
                            else
                            {
                                Dallarel.Properties.Settings.Default.Username = "";
                                Dallarel.Properties.Settings.Default.Password = "";
                            }

                            Dallarel.Properties.Settings.Default.SavePassword = SaveUsernameAndPassword;

                            Dallarel.Properties.Settings.Default.Save();

                            Logged = true;
                        }
                    }

                    args.Result = Logged;
                }
                catch (Exception ex)
                {
                    // The exception message goes into LastErrorMessage so the completion handler
                    // shows it like any other login failure. The proxy hint is appended with no
                    // separator.
                    args.Result = false;
                    HTTPClient.LastErrorMessage = ex.Message;
                    if (Dallarel.Properties.Settings.Default.ProxyEnabled)
                    {
                        HTTPClient.LastErrorMessage += "Verifique Proxy"; 
                    }
                }
            };

            w.RunWorkerAsync();
        }

        private void CancelarButton_Click(object sender, RoutedEventArgs e)
        {
            Logged = false;
            DialogResult = false;
        }

        /// <summary>
        /// The proxy settings changed here are read again on the next login attempt.
        /// </summary>
        private void ProxyButton_Click(object sender, RoutedEventArgs e)
        {
            PreferencesWindow w = new PreferencesWindow();
            w.ShowDialog();
        }
       
        /// <summary>
        /// Logged stays false, yet DialogResult is true, so callers must check OfflineMode to
        /// detect this path. Any exception from Logout is ignored, so offline mode starts either
        /// way.
        /// </summary>
        private void OfflineButton_Click(object sender, RoutedEventArgs e)
        {
            OfflineMode = true;

            AppDomain.CurrentDomain.SetData("Username", "");
            AppDomain.CurrentDomain.SetData("Logged", true);
            
            LogProvider.Add(LogProvider.LogEntryType.INFO, "Modo Offline ativado.");

            try
            {
                Vellanex.Lib.Delivery.HTTP.Client.HTTPClient.Logout();
            }
            catch(Exception) { }

            DialogResult = true;
        }

        private void AdvWindow_Unloaded(object sender, RoutedEventArgs e)
        {

        }
    }
}

/*
 * Runs the main ribbon window. During construction it loads settings, records the executable path
 * and HTTP port in the user registry, ensures the data folders exist, and wires up the tray icon,
 * the log provider and the HTTPClient status event. Once loaded, it starts the local HTTP daemon,
 * minimizes to the tray and opens the login dialog. The dialog's outcome, and every later status
 * event, go through UpdateLoginState, which sets the ribbon buttons, the user label and the tray
 * icon. New log groups each get a non-closable dock tab, chat and cache tabs open on demand one at
 * a time, and on exit it logs out, drops daemon clients, disposes the tray icon and saves
 * settings.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Net;
using Yaakov.Controls;
using DevComponents.WpfRibbon;
using DevComponents.WpfDock;
using Vellanex.Lib.Delivery.HTTP.Client;

namespace Vellanex.Dallarel
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : RibbonWindow, LogProvider.IShowToolTip
  {
    /// <summary>
    /// Created by SetupNotifyIcon from the constructor and disposed and nulled in Application_Exit,
    /// so ShowTrayIcon checks it for null.
    /// </summary>
    private NotifyIcon notifyIcon;

    /// <summary>
    /// App startup stops before creating this window when this is true; RibbonWindow_Closing also
    /// skips the confirmation prompt when it is set.
    /// </summary>
    public static bool BypassCloseDialog = false;
    /// <summary>
    /// Last non-minimized state (Normal or Maximized), restored when the window is reopened from
    /// the tray; minimizing never overwrites it.
    /// </summary>
    private WindowState _storedWindowState = WindowState.Normal;
    /// <summary>
    /// Set on an Offline status so that the next Online logs the reconnection message only once.
    /// </summary>
    private bool Disconnected = false;

    /// <summary>
    /// Result of the last login dialog; only when true does closing the window ask for confirmation
    /// and call Shutdown.
    /// </summary>
    private bool logged = false;


    public MainWindow()
    {
      InitializeComponent();

      // An empty PROGID keeps the title from the XAML; the same check guards the tray tooltip
      // below.
      if (!String.IsNullOrEmpty(Properties.Settings.Default.PROGID))
      {
        Title = Properties.Settings.Default.PROGID;
      }

      chatButton.IsEnabled = false;

      // Gives LogProvider this window for balloon tips and the UI dispatcher, so log work coming
      // from other threads can be marshalled onto it.
      LogProvider.ToolTipPresenter = this;
      LogProvider.Sync = Dispatcher;
      LogProvider.LogEntries.CollectionChanged += new NotifyCollectionChangedEventHandler(LogEntries_CollectionChanged);

      SetupRegistryPath();

      // Upgrade copies values saved by the previously installed version; clearing and saving the
      // flag keeps it from running again on later starts.
      if (Properties.Settings.Default.UpgradeSettingsRequired)
      {
        Properties.Settings.Default.Upgrade();
        Properties.Settings.Default.UpgradeSettingsRequired = false;
        Properties.Settings.Default.Save();
      }

      // Restores the help pane's auto-hide state that Application_Exit saved.
      HelpWindow.IsAutoHide = Properties.Settings.Default.HelpAutoHide;

      // Must run before the PROGID check below, which writes to the notifyIcon created here.
      SetupNotifyIcon();

      if (!String.IsNullOrEmpty(Properties.Settings.Default.PROGID))
      {
        notifyIcon.Text = Properties.Settings.Default.PROGID;
      }
            
      SetupAppDock();

      // Cleanup is tied to application exit rather than to window closing, so it also runs when
      // Shutdown is called from the login dialog path.
      System.Windows.Application.Current.Exit += new ExitEventHandler(Application_Exit);

      HTTPClient.OnStatusChange += new HTTPClient.RealtimeStatusChangeDelegate(HTTPClient_OnStatusChange);

      // Using the tooltip as the group lets LogEntries_CollectionChanged match this existing
      // control, so entries of that group do not open a duplicate tab.
      LogDataCenter.Group = LogDataCenter.ToolTip.ToString();
      Logs.Add(LogDataCenter);

      // Runs after the log subscription and the registration of LogDataCenter, so folder errors
      // logged here already reach the handler and its tab list.
      EnsureDataFolder();

      SetupCoreConfig();
    }

    /// <summary>
    /// Copies the persisted settings into the static Config and is called again after the
    /// preferences dialog, so changed values take effect without a restart.
    /// </summary>
    private static void SetupCoreConfig()
    {
      Vellanex.Dallarel.Config.CustomTimezone = Properties.Settings.Default.CustomTimezone;
      Vellanex.Dallarel.Config.CustomTimezoneEnabled = Properties.Settings.Default.CustomTimezoneEnabled;
      Vellanex.Dallarel.Config.Datafolder = Properties.Settings.Default.Datafolder;
      Vellanex.Dallarel.Config.HTTPPort = Properties.Settings.Default.HTTPPort;

      // TimezoneKey is written only when enabled; disabling the custom timezone leaves whatever
      // key HTTPClient already holds.
      if (Vellanex.Dallarel.Config.CustomTimezoneEnabled)
      {
        HTTPClient.TimezoneKey = Vellanex.Dallarel.Config.CustomTimezone;
      }
    }

    private void SetupAppDock()
    {
      // system text
      AppDock.SystemText.OptionsMenuHideText = "Fechar";
      AppDock.SystemText.OptionsMenuAutoHideText = "Auto esconder";
      AppDock.SystemText.OptionsMenuFloatingText = "Flutuar";
      AppDock.SystemText.OptionsMenuTabbedDocumentText = "Aba";
      AppDock.SystemText.OptionsMenuDockableText = "Anexar";

      AppDock.SystemText.DockSelectorActiveToolWindowsText = "Janelas de ferramenta ativas";
      AppDock.SystemText.DockSelectorActiveFilesText = "Arquivos ativos";

      // Ribbon and dock both use the Office 2007 scheme so the two match.
      AppRibbon.ChangeColorScheme(eRibbonVisualStyle.Office2007);
      AppDock.ChangeColorScheme(eDockVisualStyle.Office2007);
    }

    /// <summary>
    /// Writes the assembly CodeBase (a file URI, not a plain path) under HKCU\Software\Vellanex\DC,
    /// using the value name from RegistryKey. The HTTP port goes under a subkey of that same name.
    /// Each key is created when missing.
    /// </summary>
    private static void SetupRegistryPath()
    {
      string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
      Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Vellanex\\DC", true);
      if (rk == null)
      {
        rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Vellanex\\DC");
      }
      if (rk != null)
      {
        rk.SetValue(Properties.Settings.Default.RegistryKey, assemblyPath);
        rk.Close();
      }

      Microsoft.Win32.RegistryKey portReg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Vellanex\\DC\\" + Properties.Settings.Default.RegistryKey, true);
      if (portReg == null)
      {
        portReg = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Vellanex\\DC\\" + Properties.Settings.Default.RegistryKey);
      }
      if (portReg != null)
      {
        portReg.SetValue("port", Properties.Settings.Default.HTTPPort.ToString());
        portReg.Close();
      }
    }

    /// <summary>
    /// With an empty setting, the default becomes
    /// CommonApplicationData\Vellanex\&lt;PROGID&gt;\TZDataCenter and is saved. Creation failures
    /// are only logged and startup continues. If the base folder fails, the CACHE and LOG attempts
    /// are each tried and logged separately.
    /// </summary>
    private static void EnsureDataFolder()
    {
      if (String.IsNullOrEmpty(Properties.Settings.Default.Datafolder))
      {
        string basefolder = "Vellanex";
        basefolder = Path.Combine(basefolder, Properties.Settings.Default.PROGID);
        basefolder = Path.Combine(basefolder, "TZDataCenter");
        Properties.Settings.Default.Datafolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), basefolder);
        Properties.Settings.Default.Save();
      }

      // CACHE and LOG are built from whichever data folder is now in effect, the configured one or
      // the default saved just above.
      string cachedir = Path.Combine(Properties.Settings.Default.Datafolder, "CACHE");
      string logdir = Path.Combine(Properties.Settings.Default.Datafolder, "LOG");

      if (!Directory.Exists(Properties.Settings.Default.Datafolder))
      {
        try
        {
          Directory.CreateDirectory(Properties.Settings.Default.Datafolder);
        }
        catch
        {
          LogProvider.Add(LogProvider.LogEntryType.Error, "Não foi possível criar pasta de dados");
        }
      }
      if (!Directory.Exists(cachedir))
      {
        try
        {
          // CreateDirectory also creates missing parents, so this can succeed even when the
          // base-folder attempt above failed.
          Directory.CreateDirectory(cachedir);
        }
        catch
        {
          LogProvider.Add(LogProvider.LogEntryType.Error, "Não foi possível criar pasta de cache");
        }
      }
      if (!Directory.Exists(logdir))
      {
        try
        {
          Directory.CreateDirectory(logdir);
        }
        catch
        {
          LogProvider.Add(LogProvider.LogEntryType.Error, "Não foi possível criar pasta de log");
        }
      }
    }

    private List<LogControl> Logs = new List<LogControl>();

    private void LogEntries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Only entries whose group has no LogControl yet cause a new tab; groups are matched against
      // each control's tooltip string.
      foreach (LogProvider.LogEntry entry in e.NewItems)
      {
        string tooltip = entry.Group;
        int windows = Logs.Where(l => l.ToolTip.ToString() == tooltip).Count();
        if (windows == 0)
        {
          DockWindow dw = new DockWindow();
          dw.Header = tooltip;

          LogControl logcontrol = new LogControl();
          logcontrol.ToolTip = tooltip;
          logcontrol.Group = tooltip;
          dw.Content = logcontrol;

          SetupDockWindow(dw);
          // Set after SetupDockWindow, which enables closing, so log tabs stay open and their
          // controls stay in Logs.
          dw.CanClose = false;

          // Tracking the control here is what makes the next entry of the same group find it and
          // skip tab creation.
          Logs.Add(logcontrol);

          logcontrol.EntriesViewSource.View.Refresh();
          dw.UpdateLayout();
        }
      }
    }

    #region ShowTooltip

    public void ShowTooltip(string texto, LogProvider.LogEntryType type)
    {
      // Balloons appear only while minimized, which is also when the window is hidden and only the
      // tray icon shows.
      if (WindowState == WindowState.Minimized)
      {
        ToolTipIcon icon = ToolTipIcon.Info;
        if (type == LogProvider.LogEntryType.Error)
          icon = ToolTipIcon.Error;
        // Shown for 10000 ms, titled with PROGID; every type other than Error uses the Info icon.
        notifyIcon.ShowBalloonTip(10000, Vellanex.Dallarel.Properties.Settings.Default.PROGID, texto, icon);
      }
    }

    #endregion

    #region Algoritmo inicializacao da janela/gerenciamento do tray icon

    private void SetupNotifyIcon()
    {
      System.Windows.Forms.ContextMenuStrip NotifyIconMenu = new System.Windows.Forms.ContextMenuStrip();
      System.Windows.Forms.ToolStripMenuItem NotifyIconMenuAbrir
        = new System.Windows.Forms.ToolStripMenuItem();
      System.Windows.Forms.ToolStripSeparator Separator
        = new System.Windows.Forms.ToolStripSeparator();
      System.Windows.Forms.ToolStripMenuItem NotifyIconMenuFechar
        = new System.Windows.Forms.ToolStripMenuItem();

      NotifyIconMenu.Name = "NotifyIconMenu";
      NotifyIconMenu.Size = new System.Drawing.Size(172, 76);

      NotifyIconMenuAbrir.Name = "NotifyIconMenuAbrir";
      NotifyIconMenuAbrir.Size = new System.Drawing.Size(171, 22);
      NotifyIconMenuAbrir.Text = "Abrir " + Properties.Settings.Default.PROGID;
      NotifyIconMenuAbrir.Click += new System.EventHandler(NotifyIconMenuAbrir_Click);


      Separator.Name = "Separator";
      Separator.Size = new System.Drawing.Size(168, 6);


      NotifyIconMenuFechar.Name = "NotifyIconMenuFechar";
      NotifyIconMenuFechar.Size = new System.Drawing.Size(171, 22);
      NotifyIconMenuFechar.Text = "Fechar";
      NotifyIconMenuFechar.Click += new System.EventHandler(NotifyIconMenuFechar_Click);


      NotifyIconMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        NotifyIconMenuAbrir,
        Separator,
        NotifyIconMenuFechar});

      // Text is set twice here; the PROGID value is the one that takes effect, and the constructor
      // repeats it only when PROGID is non-empty.
      notifyIcon = new System.Windows.Forms.NotifyIcon();
      notifyIcon.BalloonTipText = "";
      notifyIcon.Text = "";
      notifyIcon.Icon = Properties.Resources.dc;
      notifyIcon.Text = Properties.Settings.Default.PROGID;
      notifyIcon.ContextMenuStrip = NotifyIconMenu;
      notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_Click);

      // Visible at first; from then on OnIsVisibleChanged keeps it visible only while the window
      // is hidden.
      notifyIcon.Visible = true;

      // Seeds the restore state with the state at construction, before Page_Loaded minimizes the
      // window.
      _storedWindowState = WindowState;
    }

    private void NotifyIconMenuFechar_Click(object sender, EventArgs e)
    {
      Close();
    }


    private void NotifyIconMenuAbrir_Click(object sender, EventArgs e)
    {
      // Show alone would leave the window minimized, so the stored state is reapplied to bring it
      // back as Normal or Maximized.
      Show();
      WindowState = _storedWindowState;
    }



    private void OnStateChanged(object sender, EventArgs args)
    {
      // Minimizing hides the window, which fires OnIsVisibleChanged and brings back the tray icon.
      if (WindowState == WindowState.Minimized)
      {
        UpdateLayout();
        Hide();
      }
      else
      {
        _storedWindowState = WindowState;
      }
    }


    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
      CheckTrayIcon();
    }


    private void notifyIcon_Click(object sender, EventArgs e)
    {
      Show();
      WindowState = _storedWindowState;
    }


    private void CheckTrayIcon()
    {
      // The icon is shown while the window is hidden and removed while it is visible, so there is
      // always exactly one way back to the app.
      ShowTrayIcon(!this.IsVisible);
    }

    private void ShowTrayIcon(bool show)
    {
      if (notifyIcon != null)
        notifyIcon.Visible = show;
    }

    #endregion

    #region Controle de login/sessão

    /// <summary>
    /// Online and NotAuthorized fall through to enable the chat button and load the help page. Any other
    /// status disables chat, shows the offline image and returns early, so the help page is not
    /// loaded. A blank or whitespace username shows "Modo Offline"; otherwise it shows
    /// "&lt;name&gt; desconectado".
    /// </summary>
    private void UpdateLoginState(HTTPClient.RealtimeConnectionStatus Status)
    {
      switch (Status)
      {
        case HTTPClient.RealtimeConnectionStatus.Online:
          {
            loginButton.Visibility = System.Windows.Visibility.Collapsed;
            logoutButton.Visibility = System.Windows.Visibility.Visible;
            // Shows the name stored in the AppDomain slot "Username"; the offline branch reads the
            // same slot.
            LoggedUser.Content = AppDomain.CurrentDomain.GetData("Username");

            BitmapImage bi = new BitmapImage(new Uri("Resources/Icons/16x16/EnterpriseCad16.png", UriKind.Relative));
            LoginStateImage.Source = bi;
            notifyIcon.Icon = Properties.Resources.dc;
          }
          break;

        case HTTPClient.RealtimeConnectionStatus.NotAuthorized:
          {
            loginButton.Visibility = System.Windows.Visibility.Visible;
            logoutButton.Visibility = System.Windows.Visibility.Collapsed;
            LoginStateImage.Source = null;
            LoggedUser.Content = "";
            notifyIcon.Icon = Properties.Resources.dcOFFLINE;
          }
          break;

        default:
          {
            chatButton.IsEnabled = false;
            loginButton.Visibility = System.Windows.Visibility.Collapsed;
            logoutButton.Visibility = System.Windows.Visibility.Visible;

            object username = AppDomain.CurrentDomain.GetData("Username");
            string name = "";
            if (username != null)
              name = username.ToString();

            if (name.Trim() == "")
              LoggedUser.Content = "Modo Offline";
            else
              LoggedUser.Content = name + " desconectado";


            notifyIcon.Icon = Properties.Resources.dcOFFLINE;

            BitmapImage bi = new BitmapImage(new Uri("Resources/Icons/16x16/offline.png", UriKind.Relative));
            LoginStateImage.Source = bi;

            return;
          }
      }
      // Chat is enabled only when no ChatControl tab is open, matching chatButton_Click, which
      // disables the button until its tab closes.
      chatButton.IsEnabled = !ContentGroup.Items.OfType<DockWindow>().Any(dw => dw.Content is ChatControl);
      HelpFrame.Navigate(new Uri("http://help.datacenter.example/help/default.htm"));
    }

    /// <summary>
    /// Work is queued on the UI dispatcher because it updates controls and can open the modal login
    /// dialog. NotAuthorized logs out, drops all daemon clients and forces a new login. Online drops the
    /// clients that were served offline.
    /// </summary>
    private void HTTPClient_OnStatusChange(HTTPClient.RealtimeConnectionStatus Status, HttpStatusCode HttpStatus, string Message)
    {
      Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
        {
          UpdateLoginState(Status);

          switch (Status)
          {
            case HTTPClient.RealtimeConnectionStatus.NotAuthorized:
              // A rejected session logs out and drops every daemon client, then shows the login
              // dialog in forced mode; cancelling that dialog shuts down the app.
              LogProvider.Add(LogProvider.LogEntryType.Error, "Usuário não autorizado, conexão terminada.");
              HTTPClient.Logout();
              HTTPDaemon.DisconnectClients();
              ShowLogin(true);
              break;

            case HTTPClient.RealtimeConnectionStatus.Offline:
              Disconnected = true;
              LogProvider.Add(LogProvider.LogEntryType.Error, "Usuário desconectado, tentando reestabelecer conexão.");
              break;
            case HTTPClient.RealtimeConnectionStatus.Online:
              if (Disconnected)
              {
                Disconnected = false;
                LogProvider.Add(LogProvider.LogEntryType.Success, "Conexão reestabelecida.");
              }
              // Runs on every Online event, not only after a reconnection.
              HTTPDaemon.DisconnectOfflineClients();
              break;
            default:
              // Ends only the queued lambda; UpdateLoginState has already run for this status.
              return;
          }
        }));
    }

    /// <summary>
    /// The network logout runs on the thread pool so the UI does not block. The UI switches to
    /// NotAuthorized at once, before the logout has finished.
    /// </summary>
    private void DoLogout()
    {
      ThreadPool.QueueUserWorkItem(delegate(object dummy)
      {
        HTTPClient.Logout();
        HTTPDaemon.DisconnectClients();
        LogProvider.Add(LogProvider.LogEntryType.Success, "Logout efetuado.");
      });
      UpdateLoginState(HTTPClient.RealtimeConnectionStatus.NotAuthorized);
    }

    private void ShowLogin(bool force)
    {
      // Disabled up front; UpdateLoginState re-enables it for Online, while the offline path
      // leaves it off.
      chatButton.IsEnabled = false;
      LoginWindow w = new LoginWindow();
      w.force = force;

      // A null dialog result counts as not logged in. OfflineMode is checked first, so choosing
      // offline keeps the app running even when logged is false.
      logged = w.ShowDialog() ?? false;
      if (w.OfflineMode)
        UpdateLoginState(Vellanex.Lib.Delivery.HTTP.Client.HTTPClient.RealtimeConnectionStatus.Offline);
      else if (logged)
        UpdateLoginState(Vellanex.Lib.Delivery.HTTP.Client.HTTPClient.RealtimeConnectionStatus.Online);
      else
        App.Current.Shutdown(0);
    }

    #endregion

    private void ShowPreferences()
    {
      // SetupCoreConfig runs whatever the dialog returns, reloading all four values from settings.
      PreferencesWindow w = new PreferencesWindow();
      w.ShowDialog();
      SetupCoreConfig();
    }

    private void ShowAbout()
    {
      AdvWindow w = new AdvWindow();
      AboutControl ac = new AboutControl();
      w.Title = "Sobre o " + Properties.Settings.Default.PROGID;
      w.Content = ac;
      w.ResizeMode = ResizeMode.NoResize;
      w.ShowInTaskbar = false;
      w.WindowStyle = WindowStyle.SingleBorderWindow;
      w.Width = 450;
      w.Height = 160;
      w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      w.ShowDialog();
    }

    #region Eventos do aplicativo/menu

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
      // The daemon is started before the login dialog, so local clients can connect while login is
      // pending.
      HTTPDaemon.Run();

      // Minimizing goes through OnStateChanged, which hides the window and shows only the tray
      // icon during login.
      this.WindowState = WindowState.Minimized;

      // Queued at Input priority so the modal login opens after Loaded has returned. The window is
      // disabled while it is open, and finally re-enables it even if ShowLogin throws.
      Dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(delegate
      {
        IsEnabled = false;
        try
        {
          ShowLogin(false);
        }
        finally
        {
          IsEnabled = true;
        }
      }));
    }

    private void Application_Exit(object sender, ExitEventArgs e)
    {
      // Logs out on this thread: DoLogout would only queue it, and the process ends first.
      HTTPClient.Logout();
      HTTPDaemon.DisconnectClients();

      ShowTrayIcon(false);
      if (notifyIcon != null)
      {
        notifyIcon.Dispose();
        notifyIcon = null;
      }

      // Saved here so the constructor can restore the help pane's auto-hide state on the next
      // start.
      Properties.Settings.Default.HelpAutoHide = HelpWindow.IsAutoHide;
      Properties.Settings.Default.Save();
    }


    private void loginButton_Click(object sender, RoutedEventArgs e)
    {
      ShowLogin(false);
    }

    private void logoutButton_Click(object sender, RoutedEventArgs e)
    {
      // DoLogout already switches the UI to NotAuthorized; the forced login then means that
      // cancelling shuts down the app.
      DoLogout();
      ShowLogin(true);
    }

    private void sairButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void prefsButton_Click(object sender, RoutedEventArgs e)
    {
      ShowPreferences();
    }

    private void sobreButton_Click(object sender, RoutedEventArgs e)
    {
      ShowAbout();
    }

    private void SetupDockWindow(DockWindow dw)
    {
      // Shared setup for every tab: docked only in ContentGroup with no auto-hide or float, and
      // selected at once. Callers change CanClose or CanFloat afterwards.
      dw.CanClose = true;
      dw.CanDockBottom = false;
      dw.CanDockLeft = false;
      dw.CanDockRight = false;
      dw.CanDockTop = false;
      dw.CanAutoHide = false;
      dw.CanFloat = false;
      dw.Background = new SolidColorBrush(Colors.AliceBlue);
      ContentGroup.Items.Add(dw);
      ContentGroup.SelectedItem = dw;
    }

    private void chatButton_Click(object sender, RoutedEventArgs e)
    {
      DockWindow dw = new DockWindow();
      dw.Header = "Central de Suporte";
      // Re-enables the button when this tab closes, so only one chat tab can be open at a time.
      dw.Closed += new RoutedEventHandler((s, args) =>
      {
        chatButton.IsEnabled = true;
      });
      dw.Content = new ChatControl();
      chatButton.IsEnabled = false;

      SetupDockWindow(dw);
      // Must follow SetupDockWindow, which sets CanFloat to false; only the chat tab can float.
      dw.CanFloat = true;
    }

    private void cacheButton_Click(object sender, RoutedEventArgs e)
    {
      DockWindow dw = new DockWindow();
      dw.Header = "Gerenciador de Cache";
      // Same one-tab-at-a-time rule as chat, but the cache tab stays docked.
      dw.Closed += new RoutedEventHandler((s, args) =>
      {
        cacheButton.IsEnabled = true;
      });
      dw.Content = new CacheControl();
      cacheButton.IsEnabled = false;

      SetupDockWindow(dw);
    }

    #endregion


    private void RibbonWindow_Closing(object sender, CancelEventArgs e)
    {
      // When not logged in, the close goes ahead without a prompt. When logged in, "Yes" or
      // BypassCloseDialog shuts down the app explicitly, and anything else cancels the close.
      if (logged)
      {
        if (BypassCloseDialog || System.Windows.MessageBox.Show("Deseja encerrar a aplicação?", Properties.Settings.Default.PROGID, MessageBoxButton.YesNo).Equals(MessageBoxResult.Yes))
          App.Current.Shutdown(0);
        else
          e.Cancel = true;
      }
    }
  }
}

using System; using System.Collections.Generic; using System.Linq; using System.Windows; using System.Windows.Threading;
using SingleInstance;
using System.Net;
using System.Windows.Interop;
namespace Vellanex.Dallarel {
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application {
    private void App_Startup(object sender, StartupEventArgs args) {
      this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

      // The default limit for client applications is 2 concurrent connections per host. Raising it
      // keeps parallel requests to one server from queuing.
      ServicePointManager.DefaultConnectionLimit = 512;

      if (SingleApplication.Run()) {
        // The update dialogs come before the main window: closing them must not end the
        // application. An update whose installer was started has asked it to shut down, and then
        // start-up stops here.
        this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        if (Checker.UpdatePending() || Vellanex.Dallarel.MainWindow.BypassCloseDialog)
          return;
        this.ShutdownMode = ShutdownMode.OnLastWindowClose;
        AppDomain.CurrentDomain.SetData("Logged", false);
        var appwindow = new Vellanex.Dallarel.MainWindow();

        this.MainWindow = appwindow;
        appwindow.Show();
      } else {
        App.Current.Shutdown(0);
      }
    }

    /// <summary>
    /// Messages are joined innermost first and outermost last; the stack trace shown is the
    /// innermost one. Handled is left false, so the exception still propagates afterwards.
    /// </summary>
    void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
      if (BrowserInteropHelper.IsBrowserHosted)   // if our app is running inside the browser
        throw e.Exception;   // rethrow the exception
      else {
        Exception E = e.Exception;
        string texto = E.Message;
        while (E.InnerException != null) {
          E = E.InnerException;
          texto = E.Message + "\r\n\r\n" + texto;
        }
        MessageBox.Show(texto + Environment.NewLine + E.StackTrace);
      }
    }
  }
}

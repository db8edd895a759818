using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using Timezones;
using Vellanex.Dallarel;
using Vellanex.Lib.Delivery.HTTP.Client;

namespace Example
{
    /// <summary>
    /// Starts the data center as the main window does, without the window:
    ///   Example.exe USER PASSWORD ZONES_URL [TIMEZONE]   logs in to the delivery server (TZDELIVERY)
    ///   Example.exe offline                              works from the cache alone
    /// TIMEZONE overrides the computer's time zone, as the preferences do. Enter ends it.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            LogProvider.LogEntries.CollectionChanged += PrintEntries;
            try
            {
                Start(args);
            }
            finally
            {
                // Mono aborts the daemon's thread at exit, which it would log.
                LogProvider.LogEntries.CollectionChanged -= PrintEntries;
            }
        }

        private static void PrintEntries(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (LogProvider.LogEntry entry in e.NewItems)
                Console.WriteLine("{0:HH:mm:ss} {1}: {2}", entry.Time, entry.Type, entry.Text);
        }

        private static void Start(string[] args)
        {
            // The settings' defaults, and the data folder with its CACHE and LOG folders.
            Config.Datafolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine("Vellanex", Path.Combine("Dallarel", "TZDataCenter")));
            Directory.CreateDirectory(Path.Combine(Config.Datafolder, "CACHE"));
            Directory.CreateDirectory(Path.Combine(Config.Datafolder, "LOG"));
            if (args.Length > 3)
            {
                Config.CustomTimezone = args[3];
                Config.CustomTimezoneEnabled = true;
                HTTPClient.TimezoneKey = Config.CustomTimezone;
            }

            HTTPClient.OnStatusChange += delegate(HTTPClient.RealtimeConnectionStatus status, HttpStatusCode httpStatus, string message)
            {
                if (status == HTTPClient.RealtimeConnectionStatus.Online)
                {
                    HTTPDaemon.DisconnectOfflineClients();
                }
                else if (status == HTTPClient.RealtimeConnectionStatus.NotAuthorized)
                {
                    LogProvider.Add(LogProvider.LogEntryType.Error, "Usuário não autorizado, conexão terminada.");
                    HTTPClient.Logout();
                    HTTPDaemon.DisconnectClients();
                }
            };

            HTTPDaemon.Run();

            if (args.Length > 0 && args[0] == "offline")
            {
                AppDomain.CurrentDomain.SetData("Username", "");
                AppDomain.CurrentDomain.SetData("Logged", true);
                LogProvider.Add(LogProvider.LogEntryType.INFO, "Modo Offline ativado.");
                HTTPClient.Logout();
            }
            else if (args.Length < 3)
            {
                Console.WriteLine("Uso: Example.exe USUARIO SENHA URL_DOS_FUSOS [FUSO] | Example.exe offline");
                return;
            }
            else
            {
                TimezoneCache.Initialize(args[2], HTTPClient.Proxy);
                string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                if (!HTTPClient.Login(args[0], args[1], "", version) || !HTTPClient.StartRealtime())
                {
                    Console.WriteLine("Falha no login: " + HTTPClient.LastErrorMessage);
                    return;
                }
                AppDomain.CurrentDomain.SetData("Username", args[0]);
                AppDomain.CurrentDomain.SetData("Password", args[1]);
                AppDomain.CurrentDomain.SetData("Logged", true);
                LogProvider.Add(LogProvider.LogEntryType.INFO, "Usuário " + args[0] + " entrou no sistema.");
            }

            Console.WriteLine("Data Center na porta {0}. Enter termina.", Config.HTTPPort);
            Console.ReadLine();
            HTTPClient.Logout();
            HTTPDaemon.DisconnectClients();
        }
    }
}

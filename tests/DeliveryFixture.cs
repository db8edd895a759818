using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Timezones;
using Vellanex.Dallarel;
using Vellanex.Lib.Delivery.HTTP.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The delivery server stand-in on a free loopback port, reached through TZDELIVERY, and the
    /// data center's HTTP daemon on another.
    /// HTTPClient and HTTPDaemon are static: one of each per test run.
    /// </summary>
    public class DeliveryFixture : IDisposable
    {
        public const string Zone = "E. South America Standard Time";
        public readonly DeliveryServer.Server Server;
        public readonly string Url;

        public DeliveryFixture()
        {
            ServicePointManager.DefaultConnectionLimit = 64;
            int port = FreePort();
            Url = "http://127.0.0.1:" + port;
            Server = new DeliveryServer.Server(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Server.ReplayDelay = 20;
            Server.Start();
            Environment.SetEnvironmentVariable("TZDELIVERY", Url);
            HTTPClient.TimezoneKey = Zone;
            TimezoneCache.Initialize(Url + "/tz/files/timezones.xml", null);

            Config.HTTPPort = FreePort();
            HTTPDaemon.Run();
            AppDomain.CurrentDomain.SetData("Logged", true);
        }

        public string DataCenter
        {
            get { return "http://127.0.0.1:" + Config.HTTPPort; }
        }

        /// <summary>Logs HTTPClient in to the delivery server, as the login dialog does.</summary>
        public void LogIn(string user = "demo")
        {
            Assert.True(HTTPClient.Login(user, user, "", "1.0"), HTTPClient.LastErrorMessage);
        }

        /// <summary>Starts the realtime thread once that of an earlier test has ended.</summary>
        public static void StartRealtime()
        {
            for (int i = 0; i < 100 && !HTTPClient.StartRealtime(); i++)
                System.Threading.Thread.Sleep(50);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            HTTPClient.StopRealtime();
            Server.Stop();
        }
    }

    [CollectionDefinition("Delivery")]
    public class DeliveryCollection : ICollectionFixture<DeliveryFixture>
    {
    }
}

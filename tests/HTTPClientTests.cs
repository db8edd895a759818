using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Timezones;
using Vellanex.Lib.Delivery.HTTP.Client;
using Xunit;

namespace Tests
{
    [Collection("Delivery")]
    public class HTTPClientTests
    {
        private readonly DeliveryFixture fixture;

        public HTTPClientTests(DeliveryFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>A proxy that this machine's addresses go through too, unlike WebProxy's.</summary>
        private class ProxyOfEveryAddress : IWebProxy
        {
            public Uri Address;
            public ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) { return Address; }
            public bool IsBypassed(Uri host) { return false; }
        }

        [Fact]
        public void Login_takes_the_session_id_or_the_servers_user_message()
        {
            Assert.False(HTTPClient.Login("demo", "errada", "", "1.0"));
            Assert.Equal("", HTTPClient.Id);
            Assert.Equal(HttpStatusCode.Unauthorized, HTTPClient.LastStatusCode);
            Assert.Equal(" Usuário ou senha inválidos.", HTTPClient.LastErrorMessage);

            fixture.LogIn();
            Assert.NotEqual("", HTTPClient.Id);
            Assert.Equal("", HTTPClient.LastErrorMessage);

            // The login goes through the proxy, as every other call does.
            HTTPClient.Proxy = new ProxyOfEveryAddress { Address = new Uri("http://127.0.0.1:" + DeliveryFixture.FreePort()) };
            try
            {
                Assert.False(HTTPClient.Login("demo", "demo", "", "1.0"));
            }
            finally
            {
                HTTPClient.Proxy = null;
            }
        }

        [Fact]
        public void Logout_ends_the_session_at_the_server()
        {
            fixture.LogIn();
            Assert.True(HTTPClient.Logout());

            Assert.Empty(HTTPClient.Lookup(""));
            Assert.Equal(" Sessão inválida ou expirada.", HTTPClient.LastErrorMessage);
        }

        [Fact]
        public void GetAdjusts_reads_the_adjusts_of_a_plain_answer()
        {
            fixture.LogIn();
            HTTPClient.Adjust[] adjusts = HTTPClient.GetAdjusts("PETR4");

            Assert.Equal(2, adjusts.Length);
            Assert.Equal(new DateTime(2008, 4, 28), adjusts[0].Date);
            Assert.Equal("DESDOBRAMENTO", adjusts[0].Event);
            Assert.Equal(2m, adjusts[0].VolumeFactor);
            Assert.Equal(0.5m, adjusts[0].FinancialFactor);
        }

        [Fact]
        public void Realtime_streams_the_registered_symbols_again_after_a_cut_until_the_logout()
        {
            List<HTTPClient.Tick> ticks = new List<HTTPClient.Tick>();
            List<HTTPClient.Minibook> books = new List<HTTPClient.Minibook>();
            List<HTTPClient.RealtimeConnectionStatus> statuses = new List<HTTPClient.RealtimeConnectionStatus>();
            HTTPClient.TickDelegate onTick = t => { lock (ticks) ticks.Add(t); };
            HTTPClient.MinibookDelegate onMinibook = m => { lock (books) books.Add(m); };
            HTTPClient.RealtimeStatusChangeDelegate onStatus = (s, h, m) => { lock (statuses) statuses.Add(s); };
            Func<int> timeStamps = () => { lock (ticks) return ticks.Count(t => t.Type == HTTPClient.TickType.TimeStamp); };
            int cut = 0;
            HTTPClient.OnTick += onTick;
            HTTPClient.OnMinibook += onMinibook;
            HTTPClient.OnStatusChange += onStatus;
            try
            {
                fixture.LogIn();
                HTTPClient.RegisterOrder("DOLFUT");
                HTTPClient.RegisterMinibook("DOLFUT");
                DeliveryFixture.StartRealtime();
                for (int i = 0; i < 200 && !(books.Count > 0 && timeStamps() > 0); i++)
                    Thread.Sleep(20);

                // The stream is cut and opened again for the same session.
                HTTPClient.StopRealtime();
                DeliveryFixture.StartRealtime();
                cut = timeStamps();
                for (int i = 0; i < 200 && timeStamps() < cut + 3; i++)
                    Thread.Sleep(20);

                // The server ends the stream of a session logged out elsewhere: it is opened
                // again for the session that replaced it.
                string first = HTTPClient.Id;
                fixture.LogIn();
                using (WebClient client = new WebClient())
                    client.DownloadString(fixture.Url + "/Logout?id=" + first);
                for (int i = 0; i < 200 && statuses.Count < 3; i++)
                    Thread.Sleep(20);

                HTTPClient.Logout();
                Thread.Sleep(500);
            }
            finally
            {
                HTTPClient.OnTick -= onTick;
                HTTPClient.OnMinibook -= onMinibook;
                HTTPClient.OnStatusChange -= onStatus;
                HTTPClient.UnregisterOrder("DOLFUT");
                HTTPClient.UnregisterMinibook("DOLFUT");
            }

            Assert.Equal(new[] { HTTPClient.RealtimeConnectionStatus.Online, HTTPClient.RealtimeConnectionStatus.Online, HTTPClient.RealtimeConnectionStatus.Online }, statuses.ToArray());
            Assert.True(timeStamps() >= cut + 3);
            Assert.False(HTTPClient.IsRunning);

            HTTPClient.Tick tick = ticks.First(t => t.Type == HTTPClient.TickType.FullTick);
            Assert.Equal("DOLFUT", tick.Stock);
            Assert.Equal(new DateTime(2008, 2, 28, 10, 0, 4), tick.Timestamp);
            Assert.Equal(1686.5f, tick.Last);
            Assert.Equal(45210UL, tick.TotalVolume);
            Assert.Equal(411u, tick.OrderNumber);

            HTTPClient.Minibook book = books.First();
            Assert.Equal("DOLFUT", book.Stock);
            Assert.Equal(HTTPClient.MinibookType.FullMinibook, book.Type);
            HTTPClient.MinibookItem item = Assert.Single(book.Items);
            Assert.Equal(1687f, item.BestAskPrice);
            Assert.Equal(6u, item.NumberOfAsks);
            Assert.Equal(25UL, item.TotalQuantityBids);
        }

        [Fact]
        public void Time_zones_load_save_fall_back_and_convert_every_parsed_date()
        {
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Vellanex", "Vellanex.Lib.Delivery.HTTP.Client", "Timezones.xml"));
            TimezoneCache.Initialize(fixture.Url + "/tz/files/timezones.xml", null);
            Assert.Equal(TimeSpan.FromHours(2), TimezoneCache.GetOffset("UTC", new DateTime(2008, 1, 10)));
            Assert.Equal(TimeSpan.FromHours(3), TimezoneCache.GetOffset("UTC", new DateTime(2008, 3, 1)));
            Assert.Equal(new DateTime(2008, 3, 1, 13, 0, 0), TimezoneCache.ToLocal("UTC", new DateTime(2008, 3, 1, 10, 0, 0)));

            TimezoneCache.ZoneOffsets = null;
            TimezoneCache.Initialize(fixture.Url + "/tz/files/nenhum.xml", null);
            Assert.Equal(3, TimezoneCache.ZoneOffsets.Count);

            fixture.LogIn();
            HTTPClient.TimezoneKey = "UTC";
            try
            {
                Assert.Equal(new DateTime(2008, 1, 2, 2, 0, 0), HTTPClient.GetHistory("PETR4", new DateTime(2008, 1, 2), new DateTime(2008, 1, 2), 1440, 0, true)[0].Date);
                Assert.Equal(new DateTime(2008, 4, 28, 3, 0, 0), HTTPClient.GetAdjusts("PETR4")[0].Date);
            }
            finally
            {
                HTTPClient.TimezoneKey = DeliveryFixture.Zone;
            }
        }

        [Fact]
        public void A_server_that_cannot_be_reached_or_refuses_gives_empty_answers_and_its_error()
        {
            fixture.LogIn();
            HTTPClient.URLchace = "http://127.0.0.1:" + DeliveryFixture.FreePort();
            Assert.Empty(HTTPClient.GetHistory("PETR4", new DateTime(2008, 1, 1), new DateTime(2008, 2, 28), 1440, 0, true));
            Assert.Equal(HttpStatusCode.Unused, HTTPClient.LastStatusCode);
            Assert.NotEqual("", HTTPClient.LastErrorMessage);

            // A refusal with no text.
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(HTTPClient.URLchace + "/");
            listener.Start();
            listener.BeginGetContext(r =>
            {
                HttpListenerResponse response = listener.EndGetContext(r).Response;
                response.StatusCode = 401;
                response.Close();
            }, null);
            try
            {
                Assert.Empty(HTTPClient.Lookup(""));
                Assert.Equal(HttpStatusCode.Unauthorized, HTTPClient.LastStatusCode);
                Assert.Equal("Dados inválidos", HTTPClient.LastErrorMessage);
            }
            finally
            {
                listener.Close();
            }
        }
    }
}

using System;
using System.Collections.Generic;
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
        public void GetHistory_reads_the_bars_of_a_gzipped_answer()
        {
            fixture.LogIn();
            HTTPClient.Bar[] bars = HTTPClient.GetHistory("PETR4", new DateTime(2008, 1, 1), new DateTime(2008, 2, 28), 1440, 0, true);

            Assert.Equal(40, bars.Length);
            Assert.Equal(new DateTime(2008, 1, 2), bars[0].Date);
            Assert.Equal(new DateTime(2008, 2, 28), bars[39].Date);
            Assert.Equal(84.09m, bars[0].Open);
            Assert.Equal(83.79m, bars[0].Close);
            Assert.Equal(11745328L, bars[0].Volume);
            Assert.Equal(985902832.32m, bars[0].FinVolume);
            Assert.Equal(19332L, bars[0].Trades);
            Assert.Equal("PETR4", bars[0].Stock);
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
        public void Lookup_reads_the_symbols_matching_the_pattern()
        {
            fixture.LogIn();
            Assert.Equal(5, HTTPClient.Lookup("").Length);

            HTTPClient.StockInfo dolar = Assert.Single(HTTPClient.Lookup("dolar"));
            Assert.Equal("DOLFUT", dolar.Stock);
            Assert.Equal("DOLAR FUTURO", dolar.Name);
            Assert.Equal("FUTURE", dolar.Type);
            Assert.True(dolar.DividePerThousand);
            Assert.Equal("FUTUROS", dolar.Group);
            Assert.Equal("BMF", dolar.Market);
            Assert.Equal("Vellanex", dolar.Provider);
        }

        [Fact]
        public void Register_answers_realtime_or_delay_by_the_users_access()
        {
            fixture.LogIn();
            Assert.Equal(HTTPClient.RegisterStatus.Realtime, HTTPClient.RegisterOrder("PETR4,IBOV"));
            Assert.Equal(HTTPClient.RegisterStatus.Realtime, HTTPClient.RegisterMinibook("PETR4@2"));
            Assert.True(HTTPClient.UnregisterOrder("PETR4,IBOV"));
            Assert.True(HTTPClient.UnregisterMinibook("PETR4"));

            fixture.LogIn("atrasado");
            Assert.Equal(HTTPClient.RegisterStatus.Delay, HTTPClient.RegisterOrder("PETR4"));
            HTTPClient.UnregisterOrder("PETR4");
        }

        [Fact]
        public void Register_without_a_session_fails_before_asking_the_server()
        {
            HTTPClient.Id = "";
            Assert.Equal(HTTPClient.RegisterStatus.Fail, HTTPClient.RegisterOrder("PETR4"));
            Assert.Equal(HTTPClient.RegisterStatus.Fail, HTTPClient.RegisterMinibook(""));
            Assert.False(HTTPClient.UnregisterOrder("PETR4"));
        }

        [Fact]
        public void Realtime_streams_the_registered_symbols_until_the_session_is_closed()
        {
            List<HTTPClient.Tick> ticks = new List<HTTPClient.Tick>();
            List<HTTPClient.Minibook> books = new List<HTTPClient.Minibook>();
            List<HTTPClient.RealtimeConnectionStatus> statuses = new List<HTTPClient.RealtimeConnectionStatus>();
            HTTPClient.TickDelegate onTick = t => { lock (ticks) ticks.Add(t); };
            HTTPClient.MinibookDelegate onMinibook = m => { lock (books) books.Add(m); };
            HTTPClient.RealtimeStatusChangeDelegate onStatus = (s, h, m) => { lock (statuses) statuses.Add(s); };
            HTTPClient.OnTick += onTick;
            HTTPClient.OnMinibook += onMinibook;
            HTTPClient.OnStatusChange += onStatus;
            try
            {
                fixture.LogIn();
                HTTPClient.RegisterOrder("DOLFUT");
                HTTPClient.RegisterMinibook("DOLFUT");
                DeliveryFixture.StartRealtime();
                for (int i = 0; i < 200 && !(books.Count > 0 && ticks.Any(t => t.Type == HTTPClient.TickType.TimeStamp)); i++)
                    Thread.Sleep(20);

                new WebClient().DownloadString(fixture.Url + "/Logout?id=" + HTTPClient.Id);
                for (int i = 0; i < 200 && !statuses.Contains(HTTPClient.RealtimeConnectionStatus.NotAuthorized); i++)
                    Thread.Sleep(20);
            }
            finally
            {
                HTTPClient.OnTick -= onTick;
                HTTPClient.OnMinibook -= onMinibook;
                HTTPClient.OnStatusChange -= onStatus;
                HTTPClient.UnregisterOrder("DOLFUT");
                HTTPClient.UnregisterMinibook("DOLFUT");
            }

            Assert.Equal(HTTPClient.RealtimeConnectionStatus.Online, statuses.First());
            Assert.Equal(HTTPClient.RealtimeConnectionStatus.NotAuthorized, statuses.Last());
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
        public void A_server_that_cannot_be_reached_gives_empty_answers_and_its_error()
        {
            fixture.LogIn();
            HTTPClient.URLchace = "http://127.0.0.1:" + DeliveryFixture.FreePort();
            Assert.Empty(HTTPClient.GetHistory("PETR4", new DateTime(2008, 1, 1), new DateTime(2008, 2, 28), 1440, 0, true));
            Assert.Equal(HttpStatusCode.Unused, HTTPClient.LastStatusCode);
            Assert.NotEqual("", HTTPClient.LastErrorMessage);
        }
    }
}

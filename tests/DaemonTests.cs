using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using HistoryCaching;
using Vellanex.Dallarel;
using Vellanex.Lib.Delivery.HTTP.Client;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The data center's commands through HTTPDaemon, called as ClienteVellanex calls them, with
    /// HTTPClient logged in to the delivery server as the login dialog leaves it.
    /// </summary>
    [Collection("Delivery")]
    public class DaemonTests : IDisposable
    {
        private readonly DeliveryFixture fixture;

        /// <summary>Each test keeps its history cache in a data folder of its own.</summary>
        public DaemonTests(DeliveryFixture fixture)
        {
            this.fixture = fixture;
            fixture.LogIn();
            Config.Datafolder = Path.Combine(Path.GetTempPath(), "tzdc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Config.Datafolder, "CACHE"));
        }

        public void Dispose()
        {
            Directory.Delete(Config.Datafolder, true);
        }

        private string Get(string command)
        {
            using (WebClient client = new WebClient())
                return client.DownloadString(fixture.DataCenter + "/" + command);
        }

        private string Login()
        {
            return Get("login?product=guid&version=1.0.0.0&description=Testes");
        }

        private string[] History(string id, string from, string to, int maxbars = 0)
        {
            return Get("gethistory?id=" + id + "&symbol=PETR4&from=" + from + "&to=" + to + "&size=1440&maxbars=" + maxbars).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static HttpStatusCode StatusOf(Action call, out string text)
        {
            WebException error = Assert.Throws<WebException>(call);
            HttpWebResponse response = (HttpWebResponse)error.Response;
            text = new StreamReader(response.GetResponseStream()).ReadToEnd();
            return response.StatusCode;
        }

        private StreamReader OpenStream(string id)
        {
            return new StreamReader(new TimedOutWebClient().OpenRead(fixture.DataCenter + "/getrealtime?id=" + id));
        }

        /// <summary>
        /// The stream's lines until done holds or the stream ends (a last null line), read for five
        /// seconds at the most: the data center's keep-alive lines never let a read time out.
        /// </summary>
        private static List<string> ReadUntil(StreamReader stream, Func<List<string>, bool> done)
        {
            List<string> lines = new List<string>();
            Task.Run(() =>
            {
                string line = "";
                while (line != null && !done(lines))
                {
                    line = stream.ReadLine();
                    lock (lines)
                        lines.Add(line);
                }
            }).Wait(TimeSpan.FromSeconds(5));
            lock (lines)
                return new List<string>(lines);
        }

        private static bool Has(List<string> lines, string prefix, int count = 1)
        {
            return lines.Count(l => l.StartsWith(prefix)) >= count;
        }

        [Fact]
        public void Logout_and_logoff_end_the_session()
        {
            string id = Login();
            Assert.Equal("OK", Get("logout?id=" + id));

            string text;
            Assert.Equal(HttpStatusCode.Unauthorized, StatusOf(() => Get("getsymbols?id=" + id + "&pattern="), out text));
            Assert.StartsWith("User message:", text);
            Assert.Equal("OK", Get("logoff?id=" + Login()));
        }

        [Fact]
        public void Getsymbols_lists_the_delivery_servers_symbols()
        {
            string id = Login();
            string[] lines = Get("getsymbols?id=" + id + "&pattern=PETR").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Get("logout?id=" + id);

            Assert.Equal(new[] { "PETR4;PETROBRAS PN;STOCK;False;BOVESPA;BOVESPA;Vellanex" }, lines);
        }

        [Fact]
        public void Gethistory_answers_the_bars_and_keeps_them_in_the_cache()
        {
            string id = Login();
            string[] lines = History(id, "2008-01-01", "2008-02-28");
            Get("logout?id=" + id);

            Assert.Equal(40, lines.Length);
            Assert.Equal("02/01/2008 00:00:00;84,09;84,92;83,67;83,79;11745328;985902832,32;19332;", lines[0]);
            Assert.StartsWith("28/02/2008 00:00:00;", lines[39]);
            Assert.True(File.Exists(Path.Combine(Config.Datafolder, "CACHE", "petr4-1440.tzdb")));
        }

        [Fact]
        public void Gethistory_fetches_the_older_bars_the_cache_lacks_and_refreshes_only_its_newest()
        {
            string id = Login();
            History(id, "2008-02-01", "2008-02-28");
            CacheProvider cache = new CacheProvider(Path.Combine(Config.Datafolder, "CACHE"));
            List<HTTPClient.Bar> cached = cache.Load("PETR4", "1440", false);
            cached.ForEach(b => b.Close = 1m);
            cache.Merge(cached, new List<HTTPClient.Bar>(), new List<HTTPClient.Bar>(), "PETR4", "1440", false);

            string[] closes = History(id, "2008-01-01", "2008-02-28").Select(l => l.Split(';')[4]).ToArray();
            Get("logout?id=" + id);

            Assert.Equal(40, closes.Length);
            Assert.Equal("83,79", closes[0]);
            Assert.Equal(new[] { "1", "78,31", "77,27" }, closes.Skip(37));
            List<HTTPClient.Bar> saved = cache.Load("PETR4", "1440", false);
            Assert.Equal(40, saved.Count);
            Assert.Equal(new DateTime(2008, 1, 2), saved.Last().Date);
        }

        [Fact]
        public void Subscriptions_end_with_their_removal_and_answer_the_users_access()
        {
            DeliveryFixture.StartRealtime();
            string id = Login();
            string other = Login();
            Get("rt_order_symb?id=" + other + "&symbol=INDFUT");
            Get("rt_mini_symb?id=" + other + "&symbol=INDFUT");
            Assert.Equal("RT OK", Get("rt_order_symb?id=" + id + "&symbol=PETR4,INDFUT"));
            Assert.Equal("RT MINIBOOK OK", Get("rt_mini_symb?id=" + id + "&symbol=INDFUT@2"));
            Get("rt_order_symb_remove?id=" + id + "&symbol=PETR4,INDFUT");
            Get("rt_mini_symb_remove?id=" + id + "&symbol=INDFUT");
            List<string> lines;
            using (StreamReader stream = OpenStream(id))
                lines = ReadUntil(stream, l => Has(l, "TS=", 2));
            Get("logout?id=" + id);
            Get("logout?id=" + other);
            HTTPClient.StopRealtime();

            Assert.True(Has(lines, "TS=", 2));
            Assert.DoesNotContain(lines, l => l.Contains("INDFUT"));

            fixture.LogIn("atrasado");
            string late = Login();
            Assert.Equal("DL OK", Get("rt_order_symb?id=" + late + "&symbol=PETR4"));
            Get("logout?id=" + late);
        }

        [Fact]
        public void Getrealtime_streams_the_subscribed_trades_and_minibooks()
        {
            DeliveryFixture.StartRealtime();
            string id = Login();
            string other = Login();
            Get("rt_order_symb?id=" + other + "&symbol=PETR4");
            List<string> lines;
            using (StreamReader stream = OpenStream(id))
            {
                Get("rt_order_symb?id=" + id + "&symbol=INDFUT");
                Get("rt_mini_symb?id=" + id + "&symbol=INDFUT");
                lines = ReadUntil(stream, l => Has(l, "FT=INDFUT;") && Has(l, "FM=INDFUT;") && Has(l, "TS=", 2));
            }
            Get("logout?id=" + id);
            Get("logout?id=" + other);
            HTTPClient.StopRealtime();

            Assert.Contains(lines, l => l.StartsWith("FT=INDFUT;2008-02-28;10:00:03;64100;64150;64420;64010;64385;5;120340;321925;") && l.EndsWith(";880;881;"));
            Assert.Contains("FM=INDFUT;A;1=(64390:4:25:64385:2:10);2=(64395:2:8:64380:5:31)", lines);
            Assert.Contains(lines, l => l.StartsWith("TS=2008-02-28;10:00:00"));
            Assert.DoesNotContain(lines, l => l.Contains("PETR4"));
        }

        [Fact]
        public void ClienteVellanex_stops_reading_the_realtime_stream_once_its_session_ends()
        {
            string id = Login();
            ClienteVellanex.UrlTemplates.Realtime_Template = fixture.DataCenter + "/getrealtime?id={0}";
            MethodInfo realtimeLoop = typeof(ClienteVellanex.Parser).Assembly.GetType("ClienteVellanex.Program").GetMethod("RealtimeLoop", BindingFlags.NonPublic | BindingFlags.Static);
            Exception error = null;
            Thread loop = new Thread(p =>
            {
                try { realtimeLoop.Invoke(null, new[] { p }); }
                catch (Exception e) { error = e; }
            }) { IsBackground = true };
            loop.Start(new[] { id });
            Thread.Sleep(1000);
            Get("logout?id=" + id);

            Assert.True(loop.Join(TimeSpan.FromSeconds(5)));
            Assert.Null(error);
        }

        [Fact]
        public void Login_is_refused_while_the_data_center_is_not_logged_in()
        {
            AppDomain.CurrentDomain.SetData("Logged", false);
            string text;
            try
            {
                Assert.Equal(HttpStatusCode.Unauthorized, StatusOf(() => Login(), out text));
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("Logged", true);
            }
            Assert.StartsWith("User message:", text);
        }

        [Fact]
        public void An_offline_session_is_local_and_reads_history_from_the_cache_alone()
        {
            string online = Login();
            History(online, "2008-02-01", "2008-02-29");
            Get("logout?id=" + online);

            string id = HTTPClient.Id;
            HTTPClient.Id = "";
            string local = Login();
            HTTPClient.Id = id;
            Assert.EndsWith(",LOCAL", local);

            string session = local.Split(',')[0];
            string[] cached = History(session, "2008-02-25", "2008-02-28", 2);
            string[] notCached = History(session, "2007-12-01", "2007-12-28");
            Get("logout?id=" + local);

            Assert.Equal(2, cached.Length);
            Assert.StartsWith("27/02/2008", cached[0]);
            Assert.StartsWith("28/02/2008", cached[1]);
            Assert.Empty(notCached);
        }

        [Fact]
        public void DisconnectClients_closes_every_stream_and_ends_every_session()
        {
            string first = Login();
            string second = Login();
            List<string> lines;
            using (StreamReader stream = OpenStream(first))
            {
                HTTPDaemon.DisconnectClients();
                lines = ReadUntil(stream, l => false);
            }

            Assert.Equal(new[] { "SESSION_CLOSED", null }, lines.Where(l => l != ""));
            string text;
            Assert.Equal(HttpStatusCode.Unauthorized, StatusOf(() => Get("getsymbols?id=" + second + "&pattern="), out text));
        }

        [Fact]
        public void DisconnectOfflineClients_ends_only_the_offline_sessions()
        {
            string online = Login();
            string id = HTTPClient.Id;
            HTTPClient.Id = "";
            string local = Login();
            HTTPClient.Id = id;

            HTTPDaemon.DisconnectOfflineClients();

            string text;
            Assert.Equal(HttpStatusCode.Unauthorized, StatusOf(() => Get("getsymbols?id=" + local.Split(',')[0] + "&pattern="), out text));
            Assert.NotEqual("", Get("getsymbols?id=" + online + "&pattern="));
            Get("logout?id=" + online);
        }
    }
}

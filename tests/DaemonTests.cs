using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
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
    public class DaemonTests
    {
        private readonly DeliveryFixture fixture;

        public DaemonTests(DeliveryFixture fixture)
        {
            this.fixture = fixture;
            fixture.LogIn();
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

        [Fact]
        public void Login_opens_a_session()
        {
            string id = Login();
            Assert.Matches("^[0-9a-f]{32}$", id);
            Get("logout?id=" + id);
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
            string[] lines = Get("gethistory?id=" + id + "&symbol=PETR4&from=2008-01-01&to=2008-02-28&size=1440&maxbars=0").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Get("logout?id=" + id);

            Assert.Equal(40, lines.Length);
            Assert.Equal("02/01/2008 00:00:00;84,09;84,92;83,67;83,79;11745328;985902832,32;19332;", lines[0]);
            Assert.StartsWith("28/02/2008 00:00:00;", lines[39]);
            Assert.True(File.Exists(Path.Combine(Config.Datafolder, "CACHE", "petr4-1440.tzdb")));
        }

        [Fact]
        public void Subscriptions_answer_as_the_delivery_server_registers_them()
        {
            string id = Login();
            Assert.Equal("RT OK", Get("rt_order_symb?id=" + id + "&symbol=PETR4,IBOV"));
            Assert.Equal("RT MINIBOOK OK", Get("rt_mini_symb?id=" + id + "&symbol=PETR4@2"));
            Assert.Equal("OK", Get("rt_order_symb_remove?id=" + id + "&symbol=PETR4,IBOV"));
            Assert.Equal("OK", Get("rt_mini_symb_remove?id=" + id + "&symbol=PETR4"));
            Get("logout?id=" + id);
        }

        [Fact]
        public void Getrealtime_streams_the_subscribed_trades_and_minibooks()
        {
            DeliveryFixture.StartRealtime();
            string id = Login();
            List<string> lines = new List<string>();
            using (StreamReader stream = OpenStream(id))
            {
                Get("rt_order_symb?id=" + id + "&symbol=INDFUT");
                Get("rt_mini_symb?id=" + id + "&symbol=INDFUT");
                while (!(lines.Any(l => l.StartsWith("FT=INDFUT;")) && lines.Any(l => l.StartsWith("FM=INDFUT;"))))
                    lines.Add(stream.ReadLine());
            }
            Get("logout?id=" + id);
            HTTPClient.StopRealtime();

            Assert.Contains(lines, l => l.StartsWith("FT=INDFUT;2008-02-28;10:00:03;64100;64150;64420;64010;64385;5;120340;321925;") && l.EndsWith(";880;881;"));
            Assert.Contains("FM=INDFUT;A;1=(64390:4:25:64385:2:10);2=(64395:2:8:64380:5:31)", lines);
            Assert.DoesNotContain(lines, l => l.Contains("PETR4"));
            Assert.Contains(lines, l => l.StartsWith("TS=2008-02-28;10:00:00"));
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
            Get("gethistory?id=" + online + "&symbol=PETR4&from=2008-02-01&to=2008-02-29&size=1440&maxbars=0");
            Get("logout?id=" + online);

            string id = HTTPClient.Id;
            HTTPClient.Id = "";
            string local = Login();
            HTTPClient.Id = id;
            Assert.EndsWith(",LOCAL", local);

            string session = local.Split(',')[0];
            string[] cached = Get("gethistory?id=" + session + "&symbol=PETR4&from=2008-02-25&to=2008-02-28&size=1440&maxbars=2").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string notCached = Get("gethistory?id=" + session + "&symbol=PETR4&from=2007-12-01&to=2007-12-28&size=1440&maxbars=0");
            Get("logout?id=" + local);

            Assert.Equal(2, cached.Length);
            Assert.StartsWith("27/02/2008", cached[0]);
            Assert.StartsWith("28/02/2008", cached[1]);
            Assert.Equal("", notCached);
        }

        [Fact]
        public void DisconnectClients_closes_every_stream_and_ends_every_session()
        {
            string first = Login();
            string second = Login();
            StreamReader stream = OpenStream(first);

            HTTPDaemon.DisconnectClients();

            Assert.EndsWith("SESSION_CLOSED", stream.ReadToEnd().Trim());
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

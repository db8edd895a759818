using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HistoryCaching;
using MarketDataExport;
using Vellanex.Dallarel;
using Vellanex.Lib.Delivery.HTTP.Client;
using Xunit;

namespace Tests
{
    public class RulesTests
    {
        [Fact]
        public void RequestInfo_keeps_no_method_of_a_malformed_request_and_whole_header_values()
        {
            Assert.Null(RequestInfo.Parse("GARBAGE").Method);
            Assert.Equal("127.0.0.1:31008", RequestInfo.Parse("GET /login HTTP/1.1" + Environment.NewLine + "Host: 127.0.0.1:31008").Headers["Host"]);
        }

        private static HTTPClient.Bar Bar(int day, decimal close)
        {
            return new HTTPClient.Bar { Stock = "PETR4", Date = new DateTime(2008, 1, day), Close = close };
        }

        [Fact]
        public void The_cache_merges_the_servers_bars_newest_first_and_crops_them()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cache-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                CacheProvider cache = new CacheProvider(folder);
                List<HTTPClient.Bar> all = cache.Load("PETR4", "1440", true);
                Assert.Empty(all);

                cache.Merge(new List<HTTPClient.Bar> { Bar(2, 1m), Bar(3, 1m) }, new List<HTTPClient.Bar> { Bar(4, 1m) }, all, "PETR4", "1440", true);
                cache.Merge(new List<HTTPClient.Bar>(), new List<HTTPClient.Bar> { Bar(4, 2m), Bar(7, 2m) }, all, "PETR4", "1440", true);

                List<HTTPClient.Bar> loaded = cache.Load("PETR4", "1440", true);
                Assert.True(File.Exists(Path.Combine(folder, "petr4-1440-A.tzdb")));
                Assert.Equal(new[] { 7, 4, 3, 2 }, loaded.Select(b => b.Date.Day));
                Assert.Equal(2m, loaded[1].Close);
                Assert.Empty(cache.Load("PETR4", "1440", false));

                CacheResponse response = cache.GetBoundaries(loaded);
                Assert.Equal(4, response.Bars);
                Assert.Equal(new DateTime(2008, 1, 2), response.Start);
                Assert.Equal(new DateTime(2008, 1, 7), response.End);

                cache.OuterCrop(loaded, new DateTime(2008, 1, 3), new DateTime(2008, 1, 7));
                Assert.Equal(new[] { 4, 3 }, loaded.Select(b => b.Date.Day));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ClienteVellanex_parses_the_lines_MarketDataFormatter_writes()
        {
            HTTPClient.Tick tick = new HTTPClient.Tick { Stock = "PETR4", Timestamp = new DateTime(2008, 2, 28, 10, 0, 1), PreviousClose = 86.5f, Open = 86.6f, High = 87.1f, Low = 86.2f, Last = 86.95f, TradeVolume = 100, TotalVolume = 1543200, TradeFinancialVolume = 8695f, TotalFinancialVolume = 134221.5f, PreviousOrderNumber = 1201, OrderNumber = 1202, Status = "A", Type = HTTPClient.TickType.FullTick };
            ClienteVellanex.Tick full = ClienteVellanex.Parser.ParseTick(MarketDataFormatter.FormatTick(tick, false).TrimEnd());
            Assert.Equal(ClienteVellanex.TickType.FullTick, full.Type);
            Assert.Equal("PETR4", full.Stock);
            Assert.Equal(tick.Timestamp, full.Timestamp);
            Assert.Equal(86.95f, full.Last);
            Assert.Equal(134221.5f, full.TotalFinancialVolume);
            Assert.Equal(1202u, full.OrderNumber);
            Assert.Equal("A", full.Status);
            Assert.Equal(ClienteVellanex.TickType.HistoryTick, ClienteVellanex.Parser.ParseTick(MarketDataFormatter.FormatTick(tick, true).TrimEnd()).Type);

            ClienteVellanex.Tick summary = ClienteVellanex.Parser.ParseTick(MarketDataFormatter.FormatTickSummary(tick).TrimEnd());
            Assert.Equal(ClienteVellanex.TickType.TimeStamp, summary.Type);
            Assert.Equal(tick.Timestamp, summary.Timestamp);

            HTTPClient.Minibook book = new HTTPClient.Minibook { Stock = "PETR4", Status = "A", Type = HTTPClient.MinibookType.FullMinibook, Items = new List<HTTPClient.MinibookItem>
            {
                new HTTPClient.MinibookItem { order = 2, BestAskPrice = 86.97f, NumberOfAsks = 1, TotalQuantityAsks = 300, BestBidPrice = 86.93f, NumberOfBids = 4, TotalQuantityBids = 1500 },
                new HTTPClient.MinibookItem { order = 1, BestAskPrice = 86.96f, NumberOfAsks = 3, TotalQuantityAsks = 1200, BestBidPrice = 86.94f, NumberOfBids = 2, TotalQuantityBids = 800 },
            } };
            ClienteVellanex.Minibook parsed = ClienteVellanex.Parser.ParseMinibook(MarketDataFormatter.FormatMinibook(book, false).TrimEnd());
            Assert.Equal(ClienteVellanex.MinibookType.FullMinibook, parsed.Type);
            Assert.Equal("PETR4", parsed.Stock);
            Assert.Equal("A", parsed.Status);
            Assert.Equal(new byte[] { 1, 2 }, parsed.Items.Select(i => i.order));
            Assert.Equal(86.96f, parsed.Items[0].BestAskPrice);
            Assert.Equal(800UL, parsed.Items[0].TotalQuantityBids);
            Assert.Equal(ClienteVellanex.MinibookType.HistoryMinibook, ClienteVellanex.Parser.ParseMinibook(MarketDataFormatter.FormatMinibook(book, true)).Type);
            Assert.Null(ClienteVellanex.Parser.ParseMinibook(MarketDataFormatter.FormatTick(tick, false)));
        }
    }
}

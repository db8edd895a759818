using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HistoryCaching;
using MarketDataExport;
using RecordCache;
using TradeRecords;
using Vellanex.Lib.Delivery.HTTP.Client;

namespace Vellanex.Dallarel
{
    /// <summary>
    /// Answers the commands of the local HTTP server for the client sessions kept in
    /// RecordRegistry, and writes the delivery server's ticks and minibooks to the realtime stream
    /// of every session subscribed to them. Each command answers on the socket and returns true;
    /// false means the request could not be answered.
    /// </summary>
    internal class CommandRouter
    {
        public static readonly CommandRouter Handler = new CommandRouter();

        /// <summary>
        /// After this many milliseconds without data a realtime stream gets an empty line.
        /// </summary>
        private const int IdleTime = 5000;

        private readonly Timer keepAlive;

        private CommandRouter()
        {
            HTTPClient.OnTick += new HTTPClient.TickDelegate(HTTPClient_OnTick);
            HTTPClient.OnMinibook += new HTTPClient.MinibookDelegate(HTTPClient_OnMinibook);
            keepAlive = new Timer(KeepAlive, null, IdleTime, IdleTime);
        }

        /// <summary>
        /// login(product, version, description): a new session, refused while the data center
        /// itself is not logged in. The id ends in ",LOCAL" when the data center works offline.
        /// </summary>
        public bool HandleLogin(Socket socket, ParameterCollection parameters)
        {
            object logged = AppDomain.CurrentDomain.GetData("Logged");
            if (!(logged is bool) || !(bool)logged)
            {
                return Answer(socket, HttpStatusCode.Unauthorized, "User message: O Data Center não está conectado.");
            }

            bool offline = string.IsNullOrEmpty(HTTPClient.Id);
            StoredRecord record = new StoredRecord(parameters["description"], Guid.NewGuid().ToString("N"), offline);
            ReaderWriterLock storeLock = (ReaderWriterLock)RecordRegistry.StoreLock;
            storeLock.AcquireWriterLock(10000);
            try
            {
                Records.Add(record);
            }
            finally
            {
                storeLock.ReleaseWriterLock();
            }

            LogProvider.Add(LogProvider.LogEntryType.Information, "Cliente conectado: " + parameters["description"] + " " + parameters["version"] + (offline ? " (offline)" : ""));
            return Answer(socket, HttpStatusCode.OK, record.GetCode() + (offline ? ",LOCAL" : ""));
        }

        /// <summary>
        /// logout(id): the session ends.
        /// </summary>
        public bool HandleLogout(Socket socket, ParameterCollection parameters)
        {
            StoredRecord record = FindRecord(socket, parameters);
            if (record != null)
            {
                EndSessions(r => r == record);
                Answer(socket, HttpStatusCode.OK, "OK");
            }
            return true;
        }

        /// <summary>
        /// getsymbols(id, pattern): one line per symbol, in the field order HTTPClient.Lookup reads.
        /// </summary>
        public bool HandleGetSymbols(Socket socket, ParameterCollection parameters)
        {
            StoredRecord record = FindRecord(socket, parameters);
            if (record != null)
            {
                StringBuilder text = new StringBuilder();
                foreach (HTTPClient.StockInfo stock in HTTPClient.Lookup(parameters["pattern"] ?? ""))
                {
                    text.Append(string.Join(";", stock.Stock, stock.Name, stock.Type, stock.DividePerThousand, stock.Group, stock.Market, stock.Provider)).Append("\r\n");
                }
                Answer(socket, HttpStatusCode.OK, text.ToString());
            }
            return true;
        }

        /// <summary>
        /// gethistory(id, symbol, from, to, size, maxbars[, completeOnly, after]): the bars from the
        /// cache and, for a session opened online, from the delivery server, oldest first, in the
        /// layout HTTPClient.GetHistory reads.
        /// </summary>
        public bool HandleGetHistory(Socket socket, ParameterCollection parameters)
        {
            DateTime from, to;
            int maxbars;
            if (parameters["symbol"] == null || parameters["size"] == null
                || !DateTime.TryParse(parameters["from"], CultureInfo.InvariantCulture, DateTimeStyles.None, out from)
                || !DateTime.TryParse(parameters["to"], CultureInfo.InvariantCulture, DateTimeStyles.None, out to)
                || !int.TryParse(parameters["maxbars"], out maxbars))
            {
                return false;
            }

            StoredRecord record = FindRecord(socket, parameters);
            if (record != null)
            {
                List<HTTPClient.Bar> bars = HistoryLoader.GetBarsWithCache(parameters["symbol"], from, to, parameters["size"], maxbars, parameters["completeOnly"] == "1", parameters["after"] == "1", !record.Offline);
                CultureInfo ci = new CultureInfo("pt-BR", false);
                StringBuilder text = new StringBuilder();
                for (int i = bars.Count - 1; i >= 0; i--)
                {
                    HTTPClient.Bar bar = bars[i];
                    text.Append(string.Join(";", bar.Date.ToString("dd/MM/yyyy HH:mm:ss", ci), bar.Open.ToString(ci), bar.High.ToString(ci), bar.Low.ToString(ci), bar.Close.ToString(ci), bar.Volume, bar.FinVolume.ToString(ci), bar.Trades, bar.Status)).Append("\r\n");
                }
                Answer(socket, HttpStatusCode.OK, text.ToString());
            }
            return true;
        }

        /// <summary>
        /// rt_order_symb(id, symbol): trades of the symbols (a comma list) go to the session.
        /// </summary>
        public bool HandleRegisterOrder(Socket socket, ParameterCollection parameters)
        {
            return Subscribe(socket, parameters, false, true);
        }

        /// <summary>
        /// rt_order_symb_remove(id, symbol).
        /// </summary>
        public bool HandleUnregisterOrder(Socket socket, ParameterCollection parameters)
        {
            return Subscribe(socket, parameters, false, false);
        }

        /// <summary>
        /// rt_mini_symb(id, symbol): minibooks of the symbols (SYMBOL or SYMBOL@lines) go to the session.
        /// </summary>
        public bool HandleRegisterMinibook(Socket socket, ParameterCollection parameters)
        {
            return Subscribe(socket, parameters, true, true);
        }

        /// <summary>
        /// rt_mini_symb_remove(id, symbol).
        /// </summary>
        public bool HandleUnregisterMinibook(Socket socket, ParameterCollection parameters)
        {
            return Subscribe(socket, parameters, true, false);
        }

        /// <summary>
        /// getrealtime(id): the answer's head now, then the session's ticks and minibooks on the
        /// same connection, which is kept as the session's stream.
        /// </summary>
        public bool HandleGetRealtime(Socket socket, ParameterCollection parameters)
        {
            StoredRecord record = FindRecord(socket, parameters);
            if (record != null)
            {
                lock (record)
                {
                    CloseStream(record);
                    socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nCache-Control: no-cache\r\nConnection: close\r\n\r\n"));
                    record.Stream = socket;
                    record.LastWrite = DateTime.Now;
                }
            }
            return true;
        }

        /// <summary>
        /// Every session ends: its stream gets SESSION_CLOSED and is closed.
        /// </summary>
        public void DisconnectClients()
        {
            EndSessions(r => true);
        }

        /// <summary>
        /// The sessions opened while the data center worked offline end.
        /// </summary>
        public void DisconnectOutdatedClients()
        {
            EndSessions(r => r.Offline);
        }

        private static List<StoredRecord> Records
        {
            get { return (List<StoredRecord>)RecordRegistry.Records; }
        }

        private static List<StoredRecord> Snapshot()
        {
            RecordRegistry.AcquireReadLock(RecordRegistry.StoreLock, 10000);
            try
            {
                return new List<StoredRecord>(Records);
            }
            finally
            {
                RecordRegistry.ReleaseReadLock(RecordRegistry.StoreLock);
            }
        }

        /// <summary>
        /// The session of the request's id; none is answered with 401.
        /// </summary>
        private static StoredRecord FindRecord(Socket socket, ParameterCollection parameters)
        {
            StoredRecord record = RecordRegistry.FindByCode(parameters["id"] ?? "");
            if (record == null)
            {
                Answer(socket, HttpStatusCode.Unauthorized, "User message: Sessão inválida, faça o login novamente.");
            }
            return record;
        }

        /// <summary>
        /// Adds the symbols (a comma list) to the session's subscriptions and registers them at the
        /// delivery server, or removes them and unregisters those that no other session wants.
        /// </summary>
        private static bool Subscribe(Socket socket, ParameterCollection parameters, bool minibook, bool add)
        {
            string symbols = parameters["symbol"];
            if (string.IsNullOrEmpty(symbols))
            {
                return false;
            }

            StoredRecord record = FindRecord(socket, parameters);
            if (record == null)
            {
                return true;
            }
            lock (record)
            {
                foreach (string symbol in SplitSymbols(symbols))
                {
                    if (add)
                    {
                        (minibook ? record.Minibooks : record.Trades).Add(symbol);
                    }
                    else
                    {
                        (minibook ? record.Minibooks : record.Trades).Remove(symbol);
                    }
                }
            }

            if (!add)
            {
                Unregister(SplitSymbols(symbols), minibook);
                return Answer(socket, HttpStatusCode.OK, "OK");
            }
            HTTPClient.RegisterStatus status = minibook ? HTTPClient.RegisterMinibook(symbols) : HTTPClient.RegisterOrder(symbols);
            if (status == HTTPClient.RegisterStatus.Realtime)
            {
                return Answer(socket, HttpStatusCode.OK, minibook ? "RT MINIBOOK OK" : "RT OK");
            }
            return Answer(socket, HttpStatusCode.OK, status == HTTPClient.RegisterStatus.Delay ? "DL OK" : "FAIL");
        }

        /// <summary>
        /// The symbols of a comma list, without the "@lines" of a minibook subscription.
        /// </summary>
        private static string[] SplitSymbols(string symbols)
        {
            return symbols.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('@')[0]).ToArray();
        }

        /// <summary>
        /// Unregisters at the delivery server the symbols that no session still wants.
        /// </summary>
        private static void Unregister(IEnumerable<string> symbols, bool minibook)
        {
            List<StoredRecord> records = Snapshot();
            foreach (string symbol in symbols)
            {
                if (records.Any(r => { lock (r) { return (minibook ? r.Minibooks : r.Trades).Contains(symbol); } }))
                {
                    continue;
                }
                if (minibook)
                {
                    HTTPClient.UnregisterMinibook(symbol);
                }
                else
                {
                    HTTPClient.UnregisterOrder(symbol);
                }
            }
        }

        /// <summary>
        /// Removes the sessions from the registry, ends their subscriptions, and closes their
        /// streams after a SESSION_CLOSED line.
        /// </summary>
        private static void EndSessions(Predicate<StoredRecord> which)
        {
            List<StoredRecord> ended;
            ReaderWriterLock storeLock = (ReaderWriterLock)RecordRegistry.StoreLock;
            storeLock.AcquireWriterLock(10000);
            try
            {
                ended = Records.FindAll(which);
                Records.RemoveAll(which);
            }
            finally
            {
                storeLock.ReleaseWriterLock();
            }

            foreach (StoredRecord record in ended)
            {
                string[] trades, minibooks;
                lock (record)
                {
                    trades = record.Trades.ToArray();
                    minibooks = record.Minibooks.ToArray();
                    record.Trades.Clear();
                    record.Minibooks.Clear();
                }
                Unregister(trades, false);
                Unregister(minibooks, true);
                Write(record, "SESSION_CLOSED" + Environment.NewLine);
                CloseStream(record);
                LogProvider.Add(LogProvider.LogEntryType.Information, "Cliente desconectado: " + record.GetName());
            }
        }

        private static void HTTPClient_OnTick(HTTPClient.Tick tick)
        {
            if (tick.Type == HTTPClient.TickType.TimeStamp)
            {
                Broadcast(MarketDataFormatter.FormatTickSummary(tick), r => true);
            }
            else
            {
                Broadcast(MarketDataFormatter.FormatTick(tick, tick.Type == HTTPClient.TickType.HistoryTick), r => r.Trades.Contains(tick.Stock));
            }
        }

        private static void HTTPClient_OnMinibook(HTTPClient.Minibook minibook)
        {
            Broadcast(MarketDataFormatter.FormatMinibook(minibook, minibook.Type == HTTPClient.MinibookType.HistoryMinibook), r => r.Minibooks.Contains(minibook.Stock));
        }

        private static void Broadcast(string line, Predicate<StoredRecord> wanted)
        {
            foreach (StoredRecord record in Snapshot())
            {
                lock (record)
                {
                    if (wanted(record))
                    {
                        Write(record, line);
                    }
                }
            }
        }

        private static void KeepAlive(object state)
        {
            foreach (StoredRecord record in Snapshot())
            {
                lock (record)
                {
                    if (DateTime.Now - record.LastWrite >= TimeSpan.FromMilliseconds(IdleTime))
                    {
                        Write(record, Environment.NewLine);
                    }
                }
            }
        }

        /// <summary>
        /// Writes to the session's stream; a stream that fails is closed and dropped.
        /// </summary>
        private static void Write(StoredRecord record, string text)
        {
            lock (record)
            {
                if (record.Stream == null)
                {
                    return;
                }
                try
                {
                    record.Stream.Send(Encoding.ASCII.GetBytes(text));
                    record.LastWrite = DateTime.Now;
                }
                catch (Exception)
                {
                    CloseStream(record);
                }
            }
        }

        private static void CloseStream(StoredRecord record)
        {
            lock (record)
            {
                if (record.Stream != null)
                {
                    SocketPool.Instance.ReleaseSocket(record.Stream);
                    record.Stream = null;
                }
            }
        }

        /// <summary>
        /// A plain-text HTTP answer; the connection is closed after it.
        /// </summary>
        private static bool Answer(Socket socket, HttpStatusCode status, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            socket.Send(Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n", (int)status, status, body.Length)));
            socket.Send(body);
            SocketPool.Instance.ReleaseSocket(socket);
            return true;
        }
    }
}

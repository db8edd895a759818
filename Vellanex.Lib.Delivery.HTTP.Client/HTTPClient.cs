/*
 * Wraps the HTTP calls to a market-data server behind static members that all share one set of
 * fields. Login or LoginDataCenter picks a base address and gets a session Id, and every later
 * request sends that Id as its id query value. GetHistory, GetAdjusts and Lookup download
 * semicolon-separated text, decompress it when they can, and parse each line into Bar, Adjust or
 * StockInfo objects using pt-BR number and date rules. StartRealtime runs ReadThread on a
 * background thread that keeps one GetRealtime response open, re-sends the symbols stored in
 * OrderStocks and MinibookStocks, and raises the events as lines arrive. Most public calls clear
 * LastErrorMessage and LastStatusCode first, and CheckException fills them in on failure, so
 * callers read them after a false or empty result.
 */
using System;
using System.Text;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Net.Cache;
using System.Net;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using Vellanex.Lib.Delivery.HTTP.Client.Properties;
using Timezones;
using System.IO.Compression;
using System.Web;
using System.ComponentModel;

namespace Vellanex.Lib.Delivery.HTTP.Client
{
    /// <summary>
    /// All members are static, so the program has only one session, one base address and one
    /// realtime reader at a time.
    /// </summary>
    public class HTTPClient
    {
        /// <summary>
        /// Log writes only while this is true; turning it off leaves DebugFile open.
        /// </summary>
        public static bool IsDebugMode = false;
        public static string DebugFileName = string.Empty;
        /// <summary>
        /// Log opens this on first use and keeps it open; it is never closed in this class.
        /// </summary>
        public static System.IO.TextWriter DebugFile = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(string msg)
        {
            // Nothing is opened or written unless debug mode is on, so a DebugFileName left empty
            // matters only after IsDebugMode is set.
            if (IsDebugMode)
            {
                if (DebugFile==null)
                {
                    // File.AppendText adds to an existing file rather than overwriting it, so logs
                    // from several runs build up in one file.
                    DebugFile = File.AppendText(DebugFileName);
                }
                DebugFile.WriteLine(DateTime.Now.ToString() + " -> " + msg);
                DebugFile.WriteLine();
                // The flush after every entry keeps the file complete if the process ends without
                // closing the writer.
                DebugFile.Flush();
            }
        }
       
        /// <summary>
        /// Returns whatever SetURL or LoginDataCenter last stored in URLchace; each request path is
        /// appended straight to it, so it must not end with a slash.
        /// </summary>
        public static string URL
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return URLchace;
            }
        }

        #region Events

        public delegate void TickDelegate(Tick tick);
        /// <summary>
        /// All of these events are raised from ReadThread on the background realtime thread, so
        /// handlers that touch UI objects must marshal back to the UI thread themselves.
        /// </summary>
        public static event TickDelegate OnTick;

        public delegate void RealtimeStatusChangeDelegate(RealtimeConnectionStatus Status, HttpStatusCode HttpStatus, string Message);
        public static event RealtimeStatusChangeDelegate OnStatusChange;

        public delegate void MinibookDelegate(Minibook minibook);
        public static event MinibookDelegate OnMinibook;

        public delegate void RebindDelegate();
        public static event RebindDelegate OnRebind;

        public delegate void SessionClosedDelegate();
        public static event SessionClosedDelegate OnSessionClosed;
     
        #endregion

        #region Fields

        /// <summary>
        /// When true, the realtime request adds sse=on, the "data: " prefix is removed before
        /// parsing, and blank lines no longer end the read loop.
        /// </summary>
        public static bool IsSSE = true;

        /// <summary>
        /// Session token returned by the server. An empty value means there is no session: the
        /// register and logout calls then skip the server request and report failure.
        /// </summary>
        public static string Id = string.Empty;
        public static string LastErrorMessage = string.Empty;
        /// <summary>
        /// Set to Forbidden by ReadThread or CheckException to stop the realtime loop.
        /// HttpStatusCode.Unused marks an error that had no HTTP response.
        /// </summary>
        public static HttpStatusCode LastStatusCode = HttpStatusCode.OK;
        /// <summary>
        /// Applied to every WebClient created here and passed to TimezoneCache.Initialize.
        /// </summary>
        public static IWebProxy Proxy = null;

        /// <summary>
        /// Base address used by every request, read through URL.
        /// </summary>
        public static string URLchace = "";
        /// <summary>
        /// Set by LoginDataCenter when the login reply carries a second comma-separated item equal
        /// to LOCAL.
        /// </summary>
        public static bool LocalOnly = false;
              

        public static string[] Servers = new string[] { };
        /// <summary>
        /// Starts at -1 so the first SetURL that queries the server list advances it to index 0.
        /// </summary>
        public static int CurrentServer = -1;

        /// <summary>
        /// These four values are kept so that ReadThread can call Login again by itself when the
        /// stream sends REBIND.
        /// </summary>
        public static string lastLogin = string.Empty;
        public static string lastPwd = string.Empty;
        public static string lastPrd = string.Empty;
        public static string lastVer = string.Empty;

        /// <summary>
        /// The stream and reader are created and replaced only by ReadThread, and closed through
        /// DisposeStream.
        /// </summary>
        private static Stream stream = null;
        private static StreamReader streamReader = null;
        /// <summary>
        /// Both lists are comma-terminated, such as "AAA,BBB,". ReadThread sends them again after
        /// every new connection.
        /// </summary>
        private static string OrderStocks = string.Empty;
        private static string MinibookStocks = string.Empty;
        private static Thread realtimeThread = null;
        /// <summary>
        /// Volatile because StopRealtime clears it from the caller's thread while ReadThread polls
        /// it.
        /// </summary>
        private static volatile bool isRunning = false;
        /// <summary>
        /// Set by ReadThread once the realtime stream opens. StartRealtime waits for this flag.
        /// </summary>
        private static volatile bool isSocketConnected = false;

        public static RealtimeConnectionStatus Status = RealtimeConnectionStatus.Undefined;

        /// <summary>
        /// Milliseconds ReadThread sleeps after a failed or broken connection before it opens a new
        /// one.
        /// </summary>
        public static int ReconnectionDelay = 2000;

        /// <summary>
        /// Picks the base address in this order: the TZDELIVERY setting, then the TZDELIVERY
        /// environment variable, then a server list downloaded with the caller's credentials. If
        /// that download fails, it uses a fixed default address.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetURL(string login, string pwd, string product, string version)
        {
            // The setting is only ignored when it is exactly empty; whitespace counts as a value.
            string url = (Settings.Default.TZDELIVERY.Equals(string.Empty) ? Environment.GetEnvironmentVariable("TZDELIVERY") : Settings.Default.TZDELIVERY);
            if (string.IsNullOrEmpty(url))
            {
                using (TimedOutWebClient wc = GetTimedOutWebClient())
                {
                    wc.TimeoutTemplate = 5000;
                    try
                    {
                        string geturl = string.Format(@"http://history.example/getserver?dual=2&product={0}", HttpUtility.UrlEncode(product));
                        // The reply is a semicolon-separated list of servers, posted to with the
                        // same username and password as the login form.
                        url = Encoding.UTF8.GetString(wc.UploadValues(geturl, new NameValueCollection { { "username", login }, { "password", pwd } }));
                        Servers = url.Split(';');                      
                        // Each call moves one server further along the list and wraps at the end.
                        // For "a;b;c" successive calls pick a, b, c, a, so calling Login again
                        // after a failure tries the next server.
                        CurrentServer++;
                        if (CurrentServer >= Servers.Length)
                        {
                            CurrentServer = 0;
                        }
                        url = Servers[CurrentServer];
                        if (!url.ToLower().StartsWith("http"))
                        {
                            url = "http://" + url;
                        }
                        Log(geturl + Environment.NewLine + url);
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including a timeout after the 5000 ms set above, falls back
                        // to the fixed address, so Login still makes its request.
                        url = @"http://history.example";
                        Log("ApuraURL -> " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            URLchace = url;
        }
    
        #endregion

        #region Autentication

        /// <summary>
        /// Stores the credentials for later rebinds, chooses the server through SetURL, then posts
        /// the credentials to /Login. The whole reply body becomes Id. Returns false and clears Id
        /// on any exception, with CheckException having set the error fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Login(string username, string password, string product, string version)
        {
            // These values are saved before the request, so even a failed attempt replaces the
            // credentials that ReadThread will use for REBIND.
            lastLogin = username;
            lastPwd = password;
            lastPrd = product;
            lastVer = version;

            LastErrorMessage = "";
            LastStatusCode = HttpStatusCode.OK;
            // Runs before the request so that URL points at the server chosen for this attempt.
            SetURL(username, password, product,version);
            Hardware.GetEligibleSerial();
            using (TimedOutWebClient wc = GetTimedOutWebClient())
            {
                wc.TimeoutTemplate = 15000;
                try
                {
                    string url = URL + string.Format(@"/Login?product={0}&version={1}", HttpUtility.UrlEncode(product), HttpUtility.UrlEncode(version));
                    // The reply body is taken as the Id without any check; an empty 200 reply
                    // still returns true with an empty Id.
                    Id = Encoding.UTF8.GetString(wc.UploadValues(url, new NameValueCollection { { "username", username }, { "password", password } }));

                    Log(url + " -> " + Id);

                    LastErrorMessage = "";
                    return true;
                }
                catch (Exception ex)
                {
                    CheckException(ex);
                    Id = string.Empty;
                    return false;
                }
            }
        }

        /// <summary>
        /// Logs in without credentials, using the base address from the URLchace setting. The
        /// server replies with the session Id, optionally followed by a comma and a flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool LoginDataCenter(string product, string version, string description)
        {
            // Reset first so that a reply without a flag leaves LocalOnly false.
            LocalOnly = false;
            URLchace = Settings.Default.URLchace;
            LastErrorMessage = "";
            LastStatusCode = HttpStatusCode.OK;
            using (TimedOutWebClient wc = GetTimedOutWebClient())
            {
                wc.TimeoutTemplate = 10000;
                try
                {
                    string url = URL + string.Format(@"/Login?product={0}&version={1}&description={2}",HttpUtility.UrlEncode(product),HttpUtility.UrlEncode(version),HttpUtility.UrlEncode(description));
                    // Unlike Login, this uses a GET and sends no username or password.
                    Id = wc.DownloadString(url);

                    Log(url + " -> " + Id);

                    if (!string.IsNullOrEmpty(Id))
                    {
                        // For a reply "abc,LOCAL", Id becomes "abc" and LocalOnly becomes true.
                        // For "abc,REMOTE", Id becomes "abc" and LocalOnly stays false.
                        if (Id.Contains(","))
                        {
                            string[] itens = Id.Split(',');
                            Id = itens[0];
                            if (itens.Length > 1)
                            {
                                LocalOnly = itens[1] == "LOCAL";
                            }
                            else
                            {
                                LocalOnly = false;
                            }
                        }
                    }

                    LastErrorMessage = "";
                    return true;
                }
                catch (Exception ex)
                {
                    CheckException(ex);
                    Id = string.Empty;
                    return false;
                }
            }
        }

        /// <summary>
        /// Ends the session. It marks Status offline, asks the realtime loop to stop, then calls
        /// /Logout when an Id exists. Returns true only when that request succeeds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Logout()
        {
            LastErrorMessage = "";
            LastStatusCode = HttpStatusCode.OK;
            // Status is set directly here, with no OnStatusChange event raised.
            Status = RealtimeConnectionStatus.Offline;
            if (IsRunning)
            {
                // This only clears the running flag. The thread may still be blocked in ReadLine
                // when the logout request below is sent.
                StopRealtime();
            }
            using (TimedOutWebClient wc = GetTimedOutWebClient())
            {
                wc.TimeoutTemplate = 5000;
                // With no Id there is nothing to end on the server, so the method falls through to
                // return false.
                if (!Id.Equals(string.Empty))
                {
                    try
                    {
                        string url = URL + string.Format(@"/Logout?id={0}", HttpUtility.UrlEncode(Id));
                        wc.DownloadString(url);
                        Log(url + " -> OK");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        CheckException(ex);
                    }
                }
                return false;
            }
        }

        #endregion

        #region History HTTP

        /// <summary>
        /// One price bar as parsed from a GetHistory line. Stock is filled from the request, not
        /// from the reply.
        /// </summary>
        [Serializable()]
        public class Bar
        {
            public string Stock;
            public DateTime Date;
            public Decimal Open;
            public Decimal High;
            public Decimal Low;
            public Decimal Close;
            public Int64 Volume;
            public Decimal FinVolume;
            public Int64 Trades;
            public string Status;
        }

        /// <summary>
        /// Chains to the overloads below with CompleteOnly false and AfterMarket true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bar[] GetHistory(string Stock, DateTime From, DateTime To, int Size, int MaxBars, bool Adjusted)
        {
            return GetHistory(Stock, From, To, Size, MaxBars, Adjusted, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bar[] GetHistory(string Stock, DateTime From, DateTime To, int Size, int MaxBars, bool Adjusted, bool CompleteOnly)
        {
            // The size is sent as text, so the string overload can pass sizes that are not plain
            // numbers.
            return GetHistory(Stock, From, To, Size.ToString(), MaxBars, Adjusted, CompleteOnly);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bar[] GetHistory(string Stock, DateTime From, DateTime To, string Size, int MaxBars, bool Adjusted, bool CompleteOnly)
        {
            return GetHistory(Stock, From, To, Size, MaxBars, Adjusted, CompleteOnly, true);
        }

        /// <summary>
        /// Downloads bars for one symbol and date range, and returns an empty array when the
        /// request fails. Lines that don't parse throw out of this method, because only the
        /// download is inside the try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bar[] GetHistory(string Stock, DateTime From, DateTime To, string Size, int MaxBars, bool Adjusted, bool CompleteOnly, bool AfterMarket)
        {
            LastErrorMessage = "";
            LastStatusCode = HttpStatusCode.OK;

            byte[] data = null;
            string url;
            using (TimedOutWebClient wc = GetTimedOutWebClient())
            {
                try
                {
                    // 600000 ms gives a long history request up to ten minutes.
                    wc.TimeoutTemplate = 600000;
                    // Dates go out as "yyyy-MM-dd%20HH:mm:ss", with the space already encoded.
                    // Adjusted true sends Noadj=0. The seed of current UTC ticks makes every
                    // request URL different.
                    url = URL + string.Format(@"/GetHistory?id={0}&symbol={1}&from={2}&to={3}&size={4}&maxbars={5}&Noadj={6}&completeOnly={7}&after={8}&seed={9}", HttpUtility.UrlEncode(Id), HttpUtility.UrlEncode(Stock), From.ToString("yyyy-MM-dd") + "%20" + From.ToString("HH:mm:ss"), To.ToString("yyyy-MM-dd") + "%20" + To.ToString("HH:mm:ss"), Size, MaxBars,(Adjusted ? "0" : "1"), (CompleteOnly ? "1" : "0"),(AfterMarket ? "1" : "0"),DateTime.UtcNow.Ticks.ToString());
                    data = wc.DownloadData(url);
                    Log(url + " -> Received " + data.Length.ToString() + " bytes");
                    // If the reply is not gzip data, UnGZip throws, the exception is ignored here,
                    // and the raw bytes are parsed instead. Both compressed and plain replies
                    // therefore work.
                    try
                    {
                        data = UnGZip(data);
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    CheckException(ex);
                    return new List<Bar>().ToArray();
                }
            }
            // The bytes are read as ASCII, so any byte above 127 becomes '?'.
            string plainTextData = Encoding.ASCII.GetString(data);
            Log(plainTextData);
            // Lines are split on Environment.NewLine and empty entries are dropped, so a trailing
            // line break adds no bar.
            string[] lines = plainTextData.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            List<Bar> bars = new List<Bar>();
            // pt-BR uses a comma as the decimal separator and day/month/year dates, so "12,50"
            // parses as 12.50 and "03/04/2021" is 3 April.
            CultureInfo ci = new CultureInfo("pt-BR", false);
            foreach (string l in lines)
            {
                string[] fields = l.Split(new char[] { ';' }, StringSplitOptions.None);
                Bar bar = new Bar();
                bar.Stock = Stock;

                // Field layout is date;open;high;low;close;volume;financial volume;trades, with an
                // optional status as field 8. A line with fewer than eight fields throws
                // IndexOutOfRangeException.
                DateTime dt = DateTime.Parse(fields[0].Trim(), ci);

                bar.Date = GetConvertedTime(dt);

                bar.Open = Convert.ToDecimal(fields[1].Trim(), ci);
                bar.High = Convert.ToDecimal(fields[2].Trim(), ci);
                bar.Low = Convert.ToDecimal(fields[3].Trim(), ci);
                bar.Close = Convert.ToDecimal(fields[4].Trim(), ci);

                bar.Volume = Convert.ToInt64(fields[5].Trim(), ci);

                bar.FinVolume = Convert.ToDecimal(fields[6].Trim(), ci);
                bar.Trades = Convert.ToInt64(fields[7].Trim(), ci);
                bar.Status = "";
                // Status stays empty when the ninth field is missing.
                if (fields.Length > 8)
                {
                    bar.Status = fields[8].Trim();
                }
                bars.Add(bar);
            }
            
            return bars.ToArray();
        }
        #endregion

        #region Adjusts HTTP

        /// <summary>
        /// One adjustment event for a symbol. The reply lists VolumeFactor before FinancialFactor,
        /// which is the reverse of the field order here.
        /// </summary>
        public class Adjust
        {
            public string Stock;
            public DateTime Date;
            public string Event;
            public Decimal FinancialFactor;
            public Decimal VolumeFactor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Adjust[] GetAdjusts(string Stock)
        {
            LastErrorMessage = "";
            LastStatusCode = HttpStatusCode.OK;

            byte[] data = null;
            string url;
            // This uses a plain WebClient, so the call has WebClient's default timeout rather than
            // a TimeoutTemplate.
            using (WebClient wc = GetWebClient())
            {
                try
                {
                    url = URL + string.Format(@"/GETADJUSTS?id={0}&symbol={1}", HttpUtility.UrlEncode(Id), HttpUtility.UrlEncode(Stock));
                    data = wc.DownloadData(url);
                    // Decompression is tried only when the Server response header contains this
                    // text. A gzip reply from any other server would be parsed as raw bytes.
                    bool compress = (wc.ResponseHeaders[HttpResponseHeader.Server] ?? "").Contains("Microsoft-IIS");
                    if (compress)
                    {
                        data = UnGZip(data);
                    }
                }
                catch (Exception ex)
                {
                    CheckException(ex);
                    return new List<Adjust>().ToArray();
                }
            }
            string plainTextData = Encoding.ASCII.GetString(data);
            string[] lines = plainTextData.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            List<Adjust> adjusts = new List<Adjust>();
            CultureInfo ci = new CultureInfo("pt-BR", false);
            foreach (string l in lines)
            {
                string[] fields = l.Split(new char[] {';' }, StringSplitOptions.None);
                Adjust adjust = new Adjust();
                adjust.Stock = Stock;
                // Field layout is date;event;volume factor;financial factor, and the date goes
                // through the same timezone conversion as bar dates.
                adjust.Date = GetConvertedTime(DateTime.Parse(fields[0].Trim(), ci));
                adjust.Event = fields[1].Trim();
                adjust.VolumeFactor = Convert.ToDecimal(fields[2].Trim(), ci);
                adjust.FinancialFactor = Convert.ToDecimal(fields[3].Trim(), ci);
                adjusts.Add(adjust);
            }
            return adjusts.ToArray();
        }
        #endregion

        #region LookUp

        /// <summary>
        /// One symbol returned by Lookup. Every text field defaults to an empty string.
        /// </summary>
        [Serializable()]
        public class StockInfo
        {
            public string Stock = "";
            public string Name = "";
            public string Type = "";
            public string Market = "";
            public string Group = "";
            public string Provider = "";
            public bool DividePerThousand;
        }

        /// <summary>
        /// Searches symbols that match a pattern. Each reply line becomes one StockInfo, and lines
        /// that fail to parse are skipped instead of failing the whole call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StockInfo[] Lookup(string Pattern)
        {
            LastErrorMessage = "";
            LastStatusCode = System.Net.HttpStatusCode.OK;

            byte[] data = null;
            using (WebClient wc = GetWebClient())
            {
                try
                {
                    // Here the seed is the current UTC time as text, not ticks, so two calls
                    // within the same second send the same URL.
                    string url = URL + string.Format(@"/GetSymbols?id={0}&pattern={1}&seed={2}", HttpUtility.UrlEncode(Id), HttpUtility.UrlEncode(Pattern), DateTime.UtcNow.ToString());
                    data = wc.DownloadData(url);
                    Log(url + " -> Received " + data.Length.ToString() + " bytes");
                    try
                    {
                        data = UnGZip(data);
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    CheckException(ex);
                    return new List<StockInfo>().ToArray();
                }
            }
            string plainTextData = Encoding.ASCII.GetString(data);
            Log(plainTextData);
            List<StockInfo> stocks = new List<StockInfo>();
            string[] fields = null;
            string[] lines = plainTextData.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string l in lines)
            {
                // A line with fewer than six fields throws inside this try and is dropped
                // silently.
                try
                {
                    fields = l.Split(new char[] { ';' }, StringSplitOptions.None);
                    StockInfo stock = new StockInfo();
                    stock.Stock = fields[0].Trim();
                    stock.Name = fields[1].Trim();
                    stock.Type = fields[2].Trim();
                    // Only the exact text "True" sets the flag; "true" or "1" give false.
                    stock.DividePerThousand = fields[3].Trim() == "True";
                    stock.Group = fields[4].Trim();
                    stock.Market = fields[5].Trim();
                    // When the optional seventh field is missing, Provider gets a fixed default
                    // name.
                    if (fields.Length>6)
                    {
                        stock.Provider = fields[6].Trim();
                    }
                    else
                    {
                        stock.Provider = "Vellanex";
                    }
                    stocks.Add(stock);
                }
                catch { }
            }
            return stocks.ToArray();
        }

        #endregion

        #region Realtime HTTP

        /// <summary>
        /// Tells which prefix a realtime line had: FT=, HT= or TS=.
        /// </summary>
        public enum TickType
        {
            FullTick,
            HistoryTick,
            TimeStamp
        }

        /// <summary>
        /// One realtime update. A TimeStamp tick sets only Stock and Timestamp, so its other fields
        /// stay at their defaults.
        /// </summary>
        [Serializable()]
        public class Tick
        {
            public string Stock;
            public DateTime Timestamp;
            public UInt32 PreviousOrderNumber;
            public UInt32 OrderNumber;
            /// <summary>
            /// Starts as a single space. It is replaced only when the line has exactly 15 fields.
            /// </summary>
            public string Status = " ";
            public UInt32 TradeVolume;
            public UInt64 TotalVolume;
            public Single TradeFinancialVolume;
            public Single TotalFinancialVolume;
            public Single Open;
            public Single High;
            public Single Low;
            public Single PreviousClose;
            public Single Last;
            public TickType Type = TickType.TimeStamp;
        }

        /// <summary>
        /// One book snapshot. Items are kept sorted by their order value.
        /// </summary>
        [Serializable()]
        public class Minibook
        {
            public string Stock;
            public List<MinibookItem> Items;
            public string Status;
            public MinibookType Type;
        }

        [Serializable()]
        public class MinibookItem
        {
            /// <summary>
            /// Line position within the book, taken from the key before '=' in the stream text.
            /// </summary>
            public byte order;
            public UInt64 TotalQuantityBids;
            public UInt32 NumberOfBids;
            public Single BestBidPrice;
            public Single BestAskPrice;
            public UInt32 NumberOfAsks;
            public UInt64 TotalQuantityAsks;
        }

        public enum MinibookType
        {
            FullMinibook,
            HistoryMinibook,
            CompactMinibook
        }

        /// <summary>
        /// Although marked as flags, the values here are compared only as plain values.
        /// </summary>
        [Flags()]
        public enum RealtimeConnectionStatus
        {
            Online = 0,
            Offline = 1,
            NotAuthorized = 2,
            Undefined = 3
        }

        /// <summary>
        /// Fail is -1, so it is not a combination of the other two values.
        /// </summary>
        [Flags()]
        public enum RegisterStatus
        {
            Fail = -1,
            Realtime = 1,
            Delay = 2
        }

        /// <summary>
        /// Adds the symbols to the local order list, then asks the server to stream them. The reply
        /// text picks the result: RT OK gives Realtime, DL OK gives Delay, and anything else gives
        /// Fail.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RegisterStatus RegisterOrder(string Stock)
        {
            if (string.IsNullOrEmpty(Stock))
            {
                return RegisterStatus.Fail;
            }
            // The symbol is stored before the Id check and the request, so even a failed or
            // offline call has it re-sent on the next realtime connection.
            AddOrderStocks(Stock);
            LastErrorMessage = "";
            LastStatusCode = HttpStatusCode.OK;
            // With no session this returns Fail without any request.
            if (!Id.Equals(string.Empty))
            {
                try
                {
                    string url = URL + @"/RT_ORDER_SYMB?id={0}&symbol={1}";
                    string geturl = string.Format(url, HttpUtility.UrlEncode(Id), HttpUtility.UrlEncode(Stock));
                    string ret;
                    // This plain WebClient has no TimeoutTemplate and is separate from the
                    // realtime stream.
                    using (WebClient wc = GetWebClient())
                    {
                        ret = wc.DownloadString(geturl);
                    }
                    // The checks are substring matches in this order, so a reply containing both
                    // texts counts as Realtime.
                    if (ret.Contains("RT OK"))
                        return RegisterStatus.Realtime;
                    else if (ret.Contains("DL OK"))
                        return RegisterStatus.Delay;
                    else
                        return RegisterStatus.Fail;
                }
                catch (Exception ex)
                {
                    CheckException(ex);
                }
            }
            return RegisterStatus.Fail;
        }

        /// <summary>
        /// Removes the symbols from the local list first, then tells the server. Returns true
        /// whenever the request completes, whatever the reply says.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool UnregisterOrder(string Stock)
        {
            if (string.IsNullOrEmpty(Stock))
            {
                return false;
            }
            // Removal from the local list happens even when there is no session, so a later
            // reconnect will not send the symbol again.
            RemoveOrderStocks(Stock);
            LastErrorMessage = "";
            LastStatusCode = HttpStatusCode.OK;
            if (!Id.Equals(string.Empty))
            {
                try
                {
                    string url = URL + @"/RT_ORDER_SYMB_REMOVE?id={0}&symbol={1}";
                    string geturl = string.Format(url, HttpUtility.UrlEncode(Id), HttpUtility.UrlEncode(Stock));
                    string ret;
                    using (WebClient wc = GetWebClient())
                    {
                        ret = wc.DownloadString(geturl);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    CheckException(ex);
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Description("Use SYMBOL1,SYMBOL2 ou SYMBOL@1 (para notificações apenas da 1a linha) , SYMBOL2@4 (para notificações até a 4a linha)")]
        public static RegisterStatus RegisterMinibook(string Stock)
        {
            if (string.IsNullOrEmpty(Stock))
            {
                return RegisterStatus.Fail;
            }
            // This replaces any earlier entry for the same symbol, so changing "ABC@1" to "ABC@4"
            // keeps only the new depth.
            AddMinibookStock(Stock);
            LastErrorMessage = "";
            LastStatusCode = HttpStatusCode.OK;
            if (!Id.Equals(string.Empty))
            {
                try
                {
                    string url = URL + @"/RT_MINI_SYMB?id={0}&symbol={1}";
                    string geturl = string.Format(url, HttpUtility.UrlEncode(Id), HttpUtility.UrlEncode(Stock));
                    string ret;
                    using (WebClient wc = GetWebClient())
                    {
                        ret = wc.DownloadString(geturl);
                    }
                    // Only RT MINIBOOK OK counts as success; book registration has no Delay
                    // result.
                    if (ret.Contains("RT MINIBOOK OK"))
                        return RegisterStatus.Realtime;
                }
                catch (Exception ex)
                {
                    CheckException(ex);
                }
            }
            return RegisterStatus.Fail;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool UnregisterMinibook(string Symbol)
        {
            if (string.IsNullOrEmpty(Symbol))
            {
                return false;
            }
            RemoveMinibookStock(Symbol);
            LastErrorMessage = "";
            LastStatusCode = HttpStatusCode.OK;
            if (!Id.Equals(string.Empty))
            {
                try
                {
                    string url = URL + @"/RT_MINI_SYMB_REMOVE?id={0}&symbol={1}";
                    string geturl = string.Format(url, HttpUtility.UrlEncode(Id), HttpUtility.UrlEncode(Symbol));
                    string ret;
                    using (WebClient wc = GetWebClient())
                    {
                        ret = wc.DownloadString(geturl);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    CheckException(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Synchronized locks on the type, so this and the three other list methods cannot run at
        /// the same time. Each comma-separated symbol is appended once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        private static void AddOrderStocks(string Stock)
        {
            if (string.IsNullOrEmpty(Stock))
            {
                return;
            }
            foreach (string s in Stock.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A comma is put before both strings so "AA" does not match inside "AAA,". With
                // OrderStocks "AAA,", adding "AA" tests ",AAA," for ",AA," and appends, giving
                // "AAA,AA,".
                if (!("," + OrderStocks).Contains("," + s + ","))
                {
                    OrderStocks += s + ",";
                }
            }
        }

        /// <summary>
        /// Removes each listed symbol from the comma-terminated list. Symbols not in the list leave
        /// it unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        private static void RemoveOrderStocks(string Stock)
        {
            if (string.IsNullOrEmpty(Stock))
            {
                return;
            }
            foreach (string s in Stock.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // For OrderStocks "AAA,BBB," and s "AAA", ",AAA,BBB," becomes ",BBB,", and
                // Substring(1) drops the added comma to give "BBB,".
                OrderStocks = ("," + OrderStocks).Replace("," + s + ",", ",").Substring(1);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]        
        private static void AddMinibookStock(string Stock)
        {            
            if (string.IsNullOrEmpty(Stock))
            {
                return;
            }
            // Removing first means the new entry replaces any older one for the same symbol. The
            // nested call is allowed because the type lock is reentrant on the same thread.
            RemoveMinibookStock(Stock);
            foreach (string s in Stock.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!("," + MinibookStocks).Contains("," + s + ","))
                {
                    MinibookStocks += s + ",";
                }
            }
        }

        /// <summary>
        /// Matches on the symbol before any '@', so "ABC@4" and "ABC" both remove whichever stored
        /// form of ABC exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        private static void RemoveMinibookStock(string Stock)
        {
            if (string.IsNullOrEmpty(Stock))
            {
                return;
            }
            foreach (string s in Stock.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] a = s.Split(new char[] { '@' });
                string stock = a[0];
                // The first branch handles an entry stored with no depth suffix.
                if (("," + MinibookStocks).Contains("," + stock + ","))
                {
                    MinibookStocks = ("," + MinibookStocks).Replace("," + stock + ",", ",").Substring(1);
                }
                else if (("," + MinibookStocks).Contains("," + stock + "@"))
                {
                    // Because of the added comma, i is where the comma sits in the prefixed text,
                    // which is where the stock's first character sits in MinibookStocks itself. j
                    // is the next comma after that, so the removed span is the stored "stock@n"
                    // text.
                    int i = ("," + MinibookStocks).IndexOf("," + stock + "@");
                    int j = MinibookStocks.IndexOf(",", i);
                    if (j == -1)
                    {
                        j = MinibookStocks.Length;
                    }
                    MinibookStocks = MinibookStocks.Remove(i, j - i);
                }
            }
        }

        /// <summary>
        /// Starts ReadThread and blocks the caller until the stream reports connected or about 20
        /// seconds pass. Returns true whether or not it connected, and false only when a reader
        /// thread is already alive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool StartRealtime()
        {            
            // This check prevents two readers sharing the static stream fields.
            if (realtimeThread != null && realtimeThread.IsAlive)
            {
                return false;
            }            
            ThreadStart ts = new ThreadStart(ReadThread);
            realtimeThread = new Thread(ts);            
            // As a background thread it does not keep the process alive at exit.
            realtimeThread.IsBackground = true;
            realtimeThread.Name = "realtimeThread";
            realtimeThread.Start();
           
            int accDelay = 0;
            int thDelay = 100;
            int totDelay = 20;
            // The loop runs at most (1000 / 100) * 20 = 200 times, sleeping 100 ms each time,
            // which is about 20 seconds in total.
            while (!isSocketConnected && accDelay < ((1000 / thDelay) * totDelay))
            {
                Thread.Sleep(thDelay);
                accDelay++;
            }

            return true;
        }

        /// <summary>
        /// Only clears the running flag. ReadThread notices it after its current blocking ReadLine
        /// returns, so events can still arrive briefly after this call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StopRealtime()
        {
            if (realtimeThread != null && realtimeThread.IsAlive && IsRunning)
            {
                isRunning = false;
            }
        }

        public static bool IsRunning
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isRunning;
            }
        }

        /// <summary>
        /// Closes only the reader. The stream field is left to the reader to close and is replaced
        /// on the next connection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DisposeStream()
        {
            if (streamReader != null)
            {
                try
                {
                    streamReader.Close();
                    streamReader.Dispose();
                }
                catch { }            
            }
        }

        /// <summary>
        /// Realtime loop. The outer loop opens the stream and re-sends registrations; the inner
        /// loop reads lines until the stream ends, a control message arrives, or the run flag is
        /// cleared. Errors other than Forbidden lead to a reconnect after ReconnectionDelay.
        /// Forbidden, a SESSION_CLOSED line or a failed rebind stop the loop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadThread()
        {
            // Set here rather than in StartRealtime, so IsRunning is false until the thread
            // actually starts.
            isRunning = true;
            while (Thread.CurrentThread.IsAlive && IsRunning)
            {
                try
                {
                    // On a reconnect, the previous reader is closed before a new stream is opened.
                    if (streamReader != null)
                    {
                        DisposeStream();
                       
                    }

                    string sse = IsSSE ? "&sse=on" : "";
                    // The URL is built with the current Id every time, so a reconnect after REBIND
                    // uses the new session.
                    stream = GetTimedOutWebClient().OpenRead(URL + @"/GetRealtime?&id=" + HttpUtility.UrlEncode(Id) + sse);
                    isSocketConnected = true;
                    streamReader = new StreamReader(stream);
                    // Symbols registered before this connection, or while it was down, are sent
                    // again. Passing the whole list is safe because AddOrderStocks finds each
                    // symbol already present.
                    if (OrderStocks.Length > 0)
                    {
                        RegisterOrder(OrderStocks);
                    }
                    if (MinibookStocks.Length > 0)
                    {
                        RegisterMinibook(MinibookStocks);
                    }
                    string s = ".";
                    // Status becomes Online only when a handler is attached. Without subscribers,
                    // Status keeps its previous value.
                    if (OnStatusChange != null)
                    {
                        Status = RealtimeConnectionStatus.Online;
                        OnStatusChange(Status, HttpStatusCode.OK, "");
                    }                    
                    string t = string.Empty;
                    // The loop ends when ReadLine returns null, meaning the server closed the
                    // stream. In non-SSE mode a blank line also ends it, and the outer loop then
                    // reconnects.
                    while (Thread.CurrentThread.IsAlive && IsRunning && (s != null) && ((IsSSE) || (s != "")))
                    {
                        s = streamReader.ReadLine();
                        if (!string.IsNullOrEmpty(s))
                        {
                            // Control words are checked on the raw line s, but parsing uses t with
                            // the "data: " prefix removed.
                            if (IsSSE)
                            {
                                t = s.Replace("data: ", "");
                            }
                            else
                            {
                                t = s;
                            }
                            
                            // REBIND runs Login again with the stored credentials, which refreshes
                            // Id and may move to the next server.
                            if (s.Contains("REBIND"))
                            {
                                // A failed rebind sets Forbidden and stops the thread, so the
                                // NotAuthorized status is raised after the loop.
                                bool res = Login(lastLogin, lastPwd, lastPrd, lastVer);
                                if (!res)
                                {
                                    LastStatusCode = HttpStatusCode.Forbidden;
                                    isRunning = false;
                                    break;
                                }
                                else
                                {
                                    // Either way the inner loop breaks and the outer loop
                                    // reconnects with the new Id; OnRebind only lets listeners
                                    // react.
                                    if (OnRebind == null)
                                    {
                                        break;
                                    }
                                    OnRebind();
                                    break;
                                }
                            }
                            else if (s.Contains("SESSION_CLOSED"))
                            {
                                // The session is over: the flag is cleared, so the outer loop
                                // exits too, and the Forbidden code leads to the NotAuthorized
                                // notice at the end.
                                LastStatusCode = HttpStatusCode.Forbidden;
                                isRunning = false;
                                if (OnSessionClosed == null)
                                {
                                    break;
                                }
                                OnSessionClosed();
                                break;
                            }
                            else
                            {
                                // A line that is not a tick is tried as a book line. Lines that
                                // are neither are ignored.
                                Tick tick = GetTick(t);
                                if (tick != null)
                                {
                                    if (OnTick != null)
                                        OnTick(tick);
                                }
                                if (tick == null)
                                {
                                    Minibook cBook = GetMinibook(t);
                                    if (cBook != null)
                                    {
                                        if (OnMinibook != null)
                                            OnMinibook(cBook);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catches both connection failures and parse errors from GetTick or
                    // GetMinibook, so one bad line closes the stream and starts a reconnect.
                    CheckException(ex);
                    // Only a 403 response ends the thread. A 401 or a network error is treated as
                    // temporary and retried.
                    if ((LastStatusCode == HttpStatusCode.Forbidden))
                    {
                        isRunning = false;
                    }
                    else
                    {
                        if (OnStatusChange != null)
                        {
                            Status = RealtimeConnectionStatus.Offline;
                            OnStatusChange(Status, LastStatusCode, LastErrorMessage);
                        }
                        // Sleeping here prevents a tight reconnect loop while the server is
                        // unreachable.
                        Thread.Sleep(ReconnectionDelay);
                    }
                }
            }
            // Cleanup runs once the loop exits, whether through StopRealtime, SESSION_CLOSED or a
            // Forbidden result.
            DisposeStream();
            realtimeThread = null;
            isRunning = false;
            // Only a Forbidden ending reports NotAuthorized; a normal stop raises no final status
            // change.
            if ((OnStatusChange != null) && (LastStatusCode == System.Net.HttpStatusCode.Forbidden))
            {
                Status = RealtimeConnectionStatus.NotAuthorized;
                OnStatusChange(Status, LastStatusCode, LastErrorMessage);
            }
        }

        /// <summary>
        /// Parses one book line into a Minibook, or returns null when the line doesn't start with
        /// HM, FM or CM.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Minibook GetMinibook(string minibookString)
        {
            CultureInfo ci = new CultureInfo("pt-BR", false);
            MinibookType cType = MinibookType.HistoryMinibook;
            if (minibookString.StartsWith("HM"))
            {
                cType = MinibookType.HistoryMinibook;
            }
            else if (minibookString.StartsWith("FM"))
            {
                cType = MinibookType.FullMinibook;
            }
            else if (minibookString.StartsWith("CM"))
            {
                cType = MinibookType.CompactMinibook;
            }
            else
            {
                return null;
            }
            // Drops the two-letter prefix and the character after it.
            minibookString = minibookString.Remove(0, 3);
            string[] fields = minibookString.Split(new char[] { ';' });
            Minibook mb = new Minibook();
            mb.Items = new List<MinibookItem>();
            mb.Type = cType;
            mb.Stock = fields[0].Trim();
            mb.Status = fields[1].Trim();
            for (int i = 2; i < fields.Length; i++)
            {
                // After the stock and status fields, each field has the form key=wrapped values,
                // such as "1=[10,5:3:100:10,4:2:50]". Fields without exactly one '=' are skipped.
                string[] item = fields[i].Split(new char[] { '=' });
                if (item.Length == 2)
                {
                    string k = item[0];
                    // Removes the first and last characters of the value, here the brackets,
                    // leaving "10,5:3:100:10,4:2:50".
                    string v = item[1].Substring(1, item[1].Length - 2);
                    string[] values = v.Split(new char[] { ':' });
                    MinibookItem mbi = new MinibookItem();
                    // The key is converted outside the inner try, so a key that isn't a number
                    // from 0 to 255 throws out of this method and into ReadThread's handler.
                    mbi.order = Convert.ToByte(k, ci);
                    // Values are ask price, ask count, ask quantity, bid price, bid count and bid
                    // quantity. An item with a missing or bad value is dropped without failing the
                    // rest of the book.
                    try
                    {
                        mbi.BestAskPrice = Convert.ToSingle(values[0].Trim(), ci);
                        mbi.NumberOfAsks = Convert.ToUInt32(values[1].Trim(), ci);
                        mbi.TotalQuantityAsks = Convert.ToUInt64(values[2].Trim(), ci);
                        mbi.BestBidPrice = Convert.ToSingle(values[3].Trim(), ci);
                        mbi.NumberOfBids = Convert.ToUInt32(values[4].Trim(), ci);
                        mbi.TotalQuantityBids = Convert.ToUInt64(values[5].Trim(), ci);
                        mb.Items.Add(mbi);
                    }
                    catch
                    { }
                }
            }
            // Sorting by order puts the items in line order no matter how the stream listed them.
            mb.Items.Sort((d, e) => d.order.CompareTo(e.order));
            return mb;
        }

        /// <summary>
        /// Parses a realtime tick line, or returns null when no known prefix matches, which lets
        /// ReadThread try it as a book line.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Tick GetTick(string tickString)
        {
            CultureInfo ci = new CultureInfo("pt-BR", false);
            // FT= and HT= lines share one layout: stock;date;time;previous
            // close;open;high;low;last;trade volume;total volume;trade financial;total
            // financial;previous order;order, with an optional status as field 14.
            if (tickString.StartsWith("FT="))
            {
                tickString = tickString.Remove(0, 3);
                string[] fields = tickString.Split(new char[] { ';' });
                Tick tick = new Tick();
                tick.Type = TickType.FullTick;
                tick.Stock = fields[0].Trim();
                // Date and time come as separate fields and are joined with a space before parsing
                // with pt-BR rules.
                tick.Timestamp = GetConvertedTime(DateTime.Parse(fields[1].Trim() + " " + fields[2].Trim(), ci));                
                tick.PreviousClose = Convert.ToSingle(fields[3].Trim(), ci);
                tick.Open = Convert.ToSingle(fields[4].Trim(), ci);
                tick.High = Convert.ToSingle(fields[5].Trim(), ci);
                tick.Low = Convert.ToSingle(fields[6].Trim(), ci);
                tick.Last = Convert.ToSingle(fields[7].Trim(), ci);
                tick.TradeVolume = Convert.ToUInt32(fields[8].Trim(), ci);
                tick.TotalVolume = Convert.ToUInt64(fields[9].Trim(), ci);
                tick.TradeFinancialVolume = Convert.ToSingle(fields[10].Trim(), ci);
                tick.TotalFinancialVolume = Convert.ToSingle(fields[11].Trim(), ci);
                tick.PreviousOrderNumber = Convert.ToUInt32(fields[12].Trim(), ci);
                tick.OrderNumber = Convert.ToUInt32(fields[13].Trim(), ci);
                // A status is read only when there are exactly 15 fields; a line with more fields
                // keeps the default single space.
                if (fields.Length == 15)
                {
                    tick.Status = fields[14].Trim();
                }
                return tick;
            }
            else if (tickString.StartsWith("HT="))
            {
                tickString = tickString.Remove(0, 3);
                string[] fields = tickString.Split(new char[] { ';' });
                Tick tick = new Tick();
                tick.Type = TickType.HistoryTick;
                tick.Stock = fields[0].Trim();
                tick.Timestamp = GetConvertedTime(DateTime.Parse(fields[1].Trim() + " " + fields[2].Trim(), ci));
                tick.PreviousClose = Convert.ToSingle(fields[3].Trim(), ci);
                tick.Open = Convert.ToSingle(fields[4].Trim(), ci);
                tick.High = Convert.ToSingle(fields[5].Trim(), ci);
                tick.Low = Convert.ToSingle(fields[6].Trim(), ci);
                tick.Last = Convert.ToSingle(fields[7].Trim(), ci);
                tick.TradeVolume = Convert.ToUInt32(fields[8].Trim(), ci);
                tick.TotalVolume = Convert.ToUInt64(fields[9].Trim(), ci);
                tick.TradeFinancialVolume = Convert.ToSingle(fields[10].Trim(), ci);
                tick.TotalFinancialVolume = Convert.ToSingle(fields[11].Trim(), ci);
                tick.PreviousOrderNumber = Convert.ToUInt32(fields[12].Trim(), ci);
                tick.OrderNumber = Convert.ToUInt32(fields[13].Trim(), ci);
                if (fields.Length == 15)
                {
                    tick.Status = fields[14].Trim();
                }
                return tick;
            }
            else if (tickString.StartsWith("TS="))
            {
                tickString = tickString.Remove(0, 3);
                string[] fields = tickString.Split(new char[] { ';' });
                Tick tick = new Tick();
                tick.Type = TickType.TimeStamp;
                // Timestamp ticks have no symbol, so "." is used as a placeholder, and the date
                // and time are fields 0 and 1.
                tick.Stock = ".";
                tick.Timestamp = GetConvertedTime(DateTime.Parse(fields[0].Trim() + " " + fields[1].Trim(), ci));
                return tick;
            }
            return null;
        }

        #endregion

        #region Timezone

        /// <summary>
        /// Zone used for converting server times. When left empty, the first conversion fills it
        /// with the current machine's zone id.
        /// </summary>
        public static string TimezoneKey = "";
        /// <summary>
        /// Conversion is on by default and is checked before each conversion.
        /// </summary>
        private static bool usingTimezoneConversion = true;

        /// <summary>
        /// Passing false makes every parsed time come back exactly as the server sent it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EnableTimezone(bool state)
        {
            usingTimezoneConversion = state;
        }

        /// <summary>
        /// Lazy setup that runs before each conversion. The cache is loaded through Proxy only
        /// while its XML content is still empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitTimezone()
        {
            if (TimezoneKey == "")
            {
                TimezoneKey = TimeZones.TimeZoneEntry.GetCurrentZoneId();
            }
            if (string.IsNullOrEmpty(TimezoneCache.XmlContent))
            {
                TimezoneCache.Initialize(TimezoneCache.SourceUrl, Proxy);
            }
           
        }

        /// <summary>
        /// Every bar, adjustment and tick time passes through here, so turning conversion off or
        /// changing TimezoneKey affects all of them at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DateTime GetConvertedTime(DateTime d)
        {
            if (!usingTimezoneConversion)
            {
                return d;
            }
            InitTimezone();
            return TimezoneCache.ToLocal(TimezoneKey, d);
        }

        #endregion

        #region WebClient

        /// <summary>
        /// Each call builds a new client. Callers set TimeoutTemplate and dispose it, except
        /// ReadThread, which keeps it for the stream it opened.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static TimedOutWebClient GetTimedOutWebClient()
        {
            TimedOutWebClient c = new TimedOutWebClient();
            // The Reload cache level makes each request go to the server instead of using a cached
            // reply.
            c.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.Reload);
            c.Proxy = Proxy;
            return c;
        }

        /// <summary>
        /// Same setup as above, but without the timeout property, so these calls use WebClient's
        /// default timeout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WebClient GetWebClient()
        {
            WebClient c = new WebClient();
            c.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.Reload);
            c.Proxy = Proxy;
            return c;
        }

        #endregion

        #region gzip

        /// <summary>
        /// Inflates a whole gzip body into a new array. Input that is not gzip makes the read
        /// throw, and callers catch that to fall back to the raw bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] UnGZip(byte[] bytes)
        {
            System.IO.Stream msData = new System.IO.MemoryStream(bytes);
            GZipStream gzData = new GZipStream(msData, CompressionMode.Decompress);
            MemoryStream resultData = new MemoryStream();
            byte[] data = new byte[1024];
            int read = 0;            
            // Reads in 1 KB chunks until Read returns 0, which marks the end of the decompressed
            // data.
            while ((read = gzData.Read(data, 0, data.Length)) != 0)
            {
                resultData.Write(data, 0, read);
            }
            resultData.Position = 0;
            return resultData.ToArray();
        }

        #endregion

        #region Misc.

        /// <summary>
        /// Logs the error and records a status code and user-facing message for the caller, reading
        /// the body of 401 replies for a server-supplied reason.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CheckException(Exception ex)
        {
            Log(ex.Message + Environment.NewLine + ex.StackTrace);
            // Unused stays as the code when there is no HTTP response, such as a DNS failure, a
            // timeout or a parse error.
            LastStatusCode = System.Net.HttpStatusCode.Unused;
            if ((ex is WebException) && ((WebException)ex).Response is HttpWebResponse)
            {
                HttpWebResponse res = (HttpWebResponse)((WebException)ex).Response;
                LastStatusCode = res.StatusCode;
                // For 401, only the first line of the body is read to pick the message.
                if (res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Stream s = res.GetResponseStream();
                    StreamReader rd = new StreamReader(s);
                    string txt = rd.ReadLine() ?? "";
                    res.Close();
                    if (txt.Contains("User message:"))
                    {
                        // Takes everything after the marker, so "User message: Expired" gives "
                        // Expired", with its leading space kept.
                        LastErrorMessage = txt.Substring(txt.IndexOf("User message:") + "User message:".Length);
                    }
                    else if (txt.Contains("User disabled"))
                    {
                        LastErrorMessage = "Credencial desabilitada por 5 tentativas inválidas";
                    }
                    else
                    {
                        LastErrorMessage = "Dados inválidos";
                    }
                    // Returning here keeps the message chosen above from being replaced by the
                    // exception text.
                    return;
                }
                res.Close();
            }
            // For other HTTP codes and for errors with no response, the exception's own message is
            // used.
            LastErrorMessage = ex.Message;
        }

        #endregion
    }
}

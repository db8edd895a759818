// Stand-in for the remote delivery server (the history.example servers) that
// HTTPClient talks to, written from HTTPClient's calls. It serves, from its own data folder: users
// (user;password;RT or DL), symbols, history bars, adjusts, a realtime stream that replays stored
// tick and minibook lines, and the time zone file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace DeliveryServer
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private static readonly CultureInfo ptBR = new CultureInfo("pt-BR", false);

        /// <summary>Delay between two replayed realtime lines, and the idle time before an empty line.</summary>
        public int ReplayDelay = 200, IdleDelay = 5000;

        private class Session
        {
            public string Id, User, Access;
            public HashSet<string> Orders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public HashSet<string> Minibooks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public volatile bool Closed;
        }

        public Server(int port, string folder)
        {
            this.folder = folder;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Handle(context));
                    }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                }
            }) { IsBackground = true, Name = "DeliveryServer" }.Start();
        }

        public void Stop()
        {
            lock (sessions)
            {
                foreach (Session session in sessions.Values)
                    session.Closed = true;
            }
            listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            response.Headers.Add(HttpResponseHeader.Server, "DeliveryServer");
            try
            {
                string command = context.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
                System.Collections.Specialized.NameValueCollection query = context.Request.QueryString;
                if (command == "tz/files/timezones.xml")
                {
                    Answer(response, HttpStatusCode.OK, ReadData("timezones.xml"));
                    return;
                }
                if (command == "login")
                {
                    // The credentials come in the POST body, never in the address.
                    System.Collections.Specialized.NameValueCollection form = System.Web.HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                    Login(response, form["username"], form["password"]);
                    return;
                }
                Session session;
                lock (sessions)
                    sessions.TryGetValue(query["id"] ?? "", out session);
                if (session == null)
                {
                    Answer(response, HttpStatusCode.Unauthorized, "User message: Sessão inválida ou expirada.");
                    return;
                }
                switch (command)
                {
                    case "logout":
                        lock (sessions)
                            sessions.Remove(session.Id);
                        Answer(response, HttpStatusCode.OK, "OK");
                        break;
                    case "getsymbols":
                        string pattern = query["pattern"] ?? "";
                        Answer(response, HttpStatusCode.OK, Lines(ReadData("symbols.txt").Where(l =>
                            l.Split(';').Take(2).Any(f => f.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0))));
                        break;
                    case "gethistory":
                        History(response, query);
                        break;
                    case "getadjusts":
                        Answer(response, HttpStatusCode.OK, Lines(ReadData(Path.Combine("adjusts", query["symbol"] + ".txt"))));
                        break;
                    case "rt_order_symb":
                    case "rt_mini_symb":
                    case "rt_order_symb_remove":
                    case "rt_mini_symb_remove":
                        Subscribe(response, session, command, query["symbol"] ?? "");
                        break;
                    case "getrealtime":
                        Realtime(response, session);
                        break;
                    default:
                        Answer(response, HttpStatusCode.NotFound, "Comando desconhecido");
                        break;
                }
            }
            catch (Exception)
            {
                try { response.Abort(); } catch { }
            }
        }

        private void Login(HttpListenerResponse response, string username, string password)
        {
            string[] user = ReadData("users.txt").Select(l => l.Split(';'))
                .FirstOrDefault(u => u.Length > 2 && u[0] == username && u[1] == password);
            if (user == null)
            {
                Answer(response, HttpStatusCode.Unauthorized, "User message: Usuário ou senha inválidos.");
                return;
            }
            Session session = new Session { Id = Guid.NewGuid().ToString("N"), User = username, Access = user[2].Trim() };
            lock (sessions)
                sessions[session.Id] = session;
            Answer(response, HttpStatusCode.OK, session.Id);
        }

        /// <summary>
        /// The stored bars of the symbol and size within [from, to], at most maxbars of them (the
        /// newest), sent gzipped as the history servers do.
        /// </summary>
        private void History(HttpListenerResponse response, System.Collections.Specialized.NameValueCollection query)
        {
            DateTime from = DateTime.Parse(query["from"], CultureInfo.InvariantCulture);
            DateTime to = DateTime.Parse(query["to"], CultureInfo.InvariantCulture);
            int maxbars = int.Parse(query["maxbars"] ?? "0");
            List<string> bars = ReadData(Path.Combine("history", query["symbol"] + "-" + query["size"] + ".txt"))
                .Where(l =>
                {
                    DateTime date = DateTime.Parse(l.Split(';')[0], ptBR);
                    return date >= from && date <= to;
                }).ToList();
            if (maxbars > 0 && bars.Count > maxbars)
                bars.RemoveRange(0, bars.Count - maxbars);

            MemoryStream compressed = new MemoryStream();
            using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress))
            {
                byte[] data = Encoding.ASCII.GetBytes(Lines(bars));
                gzip.Write(data, 0, data.Length);
            }
            Send(response, HttpStatusCode.OK, compressed.ToArray());
        }

        private void Subscribe(HttpListenerResponse response, Session session, string command, string symbols)
        {
            bool minibook = command.StartsWith("rt_mini");
            HashSet<string> set = minibook ? session.Minibooks : session.Orders;
            lock (set)
            {
                foreach (string symbol in symbols.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (command.EndsWith("_remove"))
                        set.Remove(symbol.Split('@')[0]);
                    else
                        set.Add(symbol.Split('@')[0]);
                }
            }
            if (command.EndsWith("_remove"))
                Answer(response, HttpStatusCode.OK, "OK");
            else if (minibook)
                Answer(response, HttpStatusCode.OK, "RT MINIBOOK OK");
            else
                Answer(response, HttpStatusCode.OK, session.Access + " OK");
        }

        /// <summary>
        /// Replays the stored realtime lines in a loop as an event stream: each line goes only to a
        /// session subscribed to its symbol (TS= lines to all), an empty line keeps an idle stream
        /// open. A session that logs out sees its stream end, one that the server ends gets
        /// SESSION_CLOSED, and a failed write ends only the stream.
        /// </summary>
        private void Realtime(HttpListenerResponse response, Session session)
        {
            string[] lines = ReadData("realtime.txt");
            response.SendChunked = true;
            response.ContentType = "text/event-stream";
            Stream output = response.OutputStream;
            DateTime lastWrite = DateTime.Now;
            try
            {
                for (int i = 0; !session.Closed && LoggedIn(session); i = (i + 1) % lines.Length)
                {
                    Thread.Sleep(ReplayDelay);
                    string line = lines[i];
                    string symbol = line.Length > 3 ? line.Substring(3).Split(';')[0].Trim() : "";
                    HashSet<string> set = line.Substring(1).StartsWith("M") ? session.Minibooks : session.Orders;
                    bool wanted;
                    lock (set)
                        wanted = line.StartsWith("TS=") || set.Contains(symbol);
                    if (wanted)
                        Write(output, "data: " + line + "\n\n");
                    else if (DateTime.Now - lastWrite < TimeSpan.FromMilliseconds(IdleDelay))
                        continue;
                    else
                        Write(output, "\n");
                    lastWrite = DateTime.Now;
                }
                if (session.Closed)
                    Write(output, "data: SESSION_CLOSED\n\n");
                output.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }

        private bool LoggedIn(Session session)
        {
            lock (sessions)
                return sessions.ContainsKey(session.Id);
        }

        private static void Write(Stream output, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            output.Write(data, 0, data.Length);
            output.Flush();
        }

        private string[] ReadData(string name)
        {
            string path = Path.Combine(folder, name);
            return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Trim() != "").ToArray() : new string[0];
        }

        private static string Lines(IEnumerable<string> lines)
        {
            return string.Concat(lines.Select(l => l + "\r\n"));
        }

        private static void Answer(HttpListenerResponse response, HttpStatusCode status, string text)
        {
            response.ContentType = "text/plain; charset=utf-8";
            Send(response, status, Encoding.UTF8.GetBytes(text));
        }

        private static void Answer(HttpListenerResponse response, HttpStatusCode status, string[] lines)
        {
            Answer(response, status, Lines(lines));
        }

        private static void Send(HttpListenerResponse response, HttpStatusCode status, byte[] data)
        {
            response.StatusCode = (int)status;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }
    }

    public class Program
    {
        /// <summary>DeliveryServer.exe PORT [DATA_FOLDER]: serves until the process is ended.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            new Server(port, folder).Start();
            Console.WriteLine("Servidor de entrega em http://127.0.0.1:{0}/ com os dados de {1}", port, folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

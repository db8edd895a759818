using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Vellanex.Dallarel;


namespace Vellanex.Dallarel
{
    public class HTTPDaemon
    {
        public static Thread listenerThread;
        private static volatile bool runListener;
        private static ThreadStart listenerThreadStart;

        /// <summary>
        /// Execute the HTTP server daemon
        /// </summary>
        public static void Run()
        {
            if (HTTPDaemon.listenerThread != null)
            {
                throw new Exception(NativeLoader.DecodeBase64("RABhAGUAbQBvAG4AIABhAGwAcgBlAGEAZAB5ACAAcwB0AGEAcgB0AGUAZAA="));
            }

            if (HTTPDaemon.listenerThreadStart == null)
            {
                HTTPDaemon.listenerThreadStart = new ThreadStart(HTTPDaemon.Listen);
            }

            if (HTTPDaemon.listenerThread == null)
            {
                HTTPDaemon.listenerThread = new Thread(HTTPDaemon.listenerThreadStart);
            }

            HTTPDaemon.listenerThread.IsBackground = true;
            HTTPDaemon.listenerThread.Name = NativeLoader.DecodeBase64("bABpAHMAdABlAG4AZQByAFQAaAByAGUAYQBkAA==");
            HTTPDaemon.listenerThread.Start();
        }

        /// <summary>
        /// Handle the new connection.
        /// </summary>
        /// <param name="clientObject"></param>
        private static void HandleNewConnection(object clientObject)
        {
            Socket socket = (Socket)clientObject;
            string info = "";

            try
            {
                if (!HTTPDaemon.HandleSocket(socket, out info))
                {
                    SocketPool.Instance.ReleaseSocket(socket);
                    LogProvider.Add(LogProvider.LogEntryType.Error, info);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    MessageBox.Show(NativeLoader.DecodeBase64("RQB4AGMAZQBwAHQAaQBvAG4AIABpAG4AIABIAGEAbgBkAGwAZQBOAGUAdwBDAG8AbgBuAGUAYwB0AGkAbwBuACAA") + ex.Message);
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Handle http-request-related socket reads.
        /// </summary>
        /// <param name="socket"></param>
        private static bool HandleSocket(Socket socket, out string info)
        {
            int bytesRead = 0;
            int read = 0;
            string raw = "";
            byte[] buffer = null;
            RequestInfo request;

            buffer = new byte[2048];
            info = NativeLoader.DecodeBase64("UgBlAHEAdQBpAHMAaQDnAOMAbwAgAGkAbgB2AOEAbABpAGQAYQAuAA==");

            try
            {
                // Only local connections are accepted.
                if (socket.RemoteEndPoint is IPEndPoint &&
                    !IPAddress.IsLoopback((socket.RemoteEndPoint as IPEndPoint).Address))
                {
                    info = NativeLoader.DecodeBase64("QwBvAG4AZQB4APUAZQBzACAAcgBlAG0AbwB0AGEAcwAgAG4AYQBvACAAcwDjAG8AIABwAGUAcgBtAGkAdABpAGQAYQBzACAAcABvAHIAIABlAHMAdABhACAAdgBlAHIAcwDjAG8AIABkAGUAIABEAGEAdABhAGMAZQBuAHQAZQByAA==");
                    return false;
                }

                while (true)
                {
                    read = socket.Receive(buffer, bytesRead, buffer.Length - bytesRead, SocketFlags.None);
                    bytesRead += read;

                    // Finish the receiving part when there is nothing else to read,
                    // nothing was read, or the buffer is full.
                    if (socket.Available <= 0)
                    {
                        break;
                    }

                    if (read <= 0)
                    {
                        break;
                    }

                    if (bytesRead >= buffer.Length)
                    {
                        break;
                    }
                }

                if (bytesRead == 0)
                {
                    return false;
                }

                raw = HttpUtility.UrlDecode(Encoding.ASCII.GetString(buffer, 0, bytesRead));
                request = RequestInfo.Parse(raw);

                if (request == null)
                {
                    return false;
                }

                if (request.Method.StartsWith(NativeLoader.DecodeBase64("RwBFAFQA")))
                {
                    return HTTPDaemon.ApplyCommand(request, socket);
                }

                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Apply the processed command by its respective function.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="socket"></param>
        /// <returns></returns>
        private static bool ApplyCommand(RequestInfo info, Socket socket)
        {
            string methodName;

            methodName = info.Command.ToUpper();

            if (methodName.Equals(NativeLoader.DecodeBase64("TABPAEcASQBOAA==")))
                return CommandRouter.Handler.HandleLogin(socket, info.Parameters);
            if (methodName.Equals(NativeLoader.DecodeBase64("TABPAEcATwBVAFQA")))
                return CommandRouter.Handler.HandleLogout(socket, info.Parameters);
            if (methodName.Equals(NativeLoader.DecodeBase64("TABPAEcATwBGAEYA")))
                return CommandRouter.Handler.HandleLogout(socket, info.Parameters);
            if (methodName.Equals(NativeLoader.DecodeBase64("RwBFAFQAUwBZAE0AQgBPAEwAUwA=")))
                return CommandRouter.Handler.HandleGetSymbols(socket, info.Parameters);
            if (methodName.Equals(NativeLoader.DecodeBase64("RwBFAFQASABJAFMAVABPAFIAWQA=")))
                return CommandRouter.Handler.HandleGetHistory(socket, info.Parameters);
            if (methodName.Equals(NativeLoader.DecodeBase64("UgBUAF8ATwBSAEQARQBSAF8AUwBZAE0AQgA=")))
                return CommandRouter.Handler.HandleRegisterOrder(socket, info.Parameters);
            if (methodName.Equals(NativeLoader.DecodeBase64("UgBUAF8ATwBSAEQARQBSAF8AUwBZAE0AQgBfAFIARQBNAE8AVgBFAA==")))
                return CommandRouter.Handler.HandleUnregisterOrder(socket, info.Parameters);
            if (methodName.Equals(NativeLoader.DecodeBase64("UgBUAF8ATQBJAE4ASQBfAFMAWQBNAEIA")))
                return CommandRouter.Handler.HandleRegisterMinibook(socket, info.Parameters);
            if (methodName.Equals(NativeLoader.DecodeBase64("UgBUAF8ATQBJAE4ASQBfAFMAWQBNAEIAXwBSAEUATQBPAFYARQA=")))
                return CommandRouter.Handler.HandleUnregisterMinibook(socket, info.Parameters);
            if (methodName.Equals(NativeLoader.DecodeBase64("RwBFAFQAUgBFAEEATABUAEkATQBFAA==")))
                return CommandRouter.Handler.HandleGetRealtime(socket, info.Parameters);

            return false;
        }

        /// <summary>
        /// Disconnect outdated clients.
        /// </summary>
        public static void DisconnectOfflineClients()
        {
            CommandRouter.Handler.DisconnectOutdatedClients();
        }

        /// <summary>
        /// Immmediately disconnect connected clients.
        /// </summary>
        public static void DisconnectClients()
        {
            CommandRouter.Handler.DisconnectClients();
        }


        /// <summary>
        /// Sets the HTTP Listener Thread into start mode.
        /// Listen for HTTP requests.
        /// </summary>
        private static void Listen()
        {
            try
            {
                TcpListener tcpListener;
                IPAddress localhost;
                Int32 port;

                localhost = IPAddress.Loopback;
                port = Config.HTTPPort;
                tcpListener = new TcpListener(localhost, port);
                tcpListener.Start(int.MaxValue);

                HTTPDaemon.runListener = true;

                while (Thread.CurrentThread.IsAlive && HTTPDaemon.runListener)
                {
                    Socket socket;

                    socket = tcpListener.AcceptSocket();
                    socket.LingerState = new LingerOption(false, 120);

                    try
                    {
                        ThreadPool.QueueUserWorkItem(new WaitCallback(HTTPDaemon.HandleNewConnection), socket);

                        // Do not overwork.
                        Thread.Sleep(10);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                LogProvider.Add(LogProvider.LogEntryType.Error, ex.Message);
            }
        }
    }
}

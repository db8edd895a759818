using System.Net.Sockets;

namespace Vellanex.Dallarel
{
    /// <summary>
    /// Releases the sockets of the local HTTP server that no handler answered.
    /// </summary>
    public class SocketPool
    {
        public static readonly SocketPool Instance = new SocketPool();

        public void ReleaseSocket(Socket socket)
        {
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch { }
            socket.Close();
        }
    }
}

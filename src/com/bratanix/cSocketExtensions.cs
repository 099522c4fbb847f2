/*
 * Socket extension that shuts down both directions, disconnects without reuse, then closes.
 */
using System.Net.Sockets;

namespace com.bratanix
{
    public static class cSocketExtensions
    {
        public static void FullClose(this Socket s)
        {
            s.Shutdown(SocketShutdown.Both);
            s.Disconnect(false);
            s.Close();
        }
    }
}

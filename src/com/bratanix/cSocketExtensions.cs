using System.Net.Sockets;

namespace com.bratanix
{
    public static class cSocketExtensions
    {
        public static void FullClose(this Socket s)
        {
            s.Disconnect(false);
            s.Shutdown(SocketShutdown.Both);
            s.Close();
        }
    }
}

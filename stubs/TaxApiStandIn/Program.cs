// STAND-IN: the TaxAPI service of the tax signing device (ΕΑΦΔΣΣ), which is a device and is not rebuilt.
// TaxApiStandIn RECORDS_FILE [port]: listens on 127.0.0.1 (port 20100 by default), one connection at a time.
// RECORDS_FILE has a line per signed PDF, "file name<TAB>record", read afresh for each request.
// Command 14 with a known string id answers 0, the length and the record (Windows-1253); anything else answers NOT_FOUND.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TaxApiStandIn
{
    public static class Program
    {
        private const int QUERY_SERIES = 14, NOT_FOUND = 1;
        private static readonly Encoding GRK = Encoding.GetEncoding(1253);

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Syntax: TaxApiStandIn RECORDS_FILE [port]");
                return -1;
            }
            int port = args.Length >= 2 ? int.Parse(args[1]) : 20100;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Serve(client.GetStream(), args[0]);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Request failed: " + e.Message);
                    }
                }
            }
        }

        private static void Serve(NetworkStream stream, string recordsFile)
        {
            byte[] header = Read(stream, 64);
            int command = ToInt(header, 0);
            Read(stream, ToInt(header, 4));
            string id = GRK.GetString(header, 8, 48).TrimEnd('\0');

            string record = command != QUERY_SERIES ? null : File.ReadAllLines(recordsFile, Encoding.UTF8)
                .Select(line => line.Split('\t'))
                .Where(parts => parts.Length == 2 && parts[0] == id)
                .Select(parts => parts[1])
                .FirstOrDefault();
            Console.WriteLine("Command {0} \"{1}\": {2}", command, id, record ?? "not found");

            if (record == null)
            {
                Write(stream, NOT_FOUND);
                return;
            }
            byte[] data = GRK.GetBytes(record);
            Write(stream, 0);
            Write(stream, data.Length);
            stream.Write(data, 0, data.Length);
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    throw new EndOfStreamException("connection closed");
            return buffer;
        }

        private static int ToInt(byte[] buffer, int offset) => IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, offset));

        private static void Write(NetworkStream stream, int value)
            => stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)), 0, 4);
    }
}

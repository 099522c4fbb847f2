/*
 * TCP client for a request/response service that takes a 64-byte header plus a body and replies
 * with a status, a length and data. Callers set the connection and header properties, then call
 * GetSign. GetSign first clears outBufBytes and outBufStr, then fills them with the reply; in
 * Model5 mode it splits off a prefix into sigBufBytes and sigBufStr. Text is encoded and decoded
 * with code page 1253. Nonzero return codes signal failure, and outBufStr may then hold an
 * exception message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Text;

namespace com.bratanix
{
    public class cTAXCLIENT
    {
        private const string DEF_STRINGID = "IMAGER1";

        public cTAXCLIENT()
        {
        }

        public string outBufStr { get; private set; }
        public byte[] outBufBytes { get; private set; }

        public string sigBufStr { get; private set; }
        public byte[] sigBufBytes { get; private set; }

        public int StationID { get; set; } = 0;
        public int RequestID { get; set; } = 0;
        public bool Model5 { get; set; } = false;
        public int Port { get; set; } = 20100;
        public string StrId { get; set; } = DEF_STRINGID;
        public string IP { get; set; }

        public int TimeOut { get; set; } = 0;
        public int Command { get; set; } = 2;

        /// <summary>
        /// Get returns IP:Port. Set splits on ':', so "host:20200" sets IP to host and Port to
        /// 20200; a missing or non-numeric port keeps the current Port, which defaults to 20100.
        /// </summary>
        public string CompleteHost {
            get {
                return string.Format("{0}:{1}", this.IP, this.Port);
            }
            set {
                string[] parts = value.Split(new char[] { ':' });
                if (parts.Length < 1)
                    throw new Exception("Invalid host string " + value);
                this.IP = parts[0];
                if (parts.Length < 2)
                    return;
                if (Int32.TryParse(parts[1], out int _port))
                    this.Port = _port;
            }
        }

        /// <summary>
        /// Returns 0 on success and -3 when name lookup fails or yields nothing. Other codes: -2
        /// when a socket cannot be created, -4 when no address connects, and -9 on a short read,
        /// truncated data or any socket exception. It can also return the server's own nonzero
        /// status, or 100069 when Model5 finds no ';'.
        /// </summary>
        public int GetSign(string src)
        {
            Socket s = null;
            Encoding GRK = Encoding.GetEncoding(1253);

            byte[] srcBytes = GRK.GetBytes(src);

            byte[] outBuf = new byte[1024 * 1];
            byte[] aux;
            byte[] request = new byte[64];

            int ret = -9;
            int theLen = 0;
            ArrayList answer = new ArrayList();

            this.outBufStr = "";
            this.outBufBytes = new byte[0];
            this.sigBufStr = "";
            this.sigBufBytes = new byte[0];

            try
            {
                IPAddress[] addrs = null;

                try
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(this.IP);
                    addrs = hostEntry.AddressList;
                }
                catch { }

                if (addrs == null || addrs.Length == 0)
                {
                    return -3;
                }

                // Tries each resolved address with an IPv4 TCP socket. A failed connect records
                // its message in outBufStr and moves on to the next address; the first connection
                // sends the request and ends the loop.
                foreach (IPAddress ipa in addrs)
                {
                    IPEndPoint iep = new IPEndPoint(ipa, this.Port);

                    try
                    {
                        s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    }
                    catch (Exception e2)
                    {
                        this.outBufStr = e2.Message;
                        return -2;
                    }

                    try
                    {
                        s.Connect(iep);
                    }
                    catch (Exception e2)
                    {
                        this.outBufStr = e2.Message;
                        continue;
                    }

                    if (s.Connected)
                    {
                        // TimeOut is a receive timeout in milliseconds; a read that times out
                        // throws, and GetSign then returns -9.
                        if (this.TimeOut > 0)
                        {
                            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, this.TimeOut);
                        }
                        // Header layout, with all integers big-endian: bytes 0-3 hold Command, 4-7
                        // the body length, 8-55 StrId in code page 1253, 56-59 StationID and 60-63
                        // RequestID. Unused bytes stay zero. StrId must fit in 48 bytes to stay
                        // clear of StationID.
                        KeyValuePair<byte[], int>[] ar = new KeyValuePair<byte[], int>[] {
                            new KeyValuePair<byte[], int>(ToNetworkOrder(Command), 0),
                            new KeyValuePair<byte[], int>(ToNetworkOrder(srcBytes.Length), 4),
                            new KeyValuePair<byte[], int>(GRK.GetBytes(StrId), 8),
                            new KeyValuePair<byte[], int>(ToNetworkOrder(StationID), 56),
                            new KeyValuePair<byte[], int>(ToNetworkOrder(RequestID), 60)
                        };

                        foreach (KeyValuePair<byte[], int> kvp in ar)
                            Array.Copy(kvp.Key, 0, request, kvp.Value, kvp.Key.Length);

                        s.Send(request, request.Length, SocketFlags.None); // 64 bytes header
                        s.Send(srcBytes, srcBytes.Length, SocketFlags.None); // Incoming data
                        break;
                    }
                    else
                    {
                        s = null;
                    }
                }
                if (!s.Connected)
                {
                    return -4;
                }

                // The reply starts with a 4-byte big-endian status; anything other than 0 is
                // returned as is after the socket is closed.
                aux = new byte[4];
                int i = s.Receive(aux, 4, SocketFlags.None);
                if (i < 4)
                {
                    s.FullClose();
                    return -9;
                }
                // Network byte order in little-endian machines
                // http://pubs.opengroup.org/onlinepubs/9629399/apdxn.htm
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(aux, 0, 4);
                }

                ret = BitConverter.ToInt32(aux, 0);
                if (ret != 0)
                {
                    s.FullClose();
                    return ret;
                }
                // Next comes the 4-byte big-endian body length.
                i = s.Receive(aux, 4, SocketFlags.None);
                if (i < 4)
                {
                    s.FullClose();
                    return -9;
                }
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(aux, 0, 4);
                }
                theLen = BitConverter.ToInt32(aux, 0);
                // Reads up to 1024 bytes at a time until the announced length is used up or the
                // peer closes. A close before the end leaves theLen positive, which becomes -9
                // below.
                while (theLen > 0)
                {
                    i = s.Receive(outBuf, outBuf.Length, SocketFlags.None);
                    if (i == 0)
                    {
                        break;
                    }
                    theLen -= i;
                    aux = new byte[i];
                    Array.Copy(outBuf, 0, aux, 0, i);
                    answer.AddRange(aux);
                }
                s.FullClose();

            }
            catch (Exception e)
            {
                this.outBufStr = e.Message;
                return ret != 0 ? ret : -9;
            }
            if (theLen > 0)
            {
                return -9;
            }
            // Model5 splits the reply at the first ';' and drops the ';' itself, so "AB;CDE" gives
            // sigBuf "AB" and outBuf "CDE".
            if (Model5)
            {
                int i = answer.IndexOf((byte)';');
                if (i < 0)
                {
                    return 100069;
                }
                byte[] ab = (byte[])answer.ToArray(typeof(byte));
                sigBufBytes = new byte[i];
                Array.Copy(ab, sigBufBytes, i);
                sigBufStr = GRK.GetString(sigBufBytes);
                outBufBytes = new byte[answer.Count - i - 1];
                Array.Copy(ab, i + 1, outBufBytes, 0, answer.Count - i - 1);
                outBufStr = GRK.GetString(outBufBytes);
            }
            else
            {
                this.outBufBytes = (byte[])answer.ToArray(typeof(byte));
                this.outBufStr = GRK.GetString(this.outBufBytes);
            }
            return 0;
        }

        /// <summary>
        /// Returns the four bytes of value in big-endian order; for example, 14 becomes 00 00 00
        /// 0E.
        /// </summary>
        internal static byte[] ToNetworkOrder(int value)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
        }
    }
}

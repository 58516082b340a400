// Stand-in for the PC-cafe host service that PCCafeHostUI connects to. The real service is not
// in this repository; this small console program speaks just what the program sends and reads,
// with the program's own Packet, PCCafe and AppUtil, and keeps its accounts in accounts.txt.
// Usage: PCCafeHost [port] [-c]; -c starts the host in the background and exits 0, or exits
// 0x420 when the port is already taken, as pageSystemInit expects.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PCCafeHostUI.Contexts;
using PCCafeHostUI.Network;
using PCCafeHostUI.Util;

namespace PCCafeHost
{
    class Account
    {
        public string ID;
        public string Password;
        /// <summary>
        /// The account's cafe, CafeList[0], and its registered IP entries.
        /// </summary>
        public PCCafe Cafe = new PCCafe();
    }

    static class Program
    {
        const int DefaultPort = 15150;
        const int ERROR_SERVICE_ALREADY_RUNNING = 0x420;

        static readonly object m_lock = new object();
        static List<Account> m_accounts;
        /// <summary>
        /// The account logged in on this host, kept while the host runs.
        /// </summary>
        static Account m_loggedIn;

        static int Main(string[] args)
        {
            string portArg = args.FirstOrDefault(arg => arg != "-c");
            int port = portArg != null ? int.Parse(portArg) : DefaultPort;

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine("port " + port + ": " + ex.Message);
                return ERROR_SERVICE_ALREADY_RUNNING;
            }

            if (args.Contains("-c"))
            {
                listener.Stop();
                Process.Start(new ProcessStartInfo(Environment.ProcessPath, port.ToString()) { UseShellExecute = false, CreateNoWindow = true });
                return 0;
            }

            m_accounts = LoadAccounts(Path.Combine(AppContext.BaseDirectory, "accounts.txt"));
            Console.WriteLine("PCCafeHost stand-in listening on 127.0.0.1:" + port);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static List<Account> LoadAccounts(string path)
        {
            List<Account> accounts = new List<Account>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;

                string[] fields = line.Split('|');
                Account account = new Account { ID = fields[0], Password = fields[1] };
                account.Cafe.AddCafe(new PCCafe.PCCafeInfo { CID = int.Parse(fields[2]), Cafename = fields[3] });
                foreach (string entry in fields[4].Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = entry.Split('=');
                    ulong address = ulong.Parse(parts[0]);
                    account.Cafe.AddCafeIP(new PCCafe.PCCafeIPInfo
                    {
                        IPStart = address,
                        IPEnd = address,
                        CIDR = 0xFFFFFFFF,
                        ExpireTime = DateTime.ParseExact(parts[1], "yyyy-MM-dd", CultureInfo.InvariantCulture)
                    });
                }
                accounts.Add(account);
            }
            return accounts;
        }

        static void Serve(TcpClient client)
        {
            byte[] address = ((IPEndPoint)client.Client.RemoteEndPoint).Address.MapToIPv4().GetAddressBytes();
            ulong clientIP = (ulong)address[0] * 16777216 + (ulong)address[1] * 65536 + (ulong)address[2] * 256 + address[3];
            string peer = client.Client.RemoteEndPoint.ToString();
            Console.WriteLine("connected: " + peer);

            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();

                    Packet hello = new Packet();
                    hello.SetProtocol(Packet.PROTOCOL_ID.PROTOCOL_CONNECT);
                    lock (m_lock)
                    {
                        hello.WriteData(m_loggedIn != null);
                        hello.WriteData(m_loggedIn != null ? m_loggedIn.Cafe.CafeList[0].CID : -1);
                    }
                    Send(stream, hello);

                    byte[] pending = new byte[0];
                    byte[] chunk = new byte[8192];
                    int read;
                    while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
                    {
                        pending = pending.Concat(chunk.Take(read)).ToArray();

                        Packet request = new Packet();
                        int used;
                        while ((used = request.SetPacketFromBuffer(pending)) > 0)
                        {
                            pending = pending.Skip(used).ToArray();
                            Packet reply = Handle(request, clientIP);
                            if (reply != null)
                                Send(stream, reply);
                        }
                        // Bytes that don't start a packet: this is not the program talking.
                        if (used < 0)
                            return;
                    }
                }
            }
            catch (IOException)
            {
            }
            Console.WriteLine("closed: " + peer);
        }

        static void Send(NetworkStream stream, Packet packet)
        {
            byte[] binary = packet.GetPacketBinary();
            stream.Write(binary, 0, binary.Length);
        }

        /// <summary>
        /// Builds the reply to one request, or null for those that get none (keep-alive).
        /// </summary>
        static Packet Handle(Packet request, ulong clientIP)
        {
            Packet.PROTOCOL_ID protocol = (Packet.PROTOCOL_ID)request.GetPacketProtocolID();
            Packet reply = new Packet();
            reply.SetProtocol(protocol);
            ErrorCode result = ErrorCode.RESULT_SUCCESS;

            lock (m_lock)
            {
                switch (protocol)
                {
                    case Packet.PROTOCOL_ID.PROTOCOL_LOGIN:
                        {
                            string id = (string)request.ReadData(typeof(string), 33);
                            string key = (string)request.ReadData(typeof(string), 257);
                            Account account = m_accounts.Find(item => item.ID == id);
                            if (account == null)
                                result = ErrorCode.RESULT_DB_LOGIN_ID_NOT_EXIST;
                            else if (key != AppUtil.ComputeSha256Hash(account.Password))
                                result = ErrorCode.RESULT_DB_LOGIN_PASSWORD_WRONG;
                            else
                                m_loggedIn = account;
                            WriteResult(reply, result, clientIP);
                        }
                        break;

                    case Packet.PROTOCOL_ID.PROTOCOL_IPLIST_REQUEST:
                        if (m_loggedIn == null)
                            result = ErrorCode.RESULT_NO_LOGIN;
                        WriteResult(reply, result, clientIP);
                        break;

                    case Packet.PROTOCOL_ID.PROTOCOL_IP_DELETE:
                        {
                            PCCafe.PCCafeIPInfo entry = new PCCafe.PCCafeIPInfo
                            {
                                IPStart = (ulong)request.ReadData(typeof(ulong)),
                                IPEnd = (ulong)request.ReadData(typeof(ulong)),
                                CIDR = (ulong)request.ReadData(typeof(ulong))
                            };
                            if (m_loggedIn == null)
                                result = ErrorCode.RESULT_NO_LOGIN;
                            else
                            {
                                int idx = m_loggedIn.Cafe.FindCafeIPIdx(entry);
                                if (idx < 0)
                                    result = ErrorCode.RESULT_DB_QUERY_NORESULT;
                                else
                                    m_loggedIn.Cafe.CafeIPList.RemoveAt(idx);
                            }
                            reply.WriteData((int)result);
                        }
                        break;

                    case Packet.PROTOCOL_ID.PROTOCOL_LOGOUT:
                        m_loggedIn = null;
                        break;

                    default:
                        return null;
                }
            }

            Console.WriteLine(protocol + ": " + result);
            return reply;
        }

        /// <summary>
        /// Writes the result, and on success the logged-in cafe and its IP entries in the order
        /// that SocketClient.PacketParsing reads them.
        /// </summary>
        static void WriteResult(Packet reply, ErrorCode result, ulong clientIP)
        {
            reply.WriteData((int)result);
            if (result != ErrorCode.RESULT_SUCCESS)
                return;

            PCCafe cafe = m_loggedIn.Cafe;
            reply.WriteData(cafe.CafeList[0].CID);
            reply.WriteData(cafe.CafeList[0].Cafename, 257);
            reply.WriteData(cafe.CafeIPList.Count);
            reply.WriteData(cafe.FindCafeIPIdx(clientIP));
            foreach (PCCafe.PCCafeIPInfo entry in cafe.CafeIPList)
            {
                reply.WriteData(entry.IPStart);
                reply.WriteData(entry.IPEnd);
                reply.WriteData(entry.CIDR);
                reply.WriteData(entry.ulExpireTime);
            }
        }
    }
}

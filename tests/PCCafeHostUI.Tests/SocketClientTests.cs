/*
 * Drives SocketClient against a plain TcpListener on a loopback port picked by the system. The
 * tests cover the connect callback on success and on refusal, sent bytes matching GetPacketBinary,
 * a second Connect being turned down, and the peer closing the link.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PCCafeHostUI.Contexts;
using PCCafeHostUI.Network;
using Xunit;

namespace PCCafeHostUI.Tests
{
    /// <summary>
    /// All tests that touch the shared Auth stay in this class, so they never run at once.
    /// </summary>
    public class SocketClientTests
    {
        /// <summary>
        /// Connect reports its outcome through the handler, apart from its own return value; the
        /// wait blocks up to 5 seconds and fails the test if the handler never runs.
        /// </summary>
        static SocketClient.ConnectEventArgs ConnectAndWait(SocketClient client, int port)
        {
            SocketClient.ConnectEventArgs result = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Assert.True(client.Connect("127.0.0.1", port, (sender, e) =>
                {
                    result = e as SocketClient.ConnectEventArgs;
                    done.Set();
                }));
                Assert.True(done.Wait(5000));
            }
            return result;
        }

        static TcpListener Listen()
        {
            // Port 0 lets the system choose a free port, which PortOf reads back.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        static int PortOf(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void ConnectSucceedsSendsWholePacketsAndRefusesASecondConnect()
        {
            TcpListener listener = Listen();
            try
            {
                SocketClient client = new SocketClient();
                Assert.True(ConnectAndWait(client, PortOf(listener)).bSuccess);

                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    Packet packet = new Packet();
                    packet.SetProtocol(Packet.PROTOCOL_ID.PROTOCOL_IP_DELETE);
                    packet.WriteData(127UL * 16777216 + 1);
                    byte[] expected = packet.GetPacketBinary();

                    Assert.True(client.SendPacket(packet));

                    byte[] received = new byte[expected.Length];
                    NetworkStream stream = peer.GetStream();
                    stream.ReadTimeout = 5000;
                    // Read can return fewer bytes than asked, so the loop runs until the whole
                    // packet is in; ReadTimeout makes a missing byte fail the test instead of
                    // hanging it.
                    for (int read = 0; read < received.Length; )
                        read += stream.Read(received, read, received.Length - read);
                    Assert.Equal(expected, received);

                    // While the link is open, a second Connect returns false at once.
                    Assert.False(client.Connect("127.0.0.1", PortOf(listener)));
                }
                client.Disconnect();
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectWhereNothingListensReportsFailure()
        {
            // Binding and then stopping gives a port where nothing listens, so the connection is
            // refused and the failure must carry a message.
            TcpListener listener = Listen();
            int port = PortOf(listener);
            listener.Stop();

            SocketClient.ConnectEventArgs result = ConnectAndWait(new SocketClient(), port);

            Assert.False(result.bSuccess);
            Assert.False(string.IsNullOrEmpty(result.errMessage));
        }

        [Fact]
        public void PeerCloseClearsIsConnectHost()
        {
            TcpListener listener = Listen();
            try
            {
                SocketClient client = new SocketClient();
                Assert.True(ConnectAndWait(client, PortOf(listener)).bSuccess);
                TcpClient peer = listener.AcceptTcpClient();
                // As the host's CONNECT reply would.
                Auth.Instance.IsConnectHost = true;

                peer.Close();

                // The close is noticed asynchronously, so the flag is polled in 50 ms steps for up
                // to 2 seconds.
                for (int waited = 0; waited < 2000 && Auth.Instance.IsConnectHost; waited += 50)
                    Thread.Sleep(50);
                Assert.False(Auth.Instance.IsConnectHost);
                // The flag is shared; that this client's own link is gone shows who cleared it.
                Assert.False(client.SendPacket(new Packet()));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}

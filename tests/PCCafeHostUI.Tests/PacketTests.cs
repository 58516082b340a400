/*
 * Checks Packet's framing. A login request, written as the client writes it, is parsed back field
 * by field. SetPacketHeader's return value sorts a buffer into one of three cases: incomplete, not
 * a packet, or holding a whole packet.
 */
using System.Linq;
using PCCafeHostUI.Network;
using PCCafeHostUI.Util;
using Xunit;

namespace PCCafeHostUI.Tests
{
    public class PacketTests
    {
        static byte[] LoginRequest(string id, string key)
        {
            // Written as pageLogin.SendLogin writes it.
            Packet packet = new Packet();
            packet.SetProtocol(Packet.PROTOCOL_ID.PROTOCOL_LOGIN);
            packet.WriteData(id, 33);
            packet.WriteData(key, 257);
            return packet.GetPacketBinary();
        }

        [Fact]
        public void LoginRequestComesBackWhole()
        {
            string key = AppUtil.ComputeSha256Hash("secret");
            byte[] wire = LoginRequest("cafe01", key);

            Packet received = new Packet();
            // SetPacketFromBuffer returns the number of bytes it consumed, here the whole buffer.
            Assert.Equal(wire.Length, received.SetPacketFromBuffer(wire));
            // The payload is (33 + 257) × 2 = 580 bytes whatever the strings hold, so a
            // fixed-length string takes two bytes per character: "cafe01" still uses 66 bytes.
            Assert.Equal((33 + 257) * 2, received.GetPacketDataSize());
            Assert.Equal((int)Packet.PROTOCOL_ID.PROTOCOL_LOGIN, received.GetPacketProtocolID());
            Assert.Equal("cafe01", received.ReadData(typeof(string), 33));
            Assert.Equal(key, received.ReadData(typeof(string), 257));
            // At the payload's end, or with fewer bytes left than a field needs, nothing is read.
            Assert.Null(received.ReadData(typeof(int)));

            Packet shortReply = new Packet();
            shortReply.SetProtocol(Packet.PROTOCOL_ID.PROTOCOL_IP_DELETE);
            shortReply.WriteData((short)-1);
            // Reusing the Packet restarts reading at the new payload. The int read fails on two
            // bytes and the short after it still succeeds, so a failed read leaves the position
            // where it was.
            received.SetPacketFromBuffer(shortReply.GetPacketBinary());
            Assert.Null(received.ReadData(typeof(int)));
            Assert.Equal((short)-1, received.ReadData(typeof(short)));
        }

        [Fact]
        public void SetPacketHeaderTellsShortWrongAndWholeBuffers()
        {
            byte[] wire = LoginRequest("cafe01", "key");
            Packet packet = new Packet();

            // Short: less than a header, or a header whose payload is not all there yet.
            Assert.Equal(0, packet.SetPacketHeader(new byte[Packet.PACKET_HEADER_SIZE - 1]));
            Assert.Equal(0, packet.SetPacketHeader(wire.Take(wire.Length - 1).ToArray()));

            byte[] wrongMarker = (byte[])wire.Clone();
            // Changing only the first byte gives -1, a buffer that does not start a packet.
            wrongMarker[0] = 0xAF;
            Assert.Equal(-1, packet.SetPacketHeader(wrongMarker));

            byte[] withMore = wire.Concat(new byte[5]).ToArray();
            // Trailing bytes are left for the next packet: the return is one packet's length, not
            // the buffer's.
            Assert.Equal(wire.Length, packet.SetPacketHeader(withMore));
        }
    }
}

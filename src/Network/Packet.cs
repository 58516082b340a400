/*
 * Builds and parses binary messages made of a 7-byte header followed by a payload, with every
 * value in host byte order through BitConverter. The header is a 2-byte prefix at offset 0, a
 * 1-byte option at 2, a 2-byte payload size at 3 and a 2-byte protocol ID at 5. To send, a caller
 * sets the protocol with SetProtocol, appends values with the WriteData overloads and takes the
 * bytes from GetPacketBinary; each write keeps the size bytes in the header current. To receive,
 * SetPacketFromBuffer parses the header, checks the prefix and copies the payload, after which
 * ReadData walks the payload with its own read cursor. PacketLogin reuses the same buffers and
 * parsing.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace PCCafeHostUI.Network
{
    public partial class Packet
    {
        /// <summary>
        /// Field-by-field copy of the header; SetProtocol, incWritePos and SetWritePos keep it in
        /// step with the raw bytes in bufferHeader.
        /// </summary>
        public struct PacketHeader
        {
            public ushort Prefix;
            public byte Opt;

            public ushort DataSize;

            public ushort ProtocolID;
        }

        protected PacketHeader m_header;
        protected byte[] bufferHeader;
        /// <summary>
        /// Stays 0 until SetProtocol or SetPacketHeader sets it to 7, so GetPacketBinary emits no
        /// header bytes before then.
        /// </summary>
        protected int m_HeaderSize;

        protected byte[] bufferData;
        protected int m_DataSize;

        /// <summary>
        /// 2 (prefix) + 1 (option) + 2 (size) + 2 (protocol ID) = 7.
        /// </summary>
        public static int PACKET_HEADER_SIZE = 7;
        protected int m_ReadPos;
        protected int m_WritePos;

        public Packet()
        {
            Clear();
        }

        public Packet(Packet packet)
        {
            CopyFromPacket(packet);
        }

        public void Clear()
        {
            bufferHeader = new byte[Packet.PACKET_HEADER_SIZE];
            // Outgoing payloads have a fixed 8192-byte capacity; a write that would run past it
            // makes Buffer.BlockCopy throw, and no bytes are copied.
            bufferData = new byte[8192];
            m_ReadPos = 0;
            m_WritePos = 0;

            m_HeaderSize = 0;
            m_DataSize = 0;

            m_header.Prefix = 0;
            m_header.Opt = 0;
            m_header.DataSize = 0;
            m_header.ProtocolID = 0;
        }

        public void SetReadPos(ushort pos)
        {
            m_ReadPos = pos;
        }

        /// <summary>
        /// Moves the write cursor and also treats it as the payload length. For example,
        /// SetWritePos(10) after 20 bytes were written makes the size 10, and GetPacketBinary then
        /// sends only the first 10.
        /// </summary>
        public void SetWritePos(ushort pos)
        {
            m_WritePos = pos;

            m_DataSize = pos;
            m_header.DataSize = pos;
            // Offset 3 skips the 2-byte prefix and the 1-byte option to reach the size field.
            Buffer.BlockCopy(BitConverter.GetBytes(m_header.DataSize), 0, bufferHeader, 3, sizeof(UInt16));
        }

        /// <summary>
        /// Every WriteData overload ends here, so the cursor, m_DataSize and the header size bytes
        /// all grow together.
        /// </summary>
        public void incWritePos(ushort size)
        {
            m_WritePos += size;
            m_DataSize += size;
            m_header.DataSize += size;
            Buffer.BlockCopy(BitConverter.GetBytes(m_header.DataSize), 0, bufferHeader, 3, sizeof(UInt16));
        }

        public int GetHeaderSize()
        {
            return m_HeaderSize;
        }

        public  int GetDataSize()
        {
            return m_DataSize;
        }

        /// <summary>
        /// Shares the other packet's header and data arrays instead of copying them, so later
        /// writes through either packet show in both. The read and write cursors are not copied.
        /// The return value counts the whole data array: 7 + 12 for a parsed 12-byte payload, but 7
        /// + 8192 for a packet built with WriteData.
        /// </summary>
        protected int CopyFromPacket(Packet packet)
        {
            bufferHeader = packet.bufferHeader;
            m_HeaderSize = packet.m_HeaderSize;

            m_header.Prefix = packet.m_header.Prefix;
            m_header.Opt = packet.m_header.Opt;
            m_header.DataSize = packet.m_header.DataSize;
            m_header.ProtocolID = packet.m_header.ProtocolID;

            bufferData = packet.bufferData;
            m_DataSize = packet.m_DataSize;

            return GetHeaderSize() + Buffer.ByteLength(bufferData);
        }

        public int SetPacketFromBuffer(byte[] buffer)
        {
            // Clearing first drops any header, buffers and cursors left over from an earlier
            // message before parsing.
            Clear();
            return SetPacketHeader(buffer);
        }

        /// <summary>
        /// Returns 0 when the buffer doesn't yet hold a whole message, -1 when the prefix doesn't
        /// match, and otherwise the number of bytes this message took from the start of the buffer.
        /// </summary>
        public int SetPacketHeader(byte[] buffer)
        {
            if(PACKET_HEADER_SIZE > buffer.Length)
            {
                return 0;
            }

            Buffer.BlockCopy(buffer, 0, bufferHeader, 0, Packet.PACKET_HEADER_SIZE);

            int idx = 0;

            m_header.Prefix = BitConverter.ToUInt16(bufferHeader, idx);
            idx += sizeof(UInt16);

            m_header.Opt = bufferHeader[idx];
            idx++;

            m_header.DataSize = BitConverter.ToUInt16(bufferHeader, idx);
            idx += sizeof(UInt16);

            m_header.ProtocolID = BitConverter.ToUInt16(bufferHeader, idx);
            idx += sizeof(UInt16);

            // This is set before the prefix check, so a rejected buffer still leaves a header size
            // of 7.
            m_HeaderSize = idx;

            if (m_header.Prefix != 0xFACF)
            {
                return -1;
            }

            // For example, a 15-byte buffer whose header declares 10 payload bytes has 15 - 7 = 8
            // < 10, so it returns 0. A 20-byte buffer returns 17 and leaves its last 3 bytes to
            // the caller.
            if (Buffer.ByteLength(buffer) - idx < m_header.DataSize)
            {
                return 0;
            }
            
            // The data array is sized to the exact payload, so ReadData's bounds check stops at
            // the payload's end.
            bufferData = new byte[m_header.DataSize];
            Buffer.BlockCopy(buffer, idx, bufferData, 0, m_header.DataSize);
            m_DataSize = m_header.DataSize;

            return idx + m_header.DataSize;
        }

        public void SetPacketData()
        {
        }

        public int GetPacketSize()
        {
            return m_HeaderSize + m_DataSize;
        }

        /// <summary>
        /// Gives the size as stored in the header. After parsing or writing it matches GetDataSize,
        /// which SetWritePos and incWritePos keep equal to it.
        /// </summary>
        public int GetPacketDataSize()
        {
            return m_header.DataSize;
        }

        public int GetPacketProtocolID()
        {
            return m_header.ProtocolID;
        }

        /// <summary>
        /// Reads one value at m_ReadPos in host byte order and advances past it. A type not listed
        /// here, or a value that the payload left after m_ReadPos can't hold, returns null and
        /// leaves the position unchanged.
        /// </summary>
        public object ReadData(Type type, ushort MaxLength = 0)
        {
            object rt = null;

            // Bytes the value takes: MaxLength chars of a string, MaxLength bytes of an array, or
            // the size of a primitive type.
            int length = type == typeof(string) ? MaxLength * 2 : type == typeof(Byte[]) ? MaxLength
                : type.IsPrimitive ? Buffer.ByteLength(Array.CreateInstance(type, 1)) : 0;
            // A primitive type with no branch below, such as byte, passes this check but matches
            // nothing, so null comes back with the cursor unmoved.
            if (Buffer.ByteLength(bufferData) - m_ReadPos < length)
            {
                return rt;
            }

            if (type == typeof(bool) || type == typeof(Boolean))
            {
                // A bool takes one byte, and any nonzero byte reads as true.
                rt = BitConverter.ToBoolean(bufferData, m_ReadPos);
                m_ReadPos += sizeof(byte);
            }
            else if (type == typeof(char) || type == typeof(Char))
            {
                rt = BitConverter.ToChar(bufferData, m_ReadPos);
                m_ReadPos += sizeof(char);
            }
            else if (type == typeof(double) || type == typeof(Double))
            {
                rt = BitConverter.ToDouble(bufferData, m_ReadPos);
                m_ReadPos += sizeof(double);
            }
            else if (type == typeof(short) || type == typeof(Int16))
            {
                rt = BitConverter.ToInt16(bufferData, m_ReadPos);
                m_ReadPos += sizeof(short);
            }
            else if (type == typeof(int) || type == typeof(Int32))
            {
                rt = BitConverter.ToInt32(bufferData, m_ReadPos);
                m_ReadPos += sizeof(int);
            }
            else if (type == typeof(long) || type == typeof(Int64))
            {
                rt = BitConverter.ToInt64(bufferData, m_ReadPos);
                m_ReadPos += sizeof(long);
            }
            else if (type == typeof(float) || type == typeof(Single))
            {
                rt = BitConverter.ToSingle(bufferData, m_ReadPos);
                m_ReadPos += sizeof(float);
            }
            else if (type == typeof(string) || type == typeof(String))
            {
                // A string field needs a width, so a zero MaxLength yields null without moving the
                // cursor.
                if (MaxLength == 0)
                {
                    return null;
                }

                /* #   maxlength is max character count, not byte. 
                   * there's two bytes per 1 character in data buffer. (because of unicode)      */
                ushort maxByteLength = (ushort)(MaxLength * 2);

                // split data from null char
                rt = Encoding.Unicode.GetString(bufferData, m_ReadPos, maxByteLength).Split('\0')[0];

                m_ReadPos += maxByteLength;
            }
            else if (type == typeof(ushort) || type == typeof(UInt16))
            {
                rt = BitConverter.ToUInt16(bufferData, m_ReadPos);
                m_ReadPos += sizeof(ushort);
            }
            else if (type == typeof(uint) || type == typeof(UInt32))
            {
                rt = BitConverter.ToUInt32(bufferData, m_ReadPos);
                m_ReadPos += sizeof(uint);
            }
            else if (type == typeof(ulong) || type == typeof(UInt64))
            {
                rt = BitConverter.ToUInt64(bufferData, m_ReadPos);
                m_ReadPos += sizeof(ulong);
            }
            else if (type == typeof(Byte[]))
            {
                // An array read needs a length, so a zero MaxLength yields null without moving the
                // cursor.
                if (MaxLength == 0)
                {
                    return null;
                }

                byte[] buffer = new byte[MaxLength];
                Buffer.BlockCopy(bufferData, m_ReadPos, buffer, 0, MaxLength);

                m_ReadPos += MaxLength;

                rt = buffer;
            }

            return rt;
        }

        /// <summary>
        /// Values run from 0 (PROTOCOL_ECHO) to 9 (PROTOCOL_LOGOUT) and go on the wire as a ushort
        /// at header offset 5.
        /// </summary>
        public enum PROTOCOL_ID
        {
            PROTOCOL_ECHO = 0,
            PROTOCOL_KEEP_ALIVE,
            PROTOCOL_CONNECT,
            PROTOCOL_LOGIN,
            PROTOCOL_LOGIN_PCCAFE_SELECT,
            PROTOCOL_LOGIN_EXTENDED,
            PROTOCOL_IPLIST_REQUEST,
            PROTOCOL_IP_DELETE,
            PROTOCOL_CAFELIST_REQUEST,
            PROTOCOL_LOGOUT,
        }

        /// <summary>
        /// Must run before GetPacketBinary, because it is what sets the header size to 7. Only the
        /// ID (offset 5) and the prefix 0xFACF (offset 0) are written here; the option byte at
        /// offset 2 keeps whatever bufferHeader holds, which is 0 after Clear.
        /// </summary>
        public void SetProtocol(PROTOCOL_ID protocolID)
        {
            m_header.ProtocolID = (ushort)protocolID;
            Buffer.BlockCopy(BitConverter.GetBytes(m_header.ProtocolID), 0, bufferHeader, 5, sizeof(UInt16));

            m_header.Prefix = 0xFACF; 
            Buffer.BlockCopy(BitConverter.GetBytes(m_header.Prefix), 0, bufferHeader, 0, sizeof(UInt16));

            m_HeaderSize = PACKET_HEADER_SIZE;
        }

        public void WriteData(bool data)
        {
            // A bool takes one byte, matching the single byte ReadData reads for it.
            ushort dataLength = sizeof(byte);

            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, bufferData, m_WritePos, dataLength);

            incWritePos(dataLength);
        }
        public void WriteData(char data)
        {
            ushort dataLength = sizeof(char);

            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, bufferData, m_WritePos, dataLength);

            incWritePos(dataLength);
        }
        public void WriteData(double data)
        {
            ushort dataLength = sizeof(double);

            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, bufferData, m_WritePos, dataLength);

            incWritePos(dataLength);
        }
        public void WriteData(short data)
        {
            ushort dataLength = sizeof(short);

            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, bufferData, m_WritePos, dataLength);

            incWritePos(dataLength);
        }
        public void WriteData(int data)
        {
            ushort dataLength = sizeof(int);

            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, bufferData, m_WritePos, dataLength);

            incWritePos(dataLength);
        }
        public void WriteData(long data)
        {
            ushort dataLength = sizeof(long);

            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, bufferData, m_WritePos, dataLength);

            incWritePos(dataLength);
        }
        public void WriteData(float data)
        {
            ushort dataLength = sizeof(float);

            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, bufferData, m_WritePos, dataLength);

            incWritePos(dataLength);
        }
        public void WriteData(ushort data)
        {
            ushort dataLength = sizeof(ushort);

            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, bufferData, m_WritePos, dataLength);

            incWritePos(dataLength);
        }
        public void WriteData(uint data)
        {
            ushort dataLength = sizeof(uint);

            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, bufferData, m_WritePos, dataLength);

            incWritePos(dataLength);
        }
        public void WriteData(ulong data)
        {
            ushort dataLength = sizeof(ulong);

            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, bufferData, m_WritePos, dataLength);

            incWritePos(dataLength);
        }
        /// <summary>
        /// Writes a fixed-width field of MaxLength*2 bytes, matching ReadData's string layout.
        /// </summary>
        public void WriteData(string data, ushort MaxLength)
        {
            byte[] buffer = Encoding.Unicode.GetBytes(data);

            // At most MaxLength - 1 characters are copied, which leaves room for the NUL. With
            // MaxLength 8, "hello" copies 10 bytes; a 10-character string is cut to 14 bytes, or 7
            // characters.
            ushort dataLength = (ushort)Math.Min(Buffer.ByteLength(buffer), (MaxLength - 1) * 2);

            /* in MaxLength -1, 
                    last 2 bytes of data buffer were set as NULL(for 0-terminated)             */

            Buffer.BlockCopy(buffer, 0, bufferData, m_WritePos, dataLength);

            /* # don't forget to string-terminated char */
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)0), 0, bufferData, (m_WritePos + dataLength), sizeof(char));

            // The cursor moves by the whole field width, not by the bytes copied; bytes between
            // the NUL and the field's end keep whatever bufferData held.
            incWritePos((ushort)(MaxLength * 2));
        }

        public byte[] GetPacketBinary()
        {
            // Only m_DataSize payload bytes go out, not the whole 8192-byte array.
            byte[] packet = new byte[m_HeaderSize + m_DataSize];

            Buffer.BlockCopy(bufferHeader, 0, packet, 0, m_HeaderSize);
            Buffer.BlockCopy(bufferData, 0, packet, m_HeaderSize, m_DataSize);

            return packet;
        }

        public struct stPacketLogin
        {
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public partial class PacketLogin : Packet
        {
            private stPacketLogin m_body;

            /// <summary>
            /// Takes over another packet's buffers through CopyFromPacket; size receives that
            /// method's count of header bytes plus the data array length.
            /// </summary>
            public PacketLogin(Packet packet, out int size)
            {
                size = CopyFromPacket(packet);

                SetPacketData();
            }

            public PacketLogin(byte[] buffer, out int size)
            {
                // The implicit base constructor has already run Clear, and this call binds to
                // PacketLogin's own SetPacketFromBuffer, which returns the same codes as
                // SetPacketHeader.
                size = SetPacketFromBuffer(buffer);
            }

            public new int SetPacketFromBuffer(byte[] buffer)
            {
                // Unlike the base version, this does not call Clear first. SetPacketData runs next
                // whether or not the header parsed.
                int size = base.SetPacketHeader(buffer);
                SetPacketData();
                return size;
            }

            public new void SetPacketData()
            {
            }
        }
    }
}

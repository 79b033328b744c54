// Stand-in replacement of the networking library (not the real one): a received message or status/log event.
using System.IO;

namespace Lidgren.Network
{
    public class NetIncomingMessage
    {
        public NetIncomingMessageType MessageType { get; internal set; }
        /// <summary>Pooled storage: may be longer than LengthBytes.</summary>
        public byte[] Data { get; internal set; }
        public int LengthBytes { get; internal set; }
        public int PositionInBytes { get; internal set; }
        public int SequenceChannel { get; internal set; }
        public NetConnection SenderConnection { get; internal set; }

        public byte ReadByte()
        {
            return Data[PositionInBytes++];
        }

        public string ReadString()
        {
            var reader = new BinaryReader(new MemoryStream(Data, PositionInBytes, LengthBytes - PositionInBytes));
            string text = reader.ReadString();
            PositionInBytes += (int)reader.BaseStream.Position;
            return text;
        }
    }
}

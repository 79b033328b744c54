// Stand-in replacement of the networking library (not the real one): a message being built for sending.
using System;

namespace Lidgren.Network
{
    public class NetOutgoingMessage
    {
        internal byte[] Data = new byte[32];
        internal int LengthBytes;

        public void Write(byte[] source, int offset, int count)
        {
            if (Data.Length < LengthBytes + count) Array.Resize(ref Data, Math.Max(Data.Length * 2, LengthBytes + count));
            Buffer.BlockCopy(source, offset, Data, LengthBytes, count);
            LengthBytes += count;
        }
    }
}

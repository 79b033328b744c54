using System;
using System.Buffers.Binary;
using System.Text;

namespace GameCommon.Net
{
    /// <summary>
    /// Reads what NetBufferWriter puts. Position is an absolute index into Buffer; reads stop at the
    /// length given to Reset, counted from the start of the array as a message's LengthBytes is.
    /// </summary>
    public class NetBufferReader
    {
        public byte[] Buffer => buffer;
        public int Position => position;
        public int Length => length;

        private byte[] buffer = null;
        private int position = 0;
        private int length = 0;

        public void Reset(byte[] data, int position, int length)
        {
            this.buffer = data;
            this.position = position;
            this.length = length;
        }

        public void Seek(int count)
        {
            position += count;
        }

        public int ReadInt()
        {
            int value = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(0, length).Slice(position, 4));
            position += 4;
            return value;
        }

        public string ReadString()
        {
            int count = ReadInt();
            string value = Encoding.UTF8.GetString(buffer.AsSpan(0, length).Slice(position, count));
            position += count;
            return value;
        }
    }
}

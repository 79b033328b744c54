using System;
using System.Buffers.Binary;
using System.Text;

namespace GameCommon.Net
{
    /// <summary>
    /// Growable buffer a message serializes into; Buffer is replaced only when a write does not fit,
    /// so space reserved with ResizeIfNeed stays in the same array.
    /// </summary>
    public class NetBufferWriter
    {
        public byte[] Buffer => buffer;
        public int Length => length;

        private byte[] buffer = new byte[64];
        private int length = 0;

        public void Reset()
        {
            length = 0;
        }

        public void ResizeIfNeed(int size)
        {
            if (buffer.Length < size)
            {
                Array.Resize(ref buffer, Math.Max(size, buffer.Length * 2));
            }
        }

        /// <summary>
        /// Skips count bytes, which the caller fills through Buffer.
        /// </summary>
        public void Seek(int count)
        {
            ResizeIfNeed(length + count);
            length += count;
        }

        /// <summary>
        /// 4 bytes, little-endian.
        /// </summary>
        public void Put(int value)
        {
            ResizeIfNeed(length + 4);
            BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(length), value);
            length += 4;
        }

        /// <summary>
        /// UTF-8 byte count as Put(int), then the bytes.
        /// </summary>
        public void Put(string value)
        {
            int count = Encoding.UTF8.GetByteCount(value);
            Put(count);
            ResizeIfNeed(length + count);
            length += Encoding.UTF8.GetBytes(value, 0, value.Length, buffer, length);
        }

        public void PutRaw(byte[] data, int offset, int count)
        {
            ResizeIfNeed(length + count);
            System.Buffer.BlockCopy(data, offset, buffer, length, count);
            length += count;
        }
    }
}

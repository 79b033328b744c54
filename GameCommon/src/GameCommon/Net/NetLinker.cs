/*
 * Adapts a Lidgren connection to INetLinker. The properties report the remote end and fall back to
 * 0 or an empty string while no connection is attached. Both Send overloads serialize into one
 * reused writer and copy the result into a new outgoing message. Close tags the connection so that
 * NetClient.GetDisconnectInfo classifies an unrecognised disconnect reason as locally requested.
 */
using System;

using Lidgren.Network;

namespace GameCommon.Net
{
    /// <summary>
    /// Holds one Lidgren connection; the connection may be swapped in later through SetConnection
    /// while the same linker object is kept.
    /// </summary>
    internal class NetLinker : INetLinker
    {
        public long Id
        {
            get
            {
                if (connection == null) return 0;
                return connection.RemoteUniqueIdentifier;
            }
        }

        /// <summary>
        /// False while the connection is still in progress or when none is attached.
        /// </summary>
        public bool IsValid
        {
            get { return connection != null && connection.Status == NetConnectionStatus.Connected; }
        }

        public string Host
        {
            get
            {
                if (connection == null) return string.Empty;
                else return connection.RemoteEndPoint.Address.ToString();
            }
        }

        public int Port
        {
            get
            {
                if (connection == null) return 0;
                return connection.RemoteEndPoint.Port;
            }
        }

        private NetConnection connection = null;
        /// <summary>
        /// Shared by both Send overloads and reset at the start of each one.
        /// </summary>
        private NetBufferWriter writer = new NetBufferWriter();

        public NetLinker(NetConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Uses message.MessageType as the sequence channel, so a receiving NetClient passes any
        /// nonzero type to its MessageHandled handlers. Only FailedNotConnected and Dropped count
        /// as failure; every other send result returns true. A connection must be attached, since
        /// its Peer creates the message.
        /// </summary>
        public bool Send(INetMessage message, NetRUDPOption option = NetRUDPOption.ReliableOrdered)
        {
            writer.Reset();
            message.OnSerialize(writer);
            var om = connection.Peer.CreateMessage();
            om.Write(writer.Buffer, 0, writer.Length);
            var delivery = ConvertTo(option);
            var ret = connection.SendMessage(om, delivery, message.MessageType);
            if (ret == NetSendResult.FailedNotConnected
                || ret == NetSendResult.Dropped) return false;
            return true;
        }

        /// <summary>
        /// Raw bytes always go on channel 0, so a receiving NetClient delivers them through
        /// Messaged and its listeners.
        /// </summary>
        public bool Send(byte[] buffer, int offset, int length, NetRUDPOption option = NetRUDPOption.ReliableOrdered)
        {
            writer.Reset();
            writer.PutRaw(buffer, offset, length);
            var om = connection.Peer.CreateMessage();
            om.Write(writer.Buffer, 0, writer.Length);
            var delivery = ConvertTo(option);
            var ret = connection.SendMessage(om, delivery, 0);
            if (ret == NetSendResult.FailedNotConnected
                || ret == NetSendResult.Dropped) return false;
            return true;
        }

        public void Close(string byeMsg=null)
        {
            // The tag is set before Disconnect so it is already there when the Disconnected status
            // later arrives in NetClient.Tick.
            connection.Tag = "DisconnectCalled";
            connection.Disconnect(byeMsg ?? string.Empty);
        }

        internal void SetConnection(NetConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Sequenced maps to ReliableSequenced, and any value not listed falls back to
        /// ReliableOrdered.
        /// </summary>
        private NetDeliveryMethod ConvertTo(NetRUDPOption option)
        {
            switch(option)
            {
                case NetRUDPOption.Unreliable:
                    return NetDeliveryMethod.Unreliable;
                case NetRUDPOption.ReliableUnordered:
                    return NetDeliveryMethod.ReliableUnordered;
                case NetRUDPOption.Sequenced:
                    return NetDeliveryMethod.ReliableSequenced;
                case NetRUDPOption.ReliableOrdered:
                    return NetDeliveryMethod.ReliableOrdered;
            }
            return NetDeliveryMethod.ReliableOrdered;
        }
    }
}

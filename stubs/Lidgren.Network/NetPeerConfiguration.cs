// Stand-in replacement of the networking library (not the real one): peer settings.
namespace Lidgren.Network
{
    public class NetPeerConfiguration
    {
        public string AppIdentifier { get; }
        /// <summary>Seconds without any frame from the remote side before the connection is dropped.</summary>
        public float ConnectionTimeout { get; set; } = 25f;
        public int MaximumConnections { get; set; } = 32;
        /// <summary>Listening port of a server, read by Start.</summary>
        public int Port { get; set; }

        private readonly bool[] enabled = { true, true, false, false, true, true };

        public NetPeerConfiguration(string appIdentifier)
        {
            AppIdentifier = appIdentifier;
        }

        public bool IsMessageTypeEnabled(NetIncomingMessageType type) => enabled[(int)type];

        public void SetMessageTypeEnabled(NetIncomingMessageType type, bool enable) => enabled[(int)type] = enable;
    }
}

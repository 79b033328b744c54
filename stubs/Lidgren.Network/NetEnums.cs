// Stand-in replacement of the networking library (not the real one): the enums the game code uses.
namespace Lidgren.Network
{
    public enum NetIncomingMessageType { StatusChanged, Data, DebugMessage, VerboseDebugMessage, WarningMessage, ErrorMessage }

    public enum NetConnectionStatus { None, InitiatedConnect, Connected, Disconnected }

    public enum NetDeliveryMethod { Unreliable, ReliableUnordered, ReliableSequenced, ReliableOrdered }

    public enum NetSendResult { FailedNotConnected, Sent, Dropped }
}

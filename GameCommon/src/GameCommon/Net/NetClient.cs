/*
 * Wraps a Lidgren client peer. Start picks IPv4 or IPv6 from a DNS lookup of the host and starts
 * the peer, and Connect attaches the new connection to the single linker that Start created. Tick
 * must then be called repeatedly to drain queued incoming messages. Each message is routed by
 * type: status changes raise connect or disconnect, data goes either to Messaged and listeners or
 * to MessageHandled handlers depending on its sequence channel, and library log text becomes
 * Logged. One reader and one writer are reused for every dispatch, so a reader given to a handler
 * is reset by the next dispatch.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using Lidgren.Network;

namespace GameCommon.Net
{
    public class NetClient
    {
        public event Action<INetLinker> Connected;
        public event Action<INetLinker, NetDisconnectReason, NetBufferReader> Disconnected;
        public event Action<INetLinker, NetBufferReader> Messaged;
        public event Action<INetLinker, NetLogType, string> Logged;
        /// <summary>
        /// The int argument is the message's sequence channel; a handler returns true to stop later
        /// handlers from seeing the message.
        /// </summary>
        public event Func<INetLinker, NetBufferReader, int, bool> MessageHandled;

        public string Name => config.AppIdentifier;
        public float Timeout
        {
            get { return config.ConnectionTimeout; }
            set { config.ConnectionTimeout = value; }
        }
        /// <summary>
        /// The getter reports only the DebugMessage flag, while the setter switches verbose, debug
        /// and warning messages together.
        /// </summary>
        public bool EnableDebug
        {
            get { return config.IsMessageTypeEnabled(NetIncomingMessageType.DebugMessage); }
            set
            {
                config.SetMessageTypeEnabled(NetIncomingMessageType.VerboseDebugMessage, value);
                config.SetMessageTypeEnabled(NetIncomingMessageType.DebugMessage, value);
                config.SetMessageTypeEnabled(NetIncomingMessageType.WarningMessage, value);
            }
        }

        public INetLinker Linker => linker;

        private Lidgren.Network.NetClient proxy = null;
        private NetPeerConfiguration config = null;
        /// <summary>
        /// Shared by all dispatches; it is re-pointed at each message or reason buffer before it is
        /// handed out.
        /// </summary>
        private NetBufferReader reader = new NetBufferReader();
        private NetBufferWriter writer = new NetBufferWriter();
        private List<INetListener> listenerList = new List<INetListener>();
        private INetLinker linker = null;
        /// <summary>
        /// Chosen in Start and reused by Connect, so the host is resolved to an address of the same
        /// family the peer is bound to.
        /// </summary>
        private IPProtocol ipProtocol = IPProtocol.IPv4;

        /// <summary>
        /// Error messages are always enabled so they reach Logged whatever EnableDebug is set to;
        /// the name becomes the Lidgren application identifier.
        /// </summary>
        internal NetClient(string name)
        {
            config = new NetPeerConfiguration(name);
            config.ConnectionTimeout = 10f;
            config.SetMessageTypeEnabled(NetIncomingMessageType.ErrorMessage, true);
            proxy = new Lidgren.Network.NetClient(config);
        }

        /// <summary>
        /// Returns false without starting the peer if the DNS lookup or custom configuration
        /// throws.
        /// </summary>
        public bool Start(string host)
        {
            try
            {
                ipProtocol = NetworkHelper.GetNetworkProtocolsFromDNS(host);
                // Binds to the wildcard address of the chosen family, so the local socket matches
                // the remote address family.
                IPAddress ip = ipProtocol == IPProtocol.IPv4 ? IPAddress.Any : IPAddress.IPv6Any;
                AddressFamily af = ipProtocol == IPProtocol.IPv4 ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6;
                NetGameConfiguration gameCfg = new NetGameConfiguration(ip, af);
                proxy.InitCustomConfig(gameCfg);
            }
            catch(Exception)
            {
                return false;
            }
            proxy.Start();
            // The linker starts with no connection, so its Id and Port are 0 and Host is empty
            // until Connect.
            linker = new NetLinker(null);
            return true;
        }

        /// <summary>
        /// Requires a successful Start first: before that the linker is null and SetConnection
        /// cannot be reached.
        /// </summary>
        public void Connect(string host, int port)
        {
            IPAddress addr = NetworkHelper.GetHostAddressForType(host, ipProtocol);
            var conn = proxy.Connect(addr.ToString(), port);
            ((NetLinker)linker).SetConnection(conn);
        }

        public void Stop()
        {
            proxy.Shutdown("Client Closed.");
        }

        /// <summary>
        /// Processes every queued message in one call, looping until ReadMessage returns null.
        /// </summary>
        public void Tick()
        {
            NetIncomingMessage im;
            while ((im = proxy.ReadMessage()) != null)
            {
                if (im.MessageType == NetIncomingMessageType.StatusChanged)
                {
                    // The first byte of a status message is the new status; statuses other than
                    // Connected and Disconnected are ignored.
                    var status = (NetConnectionStatus)im.ReadByte();
                    if (status == NetConnectionStatus.Connected)
                    {
                        Connected?.Invoke(linker);
                        // Iterates over a copy so a listener may call Listen or UnListen from
                        // inside its callback.
                        foreach (var listener in listenerList.ToArray())
                        {
                            listener.OnConnected(linker);
                        }
                    }
                    else if (status == NetConnectionStatus.Disconnected)
                    {
                        reader.Reset(im.Data, im.PositionInBytes, im.LengthBytes);
                        // The disconnect reason text follows the status byte and is used both to
                        // classify the disconnect and as the payload handed on.
                        string reason = im.ReadString();
                        var disconnectReason = GetDisconnectInfo(im, reason);
                        if(Disconnected != null)
                        {
                            // Each handler is invoked separately and gets a reader rebuilt from a
                            // fresh copy of the reason string, so one handler's reads do not shift
                            // what the next one sees.
                            foreach(var del in Disconnected.GetInvocationList())
                            {
                                writer.Reset();
                                writer.Put(reason);
                                reader.Reset(writer.Buffer, 0, writer.Length);
                                del.DynamicInvoke(linker, disconnectReason, reader);
                            }
                        }
                        foreach (var listener in listenerList.ToArray())
                        {
                            writer.Reset();
                            writer.Put(reason);
                            reader.Reset(writer.Buffer, 0, writer.Length);
                            listener.OnDisconnected(linker, disconnectReason, reader);
                        }
                    }
                }
                else if (im.MessageType == NetIncomingMessageType.Data)
                {
                    // Channel 0 carries raw sends from NetLinker.Send(byte[]), while typed
                    // messages use their MessageType as the channel. For example, a message on
                    // channel 3 with a MessageHandled handler attached goes only to
                    // MessageHandled, never to Messaged or listeners. On this path the reader is
                    // reset once, so reads by Messaged and earlier listeners move the position
                    // later listeners start from.
                    if(im.SequenceChannel == 0 || MessageHandled == null)
                    {
                        reader.Reset(im.Data, im.PositionInBytes, im.LengthBytes);
                        Messaged?.Invoke(linker, reader);
                        foreach (var listener in listenerList.ToArray())
                        {
                            listener.OnMessage(linker, reader);
                        }
                    }
                    else
                    {
                        // Handlers run in subscription order with the reader reset before each; an
                        // exception is printed and the next handler is tried. If no handler
                        // returns true, the message is not passed anywhere else.
                        foreach(var del in MessageHandled.GetInvocationList())
                        {
                            reader.Reset(im.Data, im.PositionInBytes, im.LengthBytes);
                            try
                            {
                                bool isHandled = (bool)del.DynamicInvoke(linker, reader, im.SequenceChannel);
                                if (isHandled)
                                {
                                    break;
                                }
                            }
                            catch(Exception e)
                            {
                                Console.WriteLine(e.ToString());
                            }
                        }
                    }
                }
                else if (im.MessageType == NetIncomingMessageType.DebugMessage)
                {
                    // The log text is the message's string payload; the warning, error and verbose
                    // branches below follow the same pattern.
                    string log = im.ReadString();
                    Logged?.Invoke(linker, NetLogType.Debug, log);
                    foreach (var listener in listenerList.ToArray())
                    {
                        listener.OnLogged(linker, NetLogType.Debug, log);
                    }
                }
                else if (im.MessageType == NetIncomingMessageType.WarningMessage)
                {
                    string log = im.ReadString();
                    Logged?.Invoke(linker, NetLogType.Warning, log);
                    foreach (var listener in listenerList.ToArray())
                    {
                        listener.OnLogged(linker, NetLogType.Warning, log);
                    }
                }
                else if (im.MessageType == NetIncomingMessageType.ErrorMessage)
                {
                    string log = im.ReadString();
                    Logged?.Invoke(linker, NetLogType.Error, log);
                    foreach (var listener in listenerList.ToArray())
                    {
                        listener.OnLogged(linker, NetLogType.Error, log);
                    }
                }
                else if (im.MessageType == NetIncomingMessageType.VerboseDebugMessage)
                {
                    string log = im.ReadString();
                    Logged?.Invoke(linker, NetLogType.Verbose, log);
                    foreach (var listener in listenerList.ToArray())
                    {
                        listener.OnLogged(linker, NetLogType.Verbose, log);
                    }
                }
                // Returns the message to Lidgren's pool after every branch, so its buffer must not
                // be used by handlers after they return.
                proxy.Recycle(im);
            }
        }

        /// <summary>
        /// Adding a listener that is already registered has no effect, so it is never called twice
        /// for one event.
        /// </summary>
        public void Listen(INetListener listener)
        {
            if (!listenerList.Contains(listener))
            {
                listenerList.Add(listener);
            }
        }

        public void UnListen(INetListener listener)
        {
            listenerList.Remove(listener);
        }

        /// <summary>
        /// Maps Lidgren's disconnect text to an enum by exact string comparison; for example,
        /// "Connection timed out" gives Timeout. Any other text gives DisconnectCalled when
        /// NetLinker.Close has tagged the connection, and RemoteClosed otherwise.
        /// </summary>
        private NetDisconnectReason GetDisconnectInfo(NetIncomingMessage im, string reason)
        {
            if (reason == "Failed to establish connection - no response from remote host")
            {
                return NetDisconnectReason.ConnectionFailed;
            }
            else if (reason == "Wrong application identifier!")
            {
                return NetDisconnectReason.ReceiveError;
            }
            else if (reason == "Handshake data validation failed")
            {
                return NetDisconnectReason.SendError;
            }
            else if (reason == "Connection timed out")
            {
                return NetDisconnectReason.Timeout;
            }
            else if (reason == "NotConnected")
            {
                return NetDisconnectReason.DisconnectCalled;
            }
            else
            {
                if (im.SenderConnection != null && im.SenderConnection.Tag != null && (string)im.SenderConnection.Tag == "DisconnectCalled")
                {
                    return NetDisconnectReason.DisconnectCalled;
                }
                return NetDisconnectReason.RemoteClosed;
            }
        }
    }
}

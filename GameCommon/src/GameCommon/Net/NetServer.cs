/*
 * Runs a game server over Lidgren. Tick empties the library's incoming queue and sends each
 * message first to the C# events and then to registered INetListener objects. Connection status,
 * data and four log levels each have their own branch. Linkers are looked up by remote unique
 * identifier. One is created the first time a peer is seen and dropped after its disconnect
 * handlers run. One reader and one writer are reused for every message.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using Lidgren.Network;

namespace GameCommon.Net
{
    /// <summary>
    /// Wraps a Lidgren server, tracks one linker per remote unique identifier and turns queued
    /// messages into events on Tick.
    /// </summary>
    public class NetServer
    {
        /// <summary>
        /// Raised when a status message reads Connected, before any listener's OnConnected runs.
        /// </summary>
        public event Action<INetLinker> Connected;
        public event Action<INetLinker, NetDisconnectReason, NetBufferReader> Disconnected;
        public event Action<INetLinker, NetBufferReader> Messaged;
        public event Action<INetLinker, NetLogType, string> Logged;
        /// <summary>
        /// Each subscriber gets the linker, a reader at the payload start and the sequence channel.
        /// Returning true stops later subscribers from seeing the message. This is used only for
        /// nonzero channels.
        /// </summary>
        public event Func<INetLinker, NetBufferReader, int, bool> MessageHandled;

        public string Name => config.AppIdentifier;
        public int MaxLinkCount
        { 
            get { return config.MaximumConnections; }
            set { config.MaximumConnections = value; }
        }
        public float Timeout
        {
            get { return config.ConnectionTimeout; }
            set { config.ConnectionTimeout = value; }
        }
        public bool EnableDebug
        {
            // The getter reports only the DebugMessage flag, while the setter switches verbose,
            // debug and warning messages together. Error messages stay on from the constructor
            // either way.
            get { return config.IsMessageTypeEnabled(NetIncomingMessageType.DebugMessage); }
            set
            { 
                config.SetMessageTypeEnabled(NetIncomingMessageType.VerboseDebugMessage, value);
                config.SetMessageTypeEnabled(NetIncomingMessageType.DebugMessage, value);
                config.SetMessageTypeEnabled(NetIncomingMessageType.WarningMessage, value);
            }
        }
        /// <summary>
        /// Returns the same scratch list on every call, so a caller's earlier result changes on the
        /// next read.
        /// </summary>
        public List<INetLinker> LinkerList
        {
            get
            {
                // The copy keeps callers from adding or removing entries in the tracked list,
                // though the linker objects themselves are shared.
                tempLinkerList.Clear();
                tempLinkerList.AddRange(linkerList);
                return tempLinkerList;
            }
        }

        private Lidgren.Network.NetServer proxy = null;
        private NetPeerConfiguration config = null;
        /// <summary>
        /// Scratch buffers reused by every dispatch in Tick, so a handler must finish reading
        /// before it returns; the next message resets them.
        /// </summary>
        private NetBufferReader reader = new NetBufferReader();
        private NetBufferWriter writer = new NetBufferWriter();
        private List<INetListener> listenerList = new List<INetListener>();
        private List<INetLinker> linkerList = new List<INetLinker>();
        private List<INetLinker> tempLinkerList = new List<INetLinker>();

        internal NetServer(string name)
        {
            config = new NetPeerConfiguration(name);
            // Defaults to 3000 connections and a 30 second timeout, against 10 seconds on the
            // client.
            config.MaximumConnections = 3000;
            config.ConnectionTimeout = 30f;
            // Error messages are enabled unconditionally, so the ErrorMessage branch in Tick
            // receives them whatever EnableDebug is set to.
            config.SetMessageTypeEnabled(NetIncomingMessageType.ErrorMessage, true);
            proxy = new Lidgren.Network.NetServer(config);

            // Binds IPv4 only, unlike the client which chooses the family per host.
            NetGameConfiguration gameCfg = new NetGameConfiguration(IPAddress.Any, AddressFamily.InterNetwork);
            proxy.InitCustomConfig(gameCfg);
        }

        public bool Start(int port)
        {
            // The port has to be set before Start, since the configuration is in use after that.
            config.Port = port;
            proxy.Start();
            // Returns true whenever proxy.Start returns without throwing.
            return true;
        }

        public void Stop()
        {
            // Lidgren sends this text to connected peers as their disconnect reason.
            proxy.Shutdown("Server Closed.");
        }

        public void Tick()
        {
            NetIncomingMessage im;
            // ReadMessage returns null once the queue is empty, so one Tick handles everything
            // received so far and then returns.
            while ((im = proxy.ReadMessage()) != null)
            {
                if (im.MessageType == NetIncomingMessageType.StatusChanged)
                {
                    // Finds or creates the linker before the status is read, so Connected and
                    // Disconnected get the same object for a peer.
                    var linker = RefreshLinker(im);
                    // In a StatusChanged message the first byte is the new status, followed by a
                    // reason string.
                    var status = (NetConnectionStatus)im.ReadByte();
                    if(status == NetConnectionStatus.Connected)
                    {
                        Connected?.Invoke(linker);
                        // ToArray takes a snapshot of the listeners, so a callback may call Listen
                        // or UnListen without breaking this loop.
                        foreach(var listener in listenerList.ToArray())
                        {
                            listener.OnConnected(linker);
                        }
                    }
                    else if (status == NetConnectionStatus.Disconnected)
                    {
                        reader.Reset(im.Data, im.PositionInBytes, im.LengthBytes);
                        string reason = im.ReadString();
                        var disconnectReason = GetDisconnectInfo(im, reason);
                        if (Disconnected != null)
                        {
                            foreach (var del in Disconnected.GetInvocationList())
                            {
                                // The reason is written again for each subscriber, so each gets a
                                // reader at position zero even if an earlier one consumed the
                                // string.
                                writer.Reset();
                                writer.Put(reason);
                                reader.Reset(writer.Buffer, 0, writer.Length);
                                // DynamicInvoke wraps any exception thrown by a subscriber in a
                                // TargetInvocationException.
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
                        // Removed only after all handlers run, so they can still see the linker in
                        // LinkerList.
                        if (linker != null)
                        {
                            // A peer that later reconnects with the same unique identifier gets a
                            // new linker from RefreshLinker.
                            linkerList.Remove(linker);
                        }
                    }
                }
                else if (im.MessageType == NetIncomingMessageType.Data)
                {
                    var linker = RefreshLinker(im);
                    // Channel 0, or no MessageHandled subscribers, goes to Messaged; other
                    // channels go to the handler chain.
                    var type = im.SequenceChannel;
                    // Example: a message on channel 3 with one MessageHandled subscriber goes to
                    // that subscriber only, and neither Messaged nor the listeners see it.
                    if (type == 0 || MessageHandled == null)
                    {
                        // Messaged and every listener share this reader, which is reset only once,
                        // so each starts where the previous one stopped reading.
                        reader.Reset(im.Data, im.PositionInBytes, im.LengthBytes);
                        Messaged?.Invoke(linker, reader);
                        foreach (var listener in listenerList.ToArray())
                        {
                            listener.OnMessage(linker, reader);
                        }
                    }
                    else
                    {
                        foreach (var del in MessageHandled.GetInvocationList())
                        {
                            // The reset happens before each subscriber, so one that reads part of
                            // the payload and returns false leaves the next one starting at the
                            // payload start.
                            reader.Reset(im.Data, im.PositionInBytes, im.LengthBytes);
                            try
                            {
                                bool isHandled = (bool)del.DynamicInvoke(linker, reader, type);
                                if (isHandled)
                                {
                                    break;
                                }
                            }
                            catch (Exception e)
                            {
                                // A subscriber that throws counts as not handled, and the loop
                                // moves on to the next one.
                                Console.WriteLine(e.ToString());
                            }
                        }
                    }
                }
                else if (im.MessageType == NetIncomingMessageType.DebugMessage)
                {
                    // Log messages usually have no sender connection, so the linker is null here.
                    var linker = RefreshLinker(im);
                    // The debug, warning, error and verbose branches differ only in the NetLogType
                    // they pass.
                    string log = im.ReadString();
                    Logged?.Invoke(linker, NetLogType.Debug, log);
                    foreach(var listener in listenerList.ToArray())
                    {
                        listener.OnLogged(linker, NetLogType.Debug, log);
                    }
                }
                else if (im.MessageType == NetIncomingMessageType.WarningMessage)
                {
                    var linker = RefreshLinker(im);
                    string log = im.ReadString();
                    Logged?.Invoke(linker, NetLogType.Warning, log);
                    foreach (var listener in listenerList.ToArray())
                    {
                        listener.OnLogged(linker, NetLogType.Warning, log);
                    }
                }
                else if (im.MessageType == NetIncomingMessageType.ErrorMessage)
                {
                    var linker = RefreshLinker(im);
                    string log = im.ReadString();
                    Logged?.Invoke(linker, NetLogType.Error, log);
                    foreach (var listener in listenerList.ToArray())
                    {
                        listener.OnLogged(linker, NetLogType.Error, log);
                    }
                }
                else if(im.MessageType == NetIncomingMessageType.VerboseDebugMessage)
                {
                    var linker = RefreshLinker(im);
                    string log = im.ReadString();
                    Logged?.Invoke(linker, NetLogType.Verbose, log);
                    foreach (var listener in listenerList.ToArray())
                    {
                        listener.OnLogged(linker, NetLogType.Verbose, log);
                    }
                }
                // Recycle hands the message back to Lidgren's pool, so im must not be used after
                // this. Message types with no branch above are recycled without being dispatched.
                proxy.Recycle(im);
            }
        }

        public void Listen(INetListener listener)
        {
            // Duplicate registrations are ignored, so each listener gets one call per event.
            if(!listenerList.Contains(listener))
            {
                listenerList.Add(listener);
            }
        }

        public void UnListen(INetListener listener)
        {
            listenerList.Remove(listener);
        }

        /// <summary>
        /// Linear scan; cost grows with the number of connected peers.
        /// </summary>
        private INetLinker GetLinker(long id)
        {
            for (int i = 0, len = linkerList.Count; i < len; ++i)
            {
                var linker = linkerList[i];
                // Returns the first linker whose Id matches, or null when none does. The ids come
                // from RemoteUniqueIdentifier.
                if (linker.Id == id)
                {
                    return linker;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when there is no sender; otherwise points an existing linker at the newest
        /// connection object for that peer.
        /// </summary>
        private INetLinker RefreshLinker(NetIncomingMessage im)
        {
            if (im.SenderConnection == null)
            {
                return null;
            }

            var linker = GetLinker(im.SenderConnection.RemoteUniqueIdentifier);
            if (linker == null)
            {
                // Example: the first message from a peer with identifier 42 creates a linker.
                // Later messages find that linker and only swap in the current connection object.
                linker = new NetLinker(im.SenderConnection);
                linkerList.Add(linker);
            }
            else
            {
                ((NetLinker)linker).SetConnection(im.SenderConnection);
            }
            return linker;
        }

        /// <summary>
        /// Unlike the client, this has no mapping for "NotConnected", so that text gives
        /// RemoteClosed unless the tag is set.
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
            else
            {
                // Example: an unlisted reason such as "bye" gives DisconnectCalled only when Tag
                // holds the string "DisconnectCalled". Any other Tag, or none, gives RemoteClosed.
                // A Tag that is not a string throws at the cast.
                if (im.SenderConnection != null && im.SenderConnection.Tag != null && (string)im.SenderConnection.Tag == "DisconnectCalled")
                {
                    return NetDisconnectReason.DisconnectCalled;
                }
                return NetDisconnectReason.RemoteClosed;
            }
        }

    }
}

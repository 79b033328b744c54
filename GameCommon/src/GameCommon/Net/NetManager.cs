/*
 * Keeps static registries of named clients and servers. The Create methods return the existing
 * instance for a repeated name, or build one that passes messages on the PBHelper.MessageType
 * channel to PBHelper.HandleMessage. The Stop methods shut an instance down and drop it, and Tick
 * drives every registered instance. Clients and servers sit in separate dictionaries, so a client
 * and a server may share a name.
 */
using System.Collections.Generic;

using GameCommon.Helpers;

namespace GameCommon.Net
{
    public static class NetManager
    {
        private static Dictionary<string, NetClient> clientDict = new Dictionary<string, NetClient>();
        private static Dictionary<string, NetServer> serverDict = new Dictionary<string, NetServer>();

        /// <summary>
        /// Servers are drained before clients on every tick. The names are copied first, so a
        /// handler may create or stop one; one stopped earlier in the tick is skipped.
        /// </summary>
        public static void Tick()
        {
            foreach (var name in new List<string>(serverDict.Keys))
            {
                NetServer server;
                if (serverDict.TryGetValue(name, out server))
                {
                    server.Tick();
                }
            }
            foreach (var name in new List<string>(clientDict.Keys))
            {
                NetClient client;
                if (clientDict.TryGetValue(name, out client))
                {
                    client.Tick();
                }
            }
        }

        public static NetServer CreateServer(string name)
        {
            NetServer server;

            // A repeated name returns the same instance without attaching a second handler.
            if (serverDict.TryGetValue(name, out server))
            {
                return server;
            }
            else
            {
                server = new NetServer(name);
                // Returning false for other channels lets any handlers added later by callers try
                // the message.
                server.MessageHandled += (linker, reader, type) =>
                {
                    if (type == PBHelper.MessageType)
                    {
                        return PBHelper.HandleMessage(linker, reader);
                    }
                    return false;
                };
                serverDict.Add(name, server);
                return server;
            }
        }

        /// <summary>
        /// Returns false for an unknown name; removing the entry after Stop means a later
        /// CreateServer with the same name builds a new instance.
        /// </summary>
        public static bool StopServer(string connectKey)
        {
            NetServer server;

            if (!serverDict.TryGetValue(connectKey, out server))
            {
                return false;
            }

            server.Stop();
            serverDict.Remove(connectKey);
            return true;
        }

        public static NetClient CreateClient(string connectKey)
        {
            NetClient client;

            if (clientDict.TryGetValue(connectKey, out client))
            {
                return client;
            }
            else
            {
                // The key becomes the client's Lidgren application identifier.
                client = new NetClient(connectKey);
                client.MessageHandled += (linker, reader, type) =>
                {
                    if (type == PBHelper.MessageType)
                    {
                        return PBHelper.HandleMessage(linker, reader);
                    }
                    return false;
                };
                clientDict.Add(connectKey, client);
                return client;
            }
        }

        /// <summary>
        /// Returns false for an unknown key; once removed, a later CreateClient with this key
        /// creates a new client, whose linker needs a fresh Start.
        /// </summary>
        public static bool StopClient(string connectKey)
        {
            NetClient client;

            if (!clientDict.TryGetValue(connectKey, out client))
            {
                return false;
            }

            client.Stop();
            clientDict.Remove(connectKey);
            return true;
        }
    }
}

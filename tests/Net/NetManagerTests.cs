/*
 * Exercises NetManager servers and clients over loopback TCP on a free port, calling
 * NetManager.Tick until a condition holds or five seconds pass. The tests cover a PBHelper request
 * and reply, a message type with no registered handler, handlers that create, stop and unlisten
 * during a tick, and the reason and text given on disconnect. PBHelper handlers and NetManager
 * servers and clients are static, so each test unregisters and stops them in finally.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameCommon.Helpers;
using GameCommon.Net;
using GameProtocol.Protocols;
using Xunit;

namespace Tests.Net
{
    /// <summary>
    /// Tests in this collection run one at a time and not beside other collections, because they
    /// share NetManager's static state.
    /// </summary>
    [CollectionDefinition("NetManager", DisableParallelization = true)]
    public class NetManagerCollection { }

    // NetManager and PBHelper are static: every test here uses its own app identifier and stops what it started.
    [Collection("NetManager")]
    public class NetManagerTests
    {
        static int FreePort()
        {
            // Binding to port 0 makes the system pick an unused port, which is read back and then
            // released for the test's server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static bool TickUntil(Func<bool> done)
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            // Ticks every 5 ms until done holds or five seconds pass; done is checked once more so
            // that a condition met on the last tick still counts.
            while (!done() && DateTime.UtcNow < end)
            {
                NetManager.Tick();
                Thread.Sleep(5);
            }
            return done();
        }

        static NetClient Connect(string name, int port)
        {
            // The client is created under the test's name, which the server checks as the
            // application identifier; a mismatch is reported as a wrong identifier.
            var client = NetManager.CreateClient(name);
            Assert.True(client.Start("127.0.0.1"));
            client.Connect("127.0.0.1", port);
            return client;
        }

        [Fact]
        public void Request_and_reply_through_PBHelper()
        {
            const string name = "NetTest.Reply";
            int port = FreePort();
            LoginResponse reply = null;
            // The server side answers each LoginRequest with PlayerId 7 and uses the request's
            // Account as Name.
            Action<INetLinker, LoginRequest> onRequest = (linker, request) =>
                linker.Send(new LoginResponse { PlayerId = 7, Name = request.Account });
            Action<INetLinker, LoginResponse> onReply = (linker, response) => reply = response;
            // Both handlers are registered with the static PBHelper, which dispatches by message
            // type for server and client alike.
            PBHelper.Register(onRequest);
            PBHelper.Register(onReply);
            try
            {
                Assert.True(NetManager.CreateServer(name).Start(port));
                var client = Connect(name, port);
                // The request is sent only once the connection is up, from the Connected event.
                client.Connected += linker => linker.Send(new LoginRequest { Account = "ann", Version = 3 });
                Assert.True(TickUntil(() => reply != null));
                Assert.Equal(7, reply.PlayerId);
                Assert.Equal("ann", reply.Name);
            }
            finally
            {
                PBHelper.Unregister(onRequest);
                PBHelper.Unregister(onReply);
                NetManager.StopClient(name);
                NetManager.StopServer(name);
            }
        }

        [Fact]
        public void Message_of_an_unregistered_hash_is_refused()
        {
            const string name = "NetTest.Unknown";
            int port = FreePort();
            int handled = 0, refused = 0;
            Action<INetLinker, LoginRequest> onRequest = (linker, request) => handled++;
            PBHelper.Register(onRequest);
            try
            {
                var server = NetManager.CreateServer(name);
                // Runs only when PBHelper did not handle the message.
                server.MessageHandled += (linker, reader, type) => { refused++; return true; };
                Assert.True(server.Start(port));
                var client = Connect(name, port);
                client.Connected += linker =>
                {
                    // LogoutRequest has no registered handler and is sent first; once the
                    // LoginRequest sent after it is handled, exactly one refusal is expected.
                    linker.Send(new LogoutRequest());
                    linker.Send(new LoginRequest());
                };
                Assert.True(TickUntil(() => handled == 1));
                Assert.Equal(1, refused);
            }
            finally
            {
                PBHelper.Unregister(onRequest);
                NetManager.StopClient(name);
                NetManager.StopServer(name);
            }
        }

        /// <summary>
        /// Counts disconnects and removes itself from the server inside its own OnDisconnected, so
        /// the server's listener set changes while it is notifying.
        /// </summary>
        class LeavingListener : INetListener
        {
            public NetServer Server;
            public int Disconnects;
            public void OnConnected(INetLinker linker) { }
            public void OnDisconnected(INetLinker linker, NetDisconnectReason reason, NetBufferReader reader) { Disconnects++; Server.UnListen(this); }
            public void OnMessage(INetLinker linker, NetBufferReader reader) { }
            public void OnLogged(INetLinker linker, NetLogType type, string content) { }
        }

        [Fact]
        public void Handlers_may_create_stop_and_unlisten_during_a_tick()
        {
            const string name = "NetTest.Nested";
            int port = FreePort();
            var listener = new LeavingListener();
            try
            {
                listener.Server = NetManager.CreateServer(name);
                listener.Server.Listen(listener);
                Assert.True(listener.Server.Start(port));
                var client = Connect(name, port);
                // Inside the client's Connected handler, a new client is created and this client
                // is stopped, both during a tick.
                client.Connected += linker => { NetManager.CreateClient(name + ".Later"); NetManager.StopClient(name); };
                // The server drops the linker after its listeners ran.
                Assert.True(TickUntil(() => listener.Disconnects == 1 && listener.Server.LinkerList.Count == 0));
            }
            finally
            {
                NetManager.StopClient(name + ".Later");
                NetManager.StopClient(name);
                NetManager.StopServer(name);
            }
        }

        [Theory]
        [InlineData(null, NetDisconnectReason.ConnectionFailed, "Failed to establish connection - no response from remote host")]
        [InlineData("NetTest.Other", NetDisconnectReason.ReceiveError, "Wrong application identifier!")]
        [InlineData("NetTest.Closing", NetDisconnectReason.RemoteClosed, "Server Closed.")]
        public void Disconnect_is_reported_with_its_reason(string serverName, NetDisconnectReason expected, string text)
        {
            // The client always uses this name, while the server's name varies from case to case.
            const string name = "NetTest.Closing";
            int port = FreePort();
            NetDisconnectReason? reason = null;
            string said = null;
            try
            {
                // With no server on the port, the connect fails. A server under another name
                // refuses the client as a wrong identifier. A server under the same name is
                // stopped right after connecting, giving RemoteClosed.
                if (serverName != null) Assert.True(NetManager.CreateServer(serverName).Start(port));
                var client = Connect(name, port);
                if (serverName == name)
                {
                    client.Connected += linker => NetManager.StopServer(name);
                }
                // The disconnect data carries a string, which is read here and compared with the
                // expected text.
                client.Disconnected += (linker, why, reader) => { reason = why; said = reader.ReadString(); };
                Assert.True(TickUntil(() => reason != null));
                Assert.Equal(expected, reason);
                Assert.Equal(text, said);
            }
            finally
            {
                NetManager.StopClient(name);
                if (serverName != null) NetManager.StopServer(serverName);
            }
        }
    }
}

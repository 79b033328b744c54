/*
 * Owns the single network client that talks to the game server and turns UI actions into protobuf
 * requests. Init parses "host:port" and starts the client, RequestConnect opens the link, and the
 * INetListener callbacks set or clear netLinker as the link comes up or drops. Each Request method
 * builds one message, sends it over netLinker and, if the send succeeds, asks GameWorld to wait
 * for the expected reply type. The calls must come in order: Init, then RequestConnect, then
 * requests once OnConnected has stored a linker.
 */
using System;

using UnityEngine;

using Google.Protobuf;
using Google.Protobuf.Reflection;

using GameProtocol.Protocols;
using GameCommon.Net;
using GameCommon.Helpers;
using GameWorld.UI.Elements;
using System.Collections.Generic;

namespace GameWorld
{
    public sealed class GameServer : INetListener
    {
        /// <summary>
        /// Created in Init and cleared by Stop. While it is null, RequestSend refuses to send and
        /// OnDisconnected stays silent.
        /// </summary>
        private NetClient netClient = null;
        /// <summary>
        /// Set only in OnConnected and cleared on disconnect and at the start of each reconnect
        /// attempt. It is the channel every send uses.
        /// </summary>
        private INetLinker netLinker = null;

        private string host = string.Empty;
        private int port = 0;

        /// <summary>
        /// True only while a linker from OnConnected is held. It does not check the linker's
        /// IsValid flag.
        /// </summary>
        public bool IsConnected { get { return netLinker != null; } }

        private static GameServer instance = null;
        /// <summary>
        /// Lazily creates the one shared instance on first access. The check is not locked, so it
        /// assumes access from the main thread.
        /// </summary>
        public static GameServer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameServer();
                }

                return instance;
            }
        }

        /// <summary>
        /// Returns false and logs an error when the argument is empty or has no colon. Otherwise it
        /// creates the client, registers this object as its listener and starts it.
        /// </summary>
        public bool Init(string serverIp)
        {
            if (string.IsNullOrEmpty(serverIp))
            {
                Debug.LogError("ServerIp must be set in application argument.");
                return false;
            }

            // LastIndexOf splits at the final colon, so only the text after the last ':' is
            // treated as the port.
            int index = serverIp.LastIndexOf(':');
            if (index == -1)
            {
                Debug.LogErrorFormat("ServerIp format error: {0}", serverIp);
                return false;
            }

            host = serverIp.Substring(0, index);
            // For "host:7000" this gives host "host" and port 7000. A non-numeric port makes
            // int.Parse throw rather than return false.
            port = int.Parse(serverIp.Substring(index + 1));

            netClient = NetManager.CreateClient("BGame");
            netClient.EnableDebug = true;
            // The listener is registered before Start so connection and log callbacks arrive from
            // the beginning.
            netClient.Listen(this);
            if (!netClient.Start(host))
            {
                Debug.LogErrorFormat("Start network failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 请求连接网
        /// </summary>
        /// <returns></returns>
        public bool RequestConnect()
        {
            // An existing valid link is reused: the waiting indicator is hidden and no new
            // connection is made.
            if (netLinker != null && netLinker.IsValid)
            {
                GameWorld.Instance.HideWaiting();
                return true;
            }

            // A stale linker is dropped so IsConnected stays false until OnConnected supplies a
            // new one.
            netLinker = null;
            GameWorld.Instance.ShowWaiting();
            Debug.LogFormat("RequestConnect:{0}: {1}", host, port);

            try
            {
                // Connect only begins the attempt. Success is reported later through OnConnected,
                // so the method returns true whether or not the connection has been made.
                netClient.Connect(host, port);
            }
            catch (Exception exception)
            {
                Debug.LogError(exception.ToString());

                GameWorld.Instance.HideWaiting();

                MessageBoxData messageBoxData = new MessageBoxData();
                messageBoxData.message = "连接服务器失败，是否重新连接？";
                messageBoxData.enterName = "重试";
                // Retry hides the box and calls RequestConnect again, so each failure can offer
                // another retry. Cancel quits the game.
                messageBoxData.enterHandler = (element, arg2) =>
                {
                    element.HideMessage();
                    this.RequestConnect();
                };
                messageBoxData.cancelName = "退出";
                messageBoxData.cancelHandler = (element, arg2) =>
                {
                    GameWorld.Instance.Quit();
                };
                GameWorld.Instance.ShowTopmostMessage(messageBoxData);
            }
            return true;
        }




        /// <summary>
        /// After Stop, netClient is null, so a later disconnect callback returns early and
        /// RequestSend refuses to send.
        /// </summary>
        public void Stop()
        {
            netClient?.Stop();
            netClient = null;
        }


        /// <summary>
        /// 登陆请求
        /// </summary>
        /// <param name="loginRequest"></param>
        public void RequestLogin(LoginRequest loginRequest)
        {
            // Packs up to four dot-separated parts of Application.version into one int, one byte
            // each, with the last part in the lowest byte. For "1.2.3": 3<<0 | 2<<8 | 1<<16 =
            // 0x010203 = 66051. A non-numeric part makes int.Parse throw.
            int version = 0;
            var parts = Application.version.Split('.');
            var count = Math.Min(parts.Length, 4);
            for (int i = 0; i < count; ++i)
            {
                // The loop walks the parts from last to first, so i counts byte positions from the
                // low end.
                int index = count - 1 - i;
                version |= (int.Parse(parts[index]) << (i * 8));
            }
            loginRequest.Version = version;
            if (PBHelper.Send(netLinker, loginRequest))
            {
                // A copy is saved only after a successful send, and its "Register" entry is
                // removed so the stored request holds only the other data. Cloning keeps later
                // edits to loginRequest out of the saved copy.
                GameWorld.LastLoginRequest = loginRequest.Clone();
                GameWorld.LastLoginRequest.Datas.Remove("Register");
                GameWorld.Instance.WaitingMessage(LoginResponse.Descriptor);
            }
        }

        /// <summary>
        /// 退出登陆
        /// </summary>
        public void RequestLogout()
        {
            if (PBHelper.Send(netLinker, new LogoutRequest()))
            {
                GameWorld.Instance.WaitingMessage(LogoutResponse.Descriptor);
            }
        }


        /// <summary>
        /// 创建房间
        /// </summary>
        /// <param name="modeMask"></param>
        public void RequestCreateRoom(int modeMask)
        {
            CreateRoomRequest req = new CreateRoomRequest(); 
            req.ModeMask = modeMask;
            if (PBHelper.Send(netLinker, req))
            {
                GameWorld.Instance.WaitingMessage(EnterRoomResponse.Descriptor);
            }
        }

        /// <summary>
        /// query room
        /// </summary>
        /// <param name="roomId"></param>
        public void RequestQueryRoom(int roomId)
        {
            QueryRoomRequest req = new QueryRoomRequest();
            req.RoomId = roomId;
            if (PBHelper.Send(netLinker, req))
            {
                GameWorld.Instance.WaitingMessage(QueryRoomResponse.Descriptor);
            }
        }

        /// <summary>
        /// 请求加入房间
        /// </summary>
        /// <param name="roomId"></param>
        public void RequestEnterRoom(int roomId)
        {
            EnterRoomRequest req = new EnterRoomRequest();
            req.RoomId = roomId;
            if (RequestSend(req))
            {
                GameWorld.Instance.WaitingMessage(EnterRoomResponse.Descriptor);
            }
        }

        /// <summary>
        /// 请求退出房间
        /// </summary>
        public void RequestLeaveRoom()
        {
            LeaveRoomRequest req = new LeaveRoomRequest();
            if (PBHelper.Send(netLinker, req))
            {
                // Two descriptors are passed, so either a leave response or a dismiss message can
                // end the wait.
                GameWorld.Instance.WaitingMessage(LeaveRoomResponse.Descriptor, DismissRoomMessage.Descriptor);
            }
        }
        
        public void RequestConfirmRound(long cardIndexMask)
        {
            ConfirmRoundRequest req = new ConfirmRoundRequest { CardIndexMask = cardIndexMask };
            if (RequestSend(req))
            {
                GameWorld.Instance.WaitingMessage(ConfirmRoundResponse.Descriptor);
                Debug.Log("Send RequestConfirmRound.....");
            }
        }




        #region

        /// <summary>
        /// Returns false without sending when Init has not run or Stop has cleared the client.
        /// Otherwise the result is PBHelper.Send's.
        /// </summary>
        public bool RequestSend<T>(T msg) where T : IMessage
        {
            if (netClient == null)
            {
                return false;
            }

            return PBHelper.Send(netLinker, msg);
        }

        /// <summary>
        /// The linker is stored before GameWorld is told, so requests made from GameWorld's handler
        /// already have a channel.
        /// </summary>
        void INetListener.OnConnected(INetLinker linker)
        {
            netLinker = linker;

            Debug.LogFormat("Connect: {0} {1}", linker.Host, linker.Port);

            GameWorld.Instance.OnConnected();
        }

        void INetListener.OnDisconnected(INetLinker linker, NetDisconnectReason reason, NetBufferReader reader)
        {
            // Cleared first, so IsConnected reads false even when the early return below skips the
            // notification.
            netLinker = null;

            // A null client means Stop was called, so an intended shutdown is neither logged nor
            // reported as a disconnect.
            if (netClient == null)
            {
                return;
            }

            Debug.LogFormat("Disconnect: {0} {1}: {2}", linker.Host, reason, reader.ReadString());

            GameWorld.Instance.OnDisconnected(reason, reader);
        }

        /// <summary>
        /// Maps the network layer's log levels onto Unity's logger.
        /// </summary>
        void INetListener.OnLogged(INetLinker linker, NetLogType type, string content)
        {
            switch (type)
            {
                // Debug-level messages are dropped.
                case NetLogType.Debug:
                    break;
                case NetLogType.Verbose:
                    Debug.Log(content);
                    break;
                case NetLogType.Warning:
                    Debug.LogWarning(content);
                    break;
                case NetLogType.Error:
                    Debug.LogError(content);
                    break;
                default: break;
            }
        }

        void INetListener.OnMessage(INetLinker linker, NetBufferReader reader)
        {
        }
        #endregion
    }
}

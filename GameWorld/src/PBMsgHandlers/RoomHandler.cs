/*
 * Routes room-phase network messages to their handlers: PBHelper.Register binds each message type
 * to a static method, and these bindings exist only after the PBMsgRegister-marked method has run.
 * When a message arrives, its handler keeps no state and applies no filtering; it pushes the
 * message either into the UI system or into the shared GameWorld.Instance. GameWorld.Instance is
 * the one place where room and round state changes as a result.
 */
using GameCommon.Helpers;
using GameCommon.Net;
using GameProtocol.Protocols;
using UISystem;

namespace GameWorld.PBMsgHandlers
{
	/// <summary>
	/// 房间相关的消息处理
	/// </summary>
	public class RoomHandler
	{
		/// <summary>
		/// 注册相关消息函数
		/// </summary>
		/// <returns></returns>
		[PBMsgRegister]
		public static void OnPBMsgRegister()
		{
			// One registration per message type; any type not listed here is not handled by this
			// class.
			PBHelper.Register<ChatContentMessage>(OnChatContentMessage);
			PBHelper.Register<JoinRoomResponse>(OnJoinRoomResponse);
			PBHelper.Register<DismissRoomMessage>(OnDismissRoomMessage);
			PBHelper.Register<LeaveRoomResponse>(OnLeaveRoomResponse);
			PBHelper.Register<RoomPlayerStateMessage>(OnPlayerStateMessage);
			PBHelper.Register<BeginRoundMessage>(OnBeginRoundMessage);
			// The Response and Message variants of round confirmation are separate types with
			// separate handlers, and each calls its own GameWorld method.
			PBHelper.Register<ConfirmRoundResponse>(OnConfirmRoundResponse);
			PBHelper.Register<ConfirmRoundMessage>(OnConfirmRoundMessage);
			PBHelper.Register<EndRoundMessage>(OnEndRoundMessage);
			PBHelper.Register<ReadyRoundResponse>(OnReadyRoundResponse);
			PBHelper.Register<EndGameMessage>(OnEndGameMessage);
		}

		/// <summary>
		/// Chat goes to the room panel under the "chat" command and to the chat panel's log; the rest
		/// go to the game instance.
		/// </summary>
		static void OnChatContentMessage(INetLinker linker, ChatContentMessage message)
		{
            // The room panel is commanded before the chat panel refreshes, and both receive the
            // same message object.
            UIManager.Command("RoomPanel", UIRequestGroup.Unique, "chat", message);
            UIManager.Refresh("ChatPanel", message);
        }
		
		/// <summary>
		/// Every forwarding handler reads GameWorld.Instance at call time, so that instance must be
		/// set before any room message arrives.
		/// </summary>
		static void OnEndGameMessage(INetLinker linker, EndGameMessage message)
		{
			GameWorld.Instance.OnEndGameMessage(message);
		}
		
		static void OnJoinRoomResponse(INetLinker linker, JoinRoomResponse response)
		{
			GameWorld.Instance.OnJoinRoom(response);
		}

		static void OnDismissRoomMessage(INetLinker linker, DismissRoomMessage response)
		{
			GameWorld.Instance.OnDismissRoomMessage(response);
		}

		static void OnLeaveRoomResponse(INetLinker linker, LeaveRoomResponse response)
		{
			GameWorld.Instance.OnLeaveRoom(response);
		}
		
		static void OnPlayerStateMessage(INetLinker linker, RoomPlayerStateMessage message)
		{
			GameWorld.Instance.OnPlayerStateMessage(message);
		}

		static void OnBeginRoundMessage(INetLinker linker, BeginRoundMessage message)
		{
			GameWorld.Instance.OnBeginRoundMessage(message);
		}
		
		static void OnConfirmRoundMessage(INetLinker linker, ConfirmRoundMessage message)
		{
			GameWorld.Instance.OnConfirmRoundMessage(message);
		}
		
		static void OnConfirmRoundResponse(INetLinker linker, ConfirmRoundResponse message)
		{
			GameWorld.Instance.OnConfirmRoundResponse(message);
		}
		
		static void OnEndRoundMessage(INetLinker linker, EndRoundMessage message)
		{
			GameWorld.Instance.OnEndRoundMessage(message);
		}
		
		static void OnReadyRoundResponse(INetLinker linker, ReadyRoundResponse message)
		{
			GameWorld.Instance.OnReadyRoundResponse(message);
		}
	}
}

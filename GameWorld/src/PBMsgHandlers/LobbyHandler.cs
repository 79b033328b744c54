/*
 * Routes lobby responses from the network to the game world: OnPBMsgRegister binds each of four
 * message types (enter room, query room, take record, take notice) to a static handler, and each
 * handler ignores the linker and passes the response to the matching method on GameWorld.Instance.
 */
using GameCommon.Helpers;
using GameCommon.Net;
using GameProtocol.Protocols;
using UISystem;

namespace GameWorld.PBMsgHandlers
{
	/// <summary>
	/// 大厅相关消息处理
	/// </summary>
	public class LobbyHandler
	{
		/// <summary>
		/// 注册相应消息
		/// </summary>
		/// <returns></returns>
		[PBMsgRegister]
		public static void OnPBMsgRegister()
		{
			PBHelper.Register<EnterRoomResponse>(OnEnterRoom);
			PBHelper.Register<QueryRoomResponse>(OnQueryRoom);
			PBHelper.Register<TakeRecordResponse>(OnTakeRecord);

            // TakeNoticeResponse is also bound in LoginHandler, and both bindings forward to the
            // same GameWorld.OnTakeNotice.
            PBHelper.Register<TakeNoticeResponse>(OnTakeNotice);
        }

        static void OnEnterRoom(INetLinker linker, EnterRoomResponse response)
		{
			GameWorld.Instance.OnEnterRoom(response);
		}

		static void OnQueryRoom(INetLinker linker, QueryRoomResponse response)
		{
			GameWorld.Instance.OnQueryRoom(response);
		}

		static void OnTakeRecord(INetLinker linker, TakeRecordResponse response)
		{
			GameWorld.Instance.OnTakeRecord(response);
		}
        static void OnTakeNotice(INetLinker linker, TakeNoticeResponse response)
        {
            GameWorld.Instance.OnTakeNotice(response);
        }
    }
}

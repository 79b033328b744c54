/*
 * Wraps one game room on the client. The constructor stores the room id and mode mask in a static
 * RoomData, finds the seat the local player holds, and opens and fills the RoomPanel UI. Each On
 * handler forwards one server message about the room, unchanged, to RoomPanel through
 * UIManager.Command, with a request group and a command name. Because roomData is static,
 * GetCurRoomData returns the data of the most recently built room, even to code that holds no
 * GameRoom instance.
 */
using GameProtocol.Protocols;
using UISystem;
using GameProtocol;
using UnityEngine;

namespace GameWorld
{
	public sealed class GameRoom
	{
        #region data
        /// <summary>
        /// 房间信息
        /// </summary>
		private static RoomData roomData = null;

        /// <summary>
        /// Seat of the local player in this room. It stays 0 if the local player's id is not in the
        /// room's player list.
        /// </summary>
        private int localPlayerSeat = 0;

        /// <summary>
        /// 房间构造方法
        /// </summary>
        /// <param name="data"></param>
		public GameRoom (EnterRoomResponse data)
		{
			// This overwrites the static field, so any earlier room's data is replaced as soon as
			// a new GameRoom is built.
			roomData = new RoomData (data.RoomId, data.ModeMask);

            var player = GameWorld.localPlayer;
            // Scans every listed player and keeps the seat whose PlayerId equals the local
            // player's ID. If ids repeated, the last match would win.
            for (int i = 0; i < data.Players.Count; i++)
            {
                var rpi = data.Players[i];
                if (rpi.PlayerId == player.ID)
                {
                    localPlayerSeat = rpi.SeatId;
                }
            }

            // The panel is shown before Refresh so the refresh reaches a visible panel. It
            // receives the room data, the local seat and the raw response.
            UIManager.Show("RoomPanel");
            UIManager.Refresh("RoomPanel", roomData, localPlayerSeat, data);
        }
        #endregion

        #region GetCurRoom

        /// <summary>
        /// Returns null until the first GameRoom has been constructed.
        /// </summary>
        public static RoomData GetCurRoomData()
        {
            return roomData;
        }

        #endregion

        #region message

        /// <summary>
        /// 有玩家加入房间
        /// </summary>
        /// <param name="response"></param>
        public void OnJoinRoom(JoinRoomResponse response)
        {
            RoomPlayerInfo rpi = response.Player;
            // The request group name carries the joining player's id, so player 42 gives
            // "JoinRoom42". The local seat is passed so the panel can place the newcomer relative
            // to the local player.
            UIManager.Command("RoomPanel",  new UIRequestGroup(string.Format("JoinRoom{0}",rpi.PlayerId)),"JoinRoom", localPlayerSeat, rpi);
        }
        /// <summary>
        /// 有玩家离开房间
        /// </summary>
        /// <param name="response"></param>
        public void OnLeaveRoom(LeaveRoomResponse response)
        {
            // As with joins, the group name is built from the leaving player's id, e.g.
            // "LeaveRoom42".
            UIManager.Command("RoomPanel", new UIRequestGroup(string.Format("LeaveRoom{0}", response.PlayerId)), "LeaveRoom", response);
        }
        /// <summary>
        /// 有玩家解散房间
        /// </summary>
        /// <param name="response"></param>
        public void OnDismissRoomMessage(DismissRoomMessage response)
        {
            UIManager.Command("RoomPanel", new UIRequestGroup("dismissRoomMessage"), "dismissRoomMessage", response);
        }

        /// <summary>
        /// 玩家状态改变
        /// </summary>
        /// <param name="message"></param>
        public void OnPlayerStateMessage(RoomPlayerStateMessage message)
        {
            UIManager.Command("RoomPanel", new UIRequestGroup("playerState"), "playerState", message);
        }
        /// <summary>
        /// 玩家开始新的一局，发牌
        /// </summary>
        /// <param name="message"></param>
        public void OnBeginRoundMessage(BeginRoundMessage message)
        {
            // The group name "OnBeginRoundMessage" differs from the command name "beginRound"; the
            // two strings are separate arguments.
            UIManager.Command("RoomPanel", new UIRequestGroup("OnBeginRoundMessage"), "beginRound", message);
        }

        /// <summary>
        /// 玩家确定
        /// </summary>
        /// <param name="message"></param>
        public void OnConfirmRoundMessage(ConfirmRoundMessage message)
        {
            UIManager.Command("RoomPanel", new UIRequestGroup("confirmMsg"), "confirmMsg", message);
        }

        /// <summary>
        /// 自己确定
        /// </summary>
        /// <param name="message"></param>
        public void OnConfirmRoundResponse(ConfirmRoundResponse message)
        {
            UIManager.Command("RoomPanel", new UIRequestGroup("confirmRsp"), "confirmRsp", message);
        }

        /// <summary>
        /// 准备
        /// </summary>
        /// <param name="message"></param>
        public void OnReadyRoundResponse(ReadyRoundResponse message)
        {
            // Here too the group name and the command name differ, so a change to one does not
            // imply the other.
            UIManager.Command("RoomPanel", new UIRequestGroup("OnReadyRoundResponse"), "readyRound", message);
        }

        /// <summary>
        /// 结束一局
        /// </summary>
        /// <param name="message"></param>
        public void OnEndRoundMessage(EndRoundMessage message)
        {
            UIManager.Command("RoomPanel", new UIRequestGroup("endRound"), "endRound", message);
        }

        /// <summary>
        /// 整场游戏结束
        /// </summary>
        /// <param name="message"></param>
        public void OnEndGameMessage(EndGameMessage message)
        {
            UIManager.Command("RoomPanel", new UIRequestGroup("endGame"),"endGame",message);
        }
        #endregion
        private int GetRealRoomSeat(int seatId)
        {
            int seatDistance = Mathf.Abs(localPlayerSeat - seatId);
            return seatDistance >= roomData.PeopleCount ? -1 : seatDistance;
        }

    }
}

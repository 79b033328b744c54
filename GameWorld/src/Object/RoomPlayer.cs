/*
 * Keeps a read-only snapshot of one room member, built by copying the fields of a RoomPlayerInfo
 * in the constructor. Nothing can change after construction, so new seat or owner data needs a new
 * instance.
 */
namespace GameWorld.Object
{
    using GameProtocol.Protocols;
    using System;

    public class RoomPlayer
    {
        private long id = 0;                             // 玩家ID
        private string nick = string.Empty;              // 玩家昵称
        private string icon = string.Empty;              // 玩家图标
        private bool male = false;                       // 玩家性别
        private string ip = string.Empty;                // 玩家IP
        /// <summary>
        /// Seat number as given in RoomPlayerInfo.SeatId; no range is checked.
        /// </summary>
        private int seatId = 0;                          // 玩家座位
        private bool owner = false;                      // 是否房主

        public long ID
        {
            get { return id; }
        }

        public string Nick
        {
            get { return nick; }
        }

        public string Icon
        {
            get { return icon; }
        }
        public bool Male
        {
            get { return male; }
        }

        public string IP
        {
            get { return ip; }
        }

        public int SeatID
        {
            get { return seatId; }
        }

        public bool Owner
        {
            get { return owner; }
        }

        /// <summary>
        /// Copies the seven fields straight across with no checks, so a null data argument throws
        /// here.
        /// </summary>
        public RoomPlayer(RoomPlayerInfo data)
        {
            this.id = data.PlayerId;
            this.nick = data.Nick;
            this.icon = data.Icon;
            this.male = data.Male;
            this.ip = data.Ip;
            this.seatId = data.SeatId;
            this.owner = data.Owner;
        }
    }
}

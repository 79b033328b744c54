/*
 * Holds the signed-in player's profile, copied once from a LoginResponse in the constructor and
 * exposed through read-only properties. Only money and VIP time can change later, through
 * ChangeMoney and ChangeVip, and both replace the stored value. Two optional flags come from the
 * response's string map, under the keys "State" and "IgnoreRefCode".
 */
namespace GameWorld.Object
{
    using GameProtocol.Protocols;
    using System;

    /// <summary>
    /// 本地玩家
    /// </summary>
    public sealed class LocalPlayer
    {
        private long id = 0;                             // 玩家ID
        private string accountName = string.Empty;       // 账号名
        private string nick = string.Empty;              // 玩家昵称
        private string icon = string.Empty;              // 玩家图标
        private bool male = false;                       // 玩家性别
        private string ip = string.Empty;                // 玩家IP
        private int money = 0;                           // 玩家金钱
        private int roomId = 0;                          // 所在房间号
        private long vipTime = 0;                        // VIP时间
        /// <summary>
        /// Raw state code from the "State" entry; stays 0 when that entry is absent.
        /// </summary>
        private int state = 0;                           // 状态
        private bool ignoreRefCode = false;              // 忽略RefCode检查

        public long ID
        {
            get { return id; }
        }
        public string AccountName
        {
            get { return accountName; }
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
        public int Money
        {
            get { return money; }
        }
        public int RoomID
        {
            get { return roomId; }
        }

        public long VipTime
        {
            get { return vipTime; }
        }

        /// <summary>
        /// True only when the state code is exactly 1, so a response without a "State" entry gives
        /// false.
        /// </summary>
        public bool TestState
        {
            get { return state == 1; }
        }

        /// <summary>
        /// 是否忽略RefCode检查
        /// </summary>
        public bool IgnoreRefCode
        {
            get { return ignoreRefCode; }
        }

        public LocalPlayer(LoginResponse response)
        {
            this.id = response.PlayerId;
            this.accountName = response.Name;
            this.nick = response.Nick;
            this.icon = response.Icon;
            this.male = response.Male;
            this.ip = response.Ip;
            this.money = response.Coin;
            this.roomId = response.RoomId;
            this.vipTime = response.Vip;
            // Both map entries are optional, but a present value that does not parse makes
            // int.Parse or bool.Parse throw, and construction fails.
            if (response.Datas.ContainsKey("State"))
            {
                this.state = int.Parse(response.Datas["State"]);
            }
            if (response.Datas.ContainsKey("IgnoreRefCode"))
            {
                // bool.Parse accepts "True" or "False" in any letter case.
                this.ignoreRefCode = bool.Parse(response.Datas["IgnoreRefCode"]);
            }
        }

        /// <summary>
        /// Sets the balance to the given value rather than adding to it, so callers pass the new
        /// total.
        /// </summary>
        public void ChangeMoney(int value)
        {
            money = value;
        }

        /// <summary>
        /// Overwrites the stored VIP value, which MainPanel.Update reads as DateTime ticks.
        /// </summary>
        public void ChangeVip(long value)
        {
            vipTime = value;
        }
    }
}

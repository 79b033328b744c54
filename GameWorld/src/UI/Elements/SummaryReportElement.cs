/*
 * Shows the end-of-match report. InitPlayers fills the head slots in order and hides unused ones.
 * FillData stores the room id, which the renew button uses to ask the server to enter the same
 * room again. It also shows the room number and time, sorts the total scores from highest to
 * lowest and updates each visible head whose id matches. The share button shows only when the
 * ChannelName app argument is non-empty. The renew button is hidden when hideRenew is true.
 */
using System;
using System.Collections.Generic;
using CoreFoundation;
using GameWorld;
using Google.Protobuf.Collections;
using UnityEngine;
using UnityEngine.UI;
using UISystem;

namespace GameWorld.UI.Elements
{
    public class SummaryReportElement : MonoBehaviour
    {
        [SerializeField] private SummaryPlayerHeadElement[] playerList = null;
        [SerializeField] private Text roomNumber = null;        //房间号
        [SerializeField] private Text timeText = null;          //对局时间
        [SerializeField] private Button renewBtn = null;        //再来一局按钮
        [SerializeField] private GameObject shareGo = null;     //分享按钮

        private bool initPlayer = false;
        public bool IsInitPlayer
        {
            get => initPlayer;
            set => initPlayer = value;
        }

        //当前房间Id
        private int curRoomId = 0;

        /// <summary>
        /// Uses the room id from the last FillData; before any FillData it is 0.
        /// </summary>
        public void OnRenewButtonClicked()
        {
            GameServer.Instance.RequestEnterRoom(curRoomId);
        }

        public void OnExitButtonClicked()
        {
            UIManager.Switch("MainPanel", "RoomPanel");
        }

        public void InitPlayers(List<PlayerInfoElement> players)
        {
            for (int i = 0; i < players.Count; i++)
            {
                PlayerInfoElement player = players[i];
                // More players than slots throws IndexOutOfRangeException.
                playerList[i].FillData(player);
            }
            for (int i = players.Count; i < playerList.Length; i++)
            {
                playerList[i].HideElement();
            }
            initPlayer = true;
        }

        public void FillData(int roomId, MapField<long, int> totalScoreDict, long time, bool hideRenew = false)
        {
            //赋值房间Id
            curRoomId = roomId;

            //房间号
            roomNumber.text = string.Format("房间号: {0}", roomId);
            //对局时间
            DateTime dateTime = new DateTime(time);
            // The DateTime(long) constructor reads time as ticks of 100 ns since 0001-01-01, not
            // as Unix seconds or milliseconds.
            timeText.text = dateTime.ToString("yyyy-MM-dd HH:mm:ss");

            //玩家数据
            List<TempData> sourceList = new List<TempData>();
            foreach (var kv in totalScoreDict)
            {
                sourceList.Add(new TempData(kv.Key, kv.Value));
            }
            // Sorts descending by score; for example, 5, -2 and 10 become 10, 5, -2.
            sourceList.Sort(new Comparison<TempData>((a, b) => {
                return b.Source.CompareTo(a.Source);
            }));
            for (int i = 0; i < sourceList.Count; i++)
            {
                PlayerHeadElement player = GetPlayer(sourceList[i].ID);
                // Players without an active matching head are skipped.
                if (player == null)
                {
                    continue;
                }
                player.UpdateSource(sourceList[i].Source);
            }

            //如果渠道名为空，则不显示分享按钮
            if (string.IsNullOrEmpty(App.GetAppArg("ChannelName")))
            {
                shareGo.SetActive(false);
            }
            else
            {
                shareGo.SetActive(true);
            }

            // The null checks allow the renew button to be unassigned; passing true hides it.
            renewBtn?.gameObject?.SetActive(!hideRenew);

            ShowElement();
        }

        public void ShowElement()
        {
            gameObject.SetActive(true);
        }

        public void HideElement()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the first active slot whose player id matches, or null when none does.
        /// </summary>
        SummaryPlayerHeadElement GetPlayer(long id)
        {
            for (int i = 0; i < playerList.Length; i++)
            {
                var player = playerList[i];
                if (!player.ActiveSelf)
                    continue;
                if (player.PlayerInfo.PlayerId == id)
                {
                    return player;
                }
            }
            return null;
        }

        /// <summary>
        /// Pairs a player id with a score so the totals can be sorted before the heads are updated.
        /// </summary>
        class TempData
        {
            public long ID { get; private set; } = 0;
            public int Source { get; private set; } = 0;

            public TempData(long id, int source)
            {
                ID = id;
                Source = source;
            }
        }
    }
}

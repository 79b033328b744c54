/*
 * Shows the result of one round. InitPlayers copies the table's players into the head slots in
 * order and hides unused slots. FillData takes the round's scores keyed by player id and updates
 * each visible head whose id matches. For the local player it also picks the sound and the win or
 * lose title. The ready button either runs the handler given to the last FillData or sends a ready
 * request and waits for its response. FillData relies on heads filled by InitPlayers, and
 * IsInitPlayer records that this happened.
 */
using System;
using System.Collections.Generic;
using CoreFoundation;
using Google.Protobuf.Collections;
using UnityEngine;
using UnityEngine.UI;
using GameProtocol.Protocols;
using Google.Protobuf.Reflection;

namespace GameWorld.UI.Elements
{
    public class SummaryElement : MonoBehaviour
    {
        [SerializeField] private PlayerHeadElement[] playerHeads = null;
        [SerializeField] private GameObject animationNode = null;
        [SerializeField] private Text roundText = null;
        [SerializeField] private GameObject winTitle = null;
        [SerializeField] private GameObject lostTitle = null;
        /// <summary>
        /// Set true by InitPlayers; the public setter lets callers clear it so the heads get filled
        /// again.
        /// </summary>
        private bool initPlayer = false;
        public bool IsInitPlayer
        {
            get => initPlayer;
            set => initPlayer = value;
        }

        /// <summary>
        /// Replaced on every FillData and null when no handler is passed, so an earlier override
        /// never carries into a later round.
        /// </summary>
        private System.Action overrideClickHandler = null;

        public void OnChangeActive(bool active)
        {
            animationNode.SetActive(active);
        }

        public void ReadyButtonClick()
        {
            if (overrideClickHandler != null)
            {
                overrideClickHandler();
            }
            else
            {
                ReadyRoundRequest request = new ReadyRoundRequest() { Ready = true };
                // The wait for the response starts only if the send reports success.
                if (GameServer.Instance.RequestSend(request))
                {
                    GameWorld.Instance.WaitingMessage(ReadyRoundResponse.Descriptor);
                }
            }
        }

        public void InitPlayers(List<PlayerInfoElement> players)
        {
            // Assumes there are no more players than head slots; a larger list throws
            // IndexOutOfRangeException.
            for (int i = 0; i < players.Count; i++)
            {
                PlayerInfoElement player = players[i];
                playerHeads[i].FillData(player);
            }
            for (int i = players.Count; i < playerHeads.Length; i++)
            {
                playerHeads[i].HideElement();
            }
            initPlayer = true;
        }

        public void FillData(int round, MapField<long, int> roundScoreDict, System.Action clickHandle = null)
        {
            overrideClickHandler = clickHandle;
            roundText.text = round.ToString();
            foreach (var kv in roundScoreDict)
            {
                PlayerHeadElement player = GetPlayer(kv.Key);
                if (player == null)
                {
                    // Ids with no visible head are skipped without error.
                    continue;
                }

                //播放音效
                if (GameWorld.Instance.IsLocalPlayer(kv.Key))
                {
                    int score = kv.Value;
                    // A score of 0 counts as a win. For example, 0 gives audio 5 with the win
                    // title, 4 gives 2, and -3 gives 3 with the lose title.
                    bool isWin = kv.Value >= 0;
                    //2赢 3输，得分为0时为5
                    int audioIndex = 0;
                    if (isWin)
                    {
                        audioIndex = score == 0 ? 5 : 2;
                    }
                    else
                    {
                        audioIndex = 3;
                    }
                    GameWorld.audioManager.PlayAudio(audioIndex, true);
                    //胜利失败文字显示
                    winTitle.SetActive(isWin);
                    lostTitle.SetActive(!isWin);
                }
                
                // Every matched head gets its score, the local player's included.
                player.UpdateSource(kv.Value);
            }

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
        /// Returns the first active head whose player id matches, or null. Slots hidden by
        /// InitPlayers are never matched.
        /// </summary>
        PlayerHeadElement GetPlayer(long id)
        {
            for (int i = 0; i < playerHeads.Length; i++)
            {
                var player = playerHeads[i];
                if (!player.ActiveSelf)
                    continue;
                if (player.PlayerInfo.PlayerId == id)
                {
                    return player;
                }
            }
            return null;
        }
    }
}

/*
 * Fills a fixed set of record rows from a TakeRecordResponse passed as requestData.
 * RecordPanel.OnRefreshing sorts the records newest first and hands each one to a RecordItem,
 * which sets its room, time and player texts and shows or hides one RecordSourceItem per player
 * slot. Rows and slots without data are deactivated. Scrolling is turned off while the rows are
 * refilled and turned back on once the panel has finished showing.
 */
using GameProtocol.Protocols;
using System.Collections.Generic;
using UISystem;
using UnityEngine;
using UnityEngine.UI;
using GameWorld.Utilities;

namespace GameWorld.UI
{

    public class RecordPanel : UIPanel
    {
        [SerializeField]
        private RecordItem[] items;
        [SerializeField]
        private VerticalLayoutGroup vLayout;
        [SerializeField]
        private RectTransform contentRts;
        [SerializeField]
        private ScrollRect scrollRect;
        protected override void OnRefreshing()
        {
            base.OnRefreshing();
            // A missing or differently typed requestData gives an empty list, so every row is
            // hidden. The comparison runs b against a, which puts the largest Time first.
            List<RecordInfo> records = new List<RecordInfo>((requestData as TakeRecordResponse)?.Records ?? new Google.Protobuf.Collections.RepeatedField<RecordInfo>());
            records.Sort((RecordInfo a, RecordInfo b) => b.Time.CompareTo(a.Time));
            // Only items.Length rows exist; records beyond that count are not displayed.
            for (int i = 0; i < items.Length; i++)
            {

                if (i < records.Count)
                {
                    items[i].ShowElement(records[i]);
                }
                else
                {
                    items[i].HideElement();
                }


            }
            // Paired with OnShowed, which turns the ScrollRect back on.
            scrollRect.enabled = false;
        }
        protected override void OnShowing()
        {
            base.OnShowing();
        }
        protected override void OnShowed()
        {
            base.OnShowed();
            scrollRect.enabled = true;
        }
        protected override void OnRequestHide()
        {
            base.OnRequestHide();
            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
        }
        protected override void OnRequestShow()
        {
            base.OnRequestShow();
            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
        }
    }
    public sealed class RecordItem : MonoBehaviour
    {
        [SerializeField]
        private Text roomNumber;
        [SerializeField]
        private Text roomType;
        [SerializeField]
        private RecordSourceItem[] sourceItems;
        [SerializeField]
        private Text time1;
        [SerializeField]
        private Text time2;
        public void ShowElement(RecordInfo info)
        {
            roomNumber.text = info.RoomId.ToString();
            // Time is read as DateTime ticks and split into a two-digit-year date and a 24-hour
            // clock time.
            System.DateTime dt = new System.DateTime(info.Time);
            time1.text = dt.ToString("yy-MM-dd");
            time2.text = dt.ToString("HH:mm:ss");
            int playerNum = info.Players.Count;
            // The label is the player count followed by 人场.
            roomType.text = string.Format("{0}人场",playerNum);
         

            // Slots past the player count and null player entries are hidden; the others show the
            // nickname and the score as text.
            for (int i = 0; i < sourceItems.Length; i++)
            {
                if (i >= playerNum)
                {
                    sourceItems[i].HideElement();
                }
                else
                {
                    RecordPlayerInfo pInfo = info.Players[i];
                    if (pInfo == null)
                    {
                        sourceItems[i].HideElement();
                    }
                    else
                    {
                        sourceItems[i].ShowElement(pInfo.Nick, pInfo.Score.ToString());
                    }
                }
            }
            this.gameObject.SetActive(true);


        }
        public void HideElement()
        {
            this.gameObject.SetActive(false);
        }
    }
    public sealed class RecordSourceItem : MonoBehaviour
    {
        [SerializeField]
        private Text playerName;
        [SerializeField]
        private Text source;
        /// <summary>
        /// Sets both texts and activates the slot; HideElement only deactivates it, leaving the old
        /// texts in place.
        /// </summary>
        public void ShowElement(string name, string source)
        {
            playerName.text = name;
            this.source.text = source;
           
            gameObject.SetActive(true);

        }
        public void HideElement()
        {
            gameObject.SetActive(false);
        }
    }
}

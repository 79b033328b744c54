/*
 * Keypad panel for entering a room number. Each digit key fills the next text slot, and delete
 * clears the last filled one. Filling the final slot joins the digits into a number and asks the
 * server to query that room. Refreshing the panel empties all slots and starts over.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UISystem;
using GameWorld.UI.Elements;
using GameProtocol.Protocols;
using GameWorld.Utilities;

namespace GameWorld.UI
{
    public sealed class EnterRoomPanel : UIPanel
    {
        [SerializeField]
        private Text[] numberTexts;

        //--- Event ---//
        public void OnNumberKeyClicked(int value)
        {
            SetNumber(value);
        }

        public void OnDeleteKeyClicked()
        {
            CleanNumber();
        }

        public void HidePanel()
        {
            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);

            Hide();
        }

        protected override void OnRefreshing()
        {
            base.OnRefreshing();

            curIndex = 0;
            for (int i = 0; i < numberTexts.Length; ++i)
            {
                var number = numberTexts?[i];
                if (number == null)
                {
                    continue;
                }

                number.text = string.Empty;
            }
        }

        protected override void OnRequestShow()
        {
            base.OnRequestShow();

            GameWorld.audioManager.PlayAudio((int)PlayerCommand.HOUSE_CARD, true);
        }

        /// <summary>
        /// curIndex is the next slot to fill; once it reaches numberTexts.Length, further digits
        /// are ignored until a delete.
        /// </summary>
        private void SetNumber(int value)
        {
            //防止越界
            if (curIndex >= numberTexts.Length)
            {
                return;
            }

            var number = numberTexts?[curIndex];
            if (number == null)
            {
                return;
            }

            number.text = value.ToString();
            roomNumbers[curIndex] = value;

            ++curIndex;
            if (curIndex < numberTexts.Length)
            {
                return;
            }

            string numberStr = string.Empty;
            for (int i = 0; i < roomNumbers.Length; ++i)
            {
                numberStr += roomNumbers[i].ToString();
            }
            // Digits 0,1,2,3,4,5 join to "012345", which parses to 12345, so a leading zero is
            // dropped.
            int roomId = int.Parse(numberStr);
            GameServer.Instance.RequestQueryRoom(roomId);
        }

        /// <summary>
        /// Steps back one slot and clears its text; with no digits entered it clears slot 0. The
        /// stored digit stays in roomNumbers until that slot is typed again, which overwrites it.
        /// </summary>
        private void CleanNumber()
        {
            curIndex = curIndex > 0 ? curIndex - 1 : 0;

            Text number = numberTexts[curIndex];

            number.text = string.Empty;
        }

        private int curIndex = 0;
        private int[] roomNumbers = new int[6];
    }
}

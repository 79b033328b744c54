/*
 * Collects room-creation options from toggles, shows the resulting price and sends one packed
 * integer to GameServer.Instance.RequestCreateRoom. When the panel is prepared, it restores the
 * last choices from PlayerPrefs, keeping only those whose bit is set in GameWorld.gameModeMask,
 * and then hooks the AA toggle. OnRefreshing reads the player count from requestData and
 * recomputes the cost. OnEnterButtonClicked writes the choices back under the same PlayerPrefs
 * keys before packing them, so the next opening starts from them. The fields count, isAA and
 * playerCount are shared between the change handlers and CalculationCost.
 */
using DG.Tweening;
using GameProtocol.Protocols;
using System;
using UISystem;
using UnityEngine;
using UnityEngine.UI;
using GameWorld.Utilities;

namespace GameWorld.UI
{
    public sealed class CreateRoomPanel : UIPanel
    {
        [SerializeField]
        private Toggle aaToggle = null;
        [SerializeField]
        private Text cost = null;

        /// <summary>
        /// Set by OnCountChanged; it multiplies the price in CalculationCost and is shifted left by
        /// 4 in the request, below the AA bit at 8.
        /// </summary>
        [SerializeField]
        private int count = 1;
        [SerializeField]
        private bool isAA = true;
        [SerializeField]
        private Toggle headExToggle = null;
        [SerializeField]
        private Toggle hasHorseToggle = null;
        [SerializeField]
        private Toggle[] horseToggles = null;
        [SerializeField]
        private Toggle specialToggle = null;
        [SerializeField]
        private Toggle jokerToggle = null;
        [SerializeField]
        private Toggle fiveColorToggle = null;


        /// <summary>
        /// Replaced from requestData in OnRefreshing; it sits at bit 0 of the request and
        /// multiplies the cost when AA is off.
        /// </summary>
        private int playerCount = 2;

        public void OnCountChanged(int value)
        {
            count = value;
                CalculationCost();
        }
        /// <summary>
        /// 打假事件
        /// </summary>
        public void OnJokerChanged()
        {
            // Any change of the joker toggle clears the other three mode toggles, and they stay
            // locked while joker is on; turning joker off makes them clickable again but does not
            // restore their earlier state.
            headExToggle.interactable = !jokerToggle.isOn;
            headExToggle.isOn = false;
            specialToggle.interactable = !jokerToggle.isOn;
            specialToggle.isOn = false;
            fiveColorToggle.interactable = !jokerToggle.isOn;
            fiveColorToggle.isOn = false;
        }

        public void OnEnterButtonClicked()
        {
            // An option counts only if its toggle is on and its bit is set in the mask, so a
            // toggle that is on but hidden is saved and sent as 0.
            int modeMask = GameWorld.gameModeMask;

            int aaOn = isAA ? 1 : 0;
            PlayerPrefs.SetInt("Room_AA", aaOn);

            int headExOn = headExToggle.isOn && (modeMask & 1) > 0 ? 1 : 0;
            PlayerPrefs.SetInt("Room_HeadEx", headExOn);
            int specialOn = specialToggle.isOn && (modeMask & 2) > 0 ? 1 : 0;
            PlayerPrefs.SetInt("Room_Special", specialOn);
            int jokerOn = jokerToggle.isOn && (modeMask & 4) > 0 ? 1 : 0;
            PlayerPrefs.SetInt("Room_Joker", jokerOn);
            int fiveColorOn = fiveColorToggle.isOn && (modeMask & 8) > 0 ? 1 : 0;
            PlayerPrefs.SetInt("Room_FiveColor", fiveColorOn);

            // Shift binds tighter than |, so player count sits at bit 0, count from bit 4, then
            // AA, special, head-ex, joker and five-color at bits 8 to 12. For example, 4 players,
            // count 2 and AA only gives 4 | 32 | 256 = 292.
            var gameParam = playerCount | count << 4 | aaOn << 8 | specialOn << 9 | headExOn << 10 | jokerOn << 11 | fiveColorOn << 12;

            // Only the first of the first three horse toggles that is on is used; its index i is
            // saved and sets bit 20 + i, since + binds tighter than <<, so i = 1 sets 1 << 21. If
            // none is on, no horse bit is set and Room_Horse is not written.
            if (hasHorseToggle.isOn)
            {
                for (int i = 0; i < 3; i++)
                {
                    var toggleIsOn = horseToggles[i].isOn;
                    if (toggleIsOn)
                    {
                        PlayerPrefs.SetInt("Room_Horse", i);
                        gameParam |= 1 << 20 + i;
                        break;
                    }
                }
            }
            else
            {
                // -1 is the value OnPrepared reads as no horse.
                PlayerPrefs.SetInt("Room_Horse", -1);
            }

            GameServer.Instance.RequestCreateRoom(gameParam);
        }

        /// <summary>
        /// Horse toggles are clickable only while hasHorseToggle is on, and then the unselected
        /// ones are dimmed to half alpha; when it is off, every one is drawn full white.
        /// </summary>
        public void OnHorseActived()
        {
            for (int i = 0; i < horseToggles.Length; i++)
            {
                Toggle toggle = horseToggles[i];
                toggle.interactable = hasHorseToggle.isOn;
                if (hasHorseToggle.isOn && !toggle.isOn)
                {
                    toggle.targetGraphic.color = new Color(1f, 1f, 1f, 0.5f);
                }
                else
                {
                    toggle.targetGraphic.color = Color.white;
                }
            }
        }

        /// <summary>
        /// Marks the given toggle as chosen by colour alone, full white for it and half alpha for
        /// every other horse toggle; isOn is not changed.
        /// </summary>
        public void OnHorseChanged(Toggle toggle)
        {
            toggle.targetGraphic.color = Color.white;
            for (int i = 0; i < horseToggles.Length; i++)
            {
                Toggle other = horseToggles[i];
                if (other != toggle)
                {
                    other.targetGraphic.color = new Color(1f, 1f, 1f, 0.5f);
                }
            }
        }

        /// <summary>
        /// Called from the listener added in OnPrepared; the cost is recomputed because AA decides
        /// whether the price is multiplied by the player count.
        /// </summary>
        private void OnAAValueChanged(Toggle toggle, bool value)
        {
            isAA = value;
            CalculationCost();
        }

        /// <summary>
        /// With count 2, a room price of 3 and 4 players, AA shows 6 and non-AA shows 2 × 3 × 4 =
        /// 24.
        /// </summary>
        private void CalculationCost()
        {
            int cost = count * GameWorld.roomPrice;
            if (!isAA)
            {
                cost *= playerCount;
            }

            this.cost.text = cost.ToString();
        }

        /// <summary>
        /// Plays the FLIPPAI sound before hiding.
        /// </summary>
        public void HidePanel()
        {
            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
            Hide();
        }

        protected override bool OnPrepared()
        {
            base.OnPrepared();
            int modeMask = GameWorld.gameModeMask;
            // AA
            int savedAA = PlayerPrefs.GetInt("Room_AA", 1);
            int savedSpecial = PlayerPrefs.GetInt("Room_Special", 0);
            int savedHeadEx = PlayerPrefs.GetInt("Room_HeadEx", 0);
            int savedJoker = PlayerPrefs.GetInt("Room_Joker", 0);
            int savedFiveColor = PlayerPrefs.GetInt("Room_FiveColor", 0);

            // The AA key defaults to 1, so a first run starts in AA mode, while every other mode
            // defaults to off.
            aaToggle.isOn = savedAA == 1;
            // The AA listener is added only below, so the saved choice is copied to isAA here.
            isAA = aaToggle.isOn;

            // 玩法
            headExToggle.isOn = savedHeadEx != 0 && (modeMask & 1) != 0; 
            // A saved mode is restored only if its bit is still in the mask.
            specialToggle.isOn = savedSpecial != 0 && (modeMask & 2) != 0;
            jokerToggle.isOn = savedJoker != 0 && (modeMask & 4) != 0;
            fiveColorToggle.isOn = savedFiveColor != 0 && (modeMask & 8) != 0;

            // 扎码
            int horseSave = PlayerPrefs.GetInt("Room_Horse", -1);
            // -1 is written when no horse was chosen and is also the first-run default; it turns
            // horses off and calls OnHorseActived to lock and repaint the horse toggles.
            if (horseSave == -1)
            {
                hasHorseToggle.isOn = false;
                OnHorseActived();
            }
            else
            {
                hasHorseToggle.isOn = true;
                // A saved index past the end of the array falls back to the first toggle; an empty
                // array leaves no horse selected.
                if (horseToggles.Length > horseSave)
                {        
                    Toggle toggle = horseToggles[horseSave];
                    toggle.isOn = true;
                    OnHorseChanged(toggle);
                }
                else if (horseToggles.Length > 0)
                {
                 
                    Toggle toggle = horseToggles[0];
                    toggle.isOn = true;
                    OnHorseChanged(toggle);
                }
            }
           
            // listen
            aaToggle.onValueChanged.AddListener((value) => OnAAValueChanged(aaToggle, value));

            return true;
        }

        protected override void OnRefreshing()
        {
            base.OnRefreshing();
            // requestData is expected to carry the player count and is converted with
            // Convert.ToInt32 before the cost is recomputed.
            playerCount = Convert.ToInt32(requestData);
            
            CalculationCost();
        }

        protected override void OnRequestShow()
        {
            base.OnRequestShow();
            GameWorld.audioManager.PlayAudio((int)PlayerCommand.HOUSE_CARD, true);
        }

        protected override void OnShowing()
        {
            base.OnShowing();
            int modeMask = GameWorld.gameModeMask;
            // Interactivity is restored only when the joker bit is absent; with joker available,
            // the lock set by OnJokerChanged is kept.
            if ((modeMask & 4) == 0)
            {
                headExToggle.interactable = true;
                specialToggle.interactable = true;
                fiveColorToggle.interactable = true;
            }
            // Each mode toggle is shown only when its bit is set in the mask.
            headExToggle.gameObject.SetActive((modeMask & 1) != 0);
            specialToggle.gameObject.SetActive((modeMask & 2) != 0);
            jokerToggle.gameObject.SetActive((modeMask & 4) != 0);
            fiveColorToggle.gameObject.SetActive((modeMask & 8) != 0);
        }
    }
}

/*
 * Drives one seat's player panel at the table. It extends the player head with a ready tag, an
 * offline marker, a row of dealt cards, a "placed" card, a result element and timed voice and text
 * bubbles. FillData and ShowEmpty clear the ready tag, and Reset hides the cards, the result and
 * both bubbles. SendCard caches the card row's children on first use and hides them. A coroutine
 * then reveals one card every 0.1 s and runs the stored callback when it finishes. ShowVoice and
 * ShowWord each keep one coroutine handle, so a new bubble cancels the previous hide timer before
 * starting its own.
 */
using System.Collections;
using System.Collections.Generic;
using CoreFoundation;
using GameProtocol.Protocols;
using UISystem;
using UnityEngine;
using UnityEngine.UI;

namespace GameWorld.UI.Elements
{
    public sealed class PlayerInfoElement : PlayerHeadElement
    {
        [SerializeField] private GameObject unline = null;
        [SerializeField] private GameObject readyTag = null;
        [SerializeField] private GameObject cardList = null;
        [SerializeField] private GameObject readyCard = null;
        [SerializeField] private EqualResultElement equalResultElement = null;
        [SerializeField] private SeatEnum seatType = SeatEnum.Bottom;
        [SerializeField] private Image voiceImage = null;
        [SerializeField] private Image wordImage = null;
        [SerializeField] private Text wordText = null;
        private List<GameObject> animCardList = null;
        private System.Action sendCardCallBack = null;
        private Coroutine voiceCoroutine = null;
        private Coroutine wordCoroutine = null;
        /// <summary>
        /// Set only by ShowEqual and null until its first call, so readers must handle null.
        /// </summary>
        public Dictionary<int, bool> GrandSlamDict { get; private set; } = null;
        public bool AllGrandSlam { get; private set; } = false;

        /// <summary>
        /// Changed only through UpdateRoundSource and exposed read-only as RoundSource.
        /// </summary>
        private int roundSource = 0;

        public EqualResultElement ResultElement => equalResultElement;

        public int RoundSource => roundSource;

        public SeatEnum SeatType => seatType;

        public override void FillData(RoomPlayerInfo data, Texture2D headTexture)
        {
            base.FillData(data, headTexture);

            ShowReady(false);

            voiceImage.gameObject.SetActive(false);
            wordImage.gameObject.SetActive(false);
            wordText.gameObject.SetActive(false);
        }

        /// <summary>
        /// 显示空位
        /// </summary>
        public override void ShowEmpty()
        {
            base.ShowEmpty();

            ShowReady(false);

            // Passing true hides the offline marker, so an empty seat never shows as offline.
            ChangeState(true);
            Reset();
        }

        public override void HideElement()
        {
            base.HideElement();

            // Dropping the click handler keeps a hidden seat from calling the handler of the
            // player who sat there before.
            onHeadClickHandler = null;
            Reset();
        }

        public void Reset()
        {
            //隐藏牌
            ChangeActive(cardList, false);
            ChangeActive(readyCard, false);
            //隐藏等结果
            equalResultElement?.HideElement();
            //隐藏表情发言
            voiceImage.gameObject.SetActive(false);
            wordImage.gameObject.SetActive(false);
            wordText.gameObject.SetActive(false);
        }

        /// <summary>
        /// 发牌动画
        /// </summary>
        public void SendCard(System.Action callBack)
        {
            // Read from the field only when SendCardAnim ends. A second SendCard before the first
            // finishes replaces it, so both running animations call the newer callback.
            sendCardCallBack = callBack;
            ShowReady(false);

            // The list is built once from cardList's children at the time of the first call, and
            // children added later are never animated.
            if (animCardList == null)
            {
                animCardList = new List<GameObject>();
                var parent = cardList.transform;
                for (int i = 0, max = cardList.transform.childCount; i < max; i++)
                {
                    var child = parent.GetChild(i);
                    animCardList.Add(child.gameObject);
                }
            }

            // Hiding every card first makes each deal start from an empty row.
            for (int i = 0; i < animCardList.Count; i++)
            {
                animCardList[i].SetActive(false);
            }

            // Passing false shows cardList and hides readyCard, so the row is visible while its
            // children appear one by one.
            ShowPutComplete(false);
            StartCoroutine(SendCardAnim());
        }

        /// <summary>
        /// 显示摆为完成
        /// </summary>
        /// <param name="value"></param>
        public void ShowPutComplete(bool value)
        {
            // cardList and readyCard are always set to opposite states.
            ChangeActive(cardList, !value);
            ChangeActive(readyCard, value);
        }

        public void ShowReady(bool value)
        {
            readyTag.SetActive(value);
        }

        public void ShowEqual(Dictionary<int, bool> grandSlamDict, bool allGrandSlam)
        {
            GrandSlamDict = grandSlamDict;
            AllGrandSlam = allGrandSlam;

            // Only the grand slam data is stored here; both card displays are hidden rather than
            // drawn.
            ChangeActive(cardList, false);
            ChangeActive(readyCard, false);
        }

        public void ChangeState(bool value)
        {
            //在线时隐藏离线标记
            unline.SetActive(!value);
        }

        public void UpdateRoundSource(int source)
        {
            this.roundSource = source;
        }

        public void ShowVoice(float time)
        {
            voiceImage.gameObject.SetActive(true);
            // Stopping the older timer keeps it from hiding the icon that was just shown again.
            if (voiceCoroutine != null)
            {
                App.StopCoroutine(voiceCoroutine);
            }
            voiceCoroutine = App.StartCoroutine(WaitVoice(time));
        }

        public void ShowWord(string content, float time)
        {
            //气泡
            wordImage.gameObject.SetActive(true);
            wordText.gameObject.SetActive(true);
            //时间
            if (wordCoroutine != null)
            {
                App.StopCoroutine(wordCoroutine);
            }

            //文字
            wordText.text = content;
            // Rebuilding the layout now makes sizeDelta reflect the new text in this frame rather
            // than the old one.
            LayoutRebuilder.ForceRebuildLayoutImmediate(wordText.rectTransform);
            Vector2 bubbleSize = wordText.rectTransform.sizeDelta;
            // The bubble is 60 units wider than the text and keeps the text's height; for example,
            // a text width of 200 gives a bubble width of 260.
            bubbleSize.x += 60;
            wordImage.rectTransform.sizeDelta = bubbleSize;//修改气泡宽度

            wordCoroutine = App.StartCoroutine(WaitWord(time));
        }

        IEnumerator WaitVoice(float time)
        {
            yield return new WaitForSeconds(time);
            voiceImage.gameObject.SetActive(false);
        }

        IEnumerator WaitWord(float time)
        {
            yield return new WaitForSeconds(time);
            wordImage.gameObject.SetActive(false);
            wordText.gameObject.SetActive(false);
        }

        IEnumerator SendCardAnim()
        {
            for (int i = 0; i < animCardList.Count; i++)
            {
                GameWorld.audioManager.PlayAudio(4, true);
                animCardList[i].SetActive(true);
                // One card appears per 0.1 s. With 5 children the last appears after about 0.4 s,
                // and the callback runs after about 0.5 s plus one frame.
                yield return new WaitForSeconds(0.1f);
            }
            yield return 0;

            if (sendCardCallBack != null)
            {
                sendCardCallBack();
            }
        }
    }
}

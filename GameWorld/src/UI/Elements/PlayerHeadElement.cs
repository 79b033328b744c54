/*
 * Shows one seat's avatar, nickname, owner tag and score, and reports clicks on an occupied seat
 * through onHeadClickHandler. Visibility is toggled on headRoot rather than on the component's own
 * GameObject, and ActiveSelf reads that same object. A seat is filled either from server player
 * data with a texture or by copying another head element.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UISystem;
using GameProtocol.Protocols;

namespace GameWorld.UI.Elements
{
    public class PlayerHeadElement : MonoBehaviour
    {
        /// <summary>
        /// Static, so one dictionary is shared by every instance.
        /// </summary>
        public static Dictionary<string, Texture> imageCache = new Dictionary<string, Texture>();
        public Action<PlayerHeadElement> onHeadClickHandler;

        [SerializeField]
        private GameObject headRoot;

        [SerializeField]
        private Text playerName;

        [SerializeField]
        private RawImage playerHead;

        [SerializeField]
        private GameObject ownTag;

        [SerializeField]
        private Text source;

        protected RoomPlayerInfo playerInfo;
        public RawImage Head
        {
            get
            {
                return playerHead;
            }
        }

        public RoomPlayerInfo PlayerInfo
        {
            get { return playerInfo; }
        }

        public bool ActiveSelf
        {
            get
            {
                return headRoot.activeSelf;
            }
        }

        /// <summary>
        /// The handler receives the element itself, so it can read both PlayerInfo and the Head
        /// texture.
        /// </summary>
        public virtual void OnHeadClicked()
        {
            if (playerInfo == null)
            {
                return;
            }
            //显示Info
            onHeadClickHandler?.Invoke(this);
        }

        public virtual void HideElement()
        {
            ChangeActive(headRoot, false);
        }
        public virtual void ShowElement()
        {
            ChangeActive(headRoot, true);
        }

        public virtual void FillData(RoomPlayerInfo data, Texture2D headTexture)
        {
            this.playerInfo = data;
            // A null texture falls back to RoomPanel.DefaultIcon, so a missing avatar shows the
            // default icon.
            playerHead.texture = headTexture ?? RoomPanel.DefaultIcon;
            playerName.text = data.Nick;
            ownTag.SetActive(data.Owner);
            ShowElement();
        }

        /// <summary>
        /// Copies the other element's player and its current texture by reference. The source must
        /// already hold a player, because its Nick and Owner are read without a null check.
        /// </summary>
        public virtual void FillData(PlayerHeadElement data)
        {
            playerInfo = data.PlayerInfo;
            playerHead.texture = data.playerHead.texture;
            playerName.text = playerInfo.Nick;
            ownTag.SetActive(playerInfo.Owner);
            ShowElement();
        }

        /// <summary>
        /// Sets only the score text; the value is not stored in playerInfo, and ShowEmpty resets it
        /// to 0.
        /// </summary>
        public virtual void UpdateSource(int value)
        {
            source.text = value.ToString();
        }

        /// <summary>
        /// Shows the seat with the default icon, a blank name and score 0; playerInfo is cleared, so a
        /// click does nothing.
        /// </summary>
        public virtual void ShowEmpty()
        {
            playerInfo = null;
            ChangeActive(headRoot, true);
            playerHead.texture = RoomPanel.DefaultIcon;
            playerName.text = string.Empty;
            source.text = "0";
            ownTag.SetActive(false);
        }

        /// <summary>
        /// Null objects are ignored, and SetActive is called only when the state actually changes.
        /// </summary>
        protected virtual void ChangeActive(GameObject go, bool active)
        {
            if(go == null)
            {
                return;
            }

            if(go.activeSelf == active)
            {
                return;
            }

            go.SetActive(active);
        }
    }
}

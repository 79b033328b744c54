/*
 * Chat window that sends typed or preset text to the game server and appends received messages to
 * a scrolling text log. Typed text goes out through SendMessage, and preset phrases go out through
 * SendQuickMessage as "@<id>". Incoming ChatContentMessage objects arrive as panel request data
 * and are drawn in OnRefreshing. The "clear" command empties the log.
 */
namespace GameWorld.UI
{
    using GameProtocol.Protocols;
    using global::GameWorld.UI.Elements;
    using System;
    using UISystem;
    using UnityEngine.UI;
    using UnityEngine;

    public class ChatPanel : UIPanel
    {
        #region Inspector
        [SerializeField]
        private InputField messageInput = null;

        [SerializeField]
        private ScrollRect scrollView = null;

        [SerializeField]
        private Text messageText = null;
        #endregion

        #region override functions
        public void HidePanel()
        {
            Hide();
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMessage()
        {
            string content = messageInput.text;
            // Leading '@' and '#' are trimmed only for the emptiness check, so input made only of
            // those characters is not sent; the request below still carries the untrimmed text.
            content = content.TrimStart('@', '#');
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            ChatContentRequest request = new ChatContentRequest();
            request.Content = messageInput.text;
            // The input is cleared and the panel hidden only when the send call reports success,
            // so after a failed send the typed text stays.
            if (GameServer.Instance.RequestSend(request))
            {
                messageInput.text = string.Empty;
                HidePanel();
            }
        }

        /// <summary>
        /// 发送快捷聊天信息
        /// </summary>
        /// <param name="id">快捷聊天编号</param>
        public void SendQuickMessage(int id)
        {
            ChatContentRequest request = new ChatContentRequest();
            // A quick-chat id of 5 becomes the content "@5".
            request.Content = string.Format("@{0}", id);
            if (GameServer.Instance.RequestSend(request))
            {
                HidePanel(); 
            }
        }

        protected override void OnRefreshing()
        {
            base.OnRefreshing();

            ChatContentMessage response = requestData as ChatContentMessage;
            if (response == null || string.IsNullOrEmpty(response.Content))
            {
                return;
            }

            string content = response.Content;

            // Content starting with "#" or "@" is never added to the log, and this includes the
            // quick-chat messages built by SendQuickMessage.
            if (content.StartsWith("#"))
            {
                return;
            }

            if (content.StartsWith("@"))
            {
                return;
            }

            // When the sender is not found among the room players, the numeric player id is shown
            // in place of a nickname.
            RoomPlayerInfo roomPlayerData = RoomPanel.GetPlayerInfo(response.PlayerId);
            if (roomPlayerData == null)
            {
                string text = string.Format("<color=#00ff00>{0}</color> 说: {1}\r\n", response.PlayerId, response.Content);
                messageText.text += text;
            }
            else
            {
                string text = string.Format("<color=#00ff00>{0}</color> 说: {1}\r\n", roomPlayerData.Nick, response.Content);
                messageText.text += text;
            }

            // A normalized position of zero scrolls to the bottom, so the newest line is visible.
            scrollView.normalizedPosition = Vector2.zero;
        }

        protected override void OnCommanding()
        {
            // Only the string command "clear" is handled; other commands leave the log unchanged.
            if (requestData != null && (string)requestData == "clear")
            {
                messageText.text = string.Empty;
            }
        }

        protected override void OnHided()
        {
            messageInput.text = string.Empty;
            base.OnHided();
        }
        #endregion
    }
}

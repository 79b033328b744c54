/*
 * Main lobby screen shown after login. On refresh it fills the player card from
 * GameWorld.localPlayer, hides the shop and homepage buttons for test-state players, loads the
 * head icon, and asks the server for the notice until a "notice" command delivers it. The commands
 * "coinChange", "vipChange" and "notice" each update one part of the view, and Update recomputes
 * the VIP countdown every frame from the stored ticks. Buttons open other panels through
 * UIManager, send shop and record requests, share through PlatformSDKManager, and toggle sub-views
 * with ShowAnimation and HideAnimation, which play DOTween animation components.
 */
namespace GameWorld.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using CoreFoundation;
    using GameProtocol.Protocols;
    using global::GameWorld.Object;
    using global::GameWorld.UI.Elements;
    using UISystem;
    using UnityEngine;
    using UnityEngine.UI;
    using global::GameWorld.Utilities;
    using DG.Tweening.Core;
    using CoreFoundation.Utilities;

    public sealed class MainPanel : UIPanel
    {
        #region Inspector
        [SerializeField]
        private Texture2D defaultIcon = null;

        [SerializeField]
        private PlayerInfoElement playerInfoElement = null;

        /// <summary>
        /// 公告
        /// </summary>
        [SerializeField]
        private GameObject noticeGo = null;

        [SerializeField]
        private Text noticeText = null;

        [SerializeField]
        private GameObject createRoomNode = null;

        /// <summary>
        /// 主页按钮
        /// </summary>
        [SerializeField]
        private GameObject homepageGo = null;

        /// <summary>
        /// 分享按钮
        /// </summary>
        [SerializeField]
        private GameObject shareBtn = null;

        /// <summary>
        /// 分享
        /// </summary>
        [SerializeField]
        private GameObject shareGo = null;

        /// <summary>
        /// 帮助
        /// </summary>
        [SerializeField]
        private GameObject helpGo = null;

        [SerializeField]
        private Text vipText = null;

        [SerializeField]
        private GameObject shopButton = null;

        #endregion

        #region Private Fields
        /// <summary>
        /// Stays true until a "notice" command arrives, so every refresh before that point sends
        /// another notice request.
        /// </summary>
        private bool isFirstNotice = true;
        #endregion

        #region override functions
        protected override bool OnPrepared()
        {
            // The share button is shown only when a channel name is set.
            if (string.IsNullOrEmpty(App.GetAppArg("ChannelName")))
            {
                shareBtn.SetActive(false);
            }
            else
            {
                shareBtn.SetActive(true);
            }

            return base.OnPrepared();
        }

        // 更新UI界面
        protected override void OnRefreshing()
        {
            base.OnRefreshing();

            LocalPlayer localPlayer = GameWorld.localPlayer;

            playerInfoElement.NickText.text = localPlayer.Nick;
            playerInfoElement.IDText.text = localPlayer.ID.ToString();
            playerInfoElement.MoneyText.text = localPlayer.Money.ToString();
            // Test-state players (state code 1) do not see the shop or homepage buttons.
            shopButton.SetActive(!localPlayer.TestState);

            homepageGo.SetActive(!localPlayer.TestState);

            if (string.IsNullOrEmpty(localPlayer.Icon))
            {
                playerInfoElement.HeadImage.texture = defaultIcon;
            }
            else
            {
                // The download runs on App's coroutine runner rather than on this panel.
                // DownloadHeadIcon sets the default icon itself when the download fails.
                App.StartCoroutine(DownloadHeadIcon(localPlayer.Icon));
            }

            // The flag is cleared only in OnCommanding, when the response is delivered, and not
            // when the request is sent.
            if (isFirstNotice)
            {
                //第一次打开界面时才进行通信请求
                TakeNoticeRequest request = new TakeNoticeRequest();
                if (GameServer.Instance.RequestSend(request))
                {
                    // After a successful send, the panel tells GameWorld which response descriptor
                    // to wait for.
                    GameWorld.Instance.WaitingMessage(TakeNoticeResponse.Descriptor);
                }
            }

            // Every refresh closes the create-room node; HideAnimation ignores it when it is
            // already inactive.
            HideCreateRoom();
        }

        protected override void OnCommanding()
        {
            // Index 0 holds the command name; for "notice", index 1 holds the TakeNoticeResponse.
            string command = requestDataArray[0] as string;
            Debug.LogFormat("Main Panel OnCommmanding: {0}", command);

            switch (command)
            {
                case "coinChange":
                    LocalPlayer localPlayer = GameWorld.localPlayer;
                    playerInfoElement.MoneyText.text = localPlayer.Money.ToString();
                    break;
                case "vipChange":
                    LocalPlayer lPlayer = GameWorld.localPlayer;
                    // Writes the raw ticks value, which Update then overwrites each frame with the
                    // formatted countdown.
                    vipText.text = lPlayer.VipTime.ToString();
                    break;
                case "notice":
                    //获取到公告后才能取消请求
                    this.isFirstNotice = false;
                    TakeNoticeResponse response = requestDataArray[1] as TakeNoticeResponse;
                    // A missing response clears the notice text, and the notice is animated in
                    // only when some text is present.
                    if (response != null)
                    {
                        this.noticeText.text = response.Content;
                    }
                    else
                    {
                        this.noticeText.text = string.Empty;
                    }
                    if (!string.IsNullOrEmpty(this.noticeText.text))
                    {
                        ShowAnimation(this.noticeGo);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Inspector Method
        public void OpenHomepage()
        {
            // Opens whatever the "HomeUrl" app argument holds.
            string url = App.GetAppArg("HomeUrl");
            Application.OpenURL(url);
        }

        /// <summary>
        /// 显示设置界面
        /// </summary>
        public void ShowSettingPanel()
        {
            UIManager.Show("SettingPanel", null, null);
        }

        /// <summary>
        /// 显示创建房间界面
        /// </summary>
        public void ShowCreateRoom()
        {
            ShowAnimation(createRoomNode);
        }

        /// <summary>
        /// 隐藏创建房间界面
        /// </summary>
        public void HideCreateRoom()
        {
            HideAnimation(createRoomNode);
        }

        /// <summary>
        /// 显示分享
        /// </summary>
        public void ShowShare()
        {
            //播放音效
            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
            ShowAnimation(shareGo);
        }

        /// <summary>
        /// 隐藏分享
        /// </summary>
        public void HideShare()
        {
            //播放音效
            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
            HideAnimation(shareGo);
        }

        /// <summary>
        /// 显示帮助
        /// </summary>
        public void ShowHelp()
        {
            //播放音效
            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
            ShowAnimation(helpGo);
        }

        /// <summary>
        /// 隐藏帮助
        /// </summary>
        public void HideHelp()
        {
            //播放音效
            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
            HideAnimation(helpGo);
        }

        /// <summary>
        /// 隐藏公告
        /// </summary>
        public void HideNotice()
        {
            //播放音效
            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
            HideAnimation(noticeGo);
        }

        /// <summary>
        /// 显示商店
        /// </summary>
        public void ShowShop()
        {
            TakeProductsRequest request = new TakeProductsRequest();

            if (GameServer.Instance.RequestSend(request))
            {
                GameWorld.Instance.WaitingMessage(TakeProductsResponse.Descriptor);
            }
        }

        /// <summary>
        /// 创建房间
        /// </summary>
        /// <param name="num">1:二人 2：三人 3：四人 </param>
        public void OnCreateRoom(int num)
        {
            // num is passed unchanged to CreateRoomPanel as its request data.
            UIManager.Show("CreateRoomPanel", null, num);
        }

        /// <summary>
        /// 进入房间
        /// </summary>
        public void ShowEnterRoom()
        {
            UIManager.Show("EnterRoomPanel", null, null);
        }

        /// <summary>
        /// 返回登录界面
        /// </summary>
        public void ReturnLogin()
        {
            //播放音效
            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
            MessageBoxData data = new MessageBoxData();
            // Regular players are offered quit or switch account. Test-state players are offered
            // return or switch account, where return only closes the box.
            if (!GameWorld.localPlayer.TestState)
            {
                data.showCloseButton = true;
                data.message = "确定结束当前游戏?";
                data.enterName = "退出游戏";
                data.enterHandler = (element, arg2) =>
                    {
                        // The message box is hidden before the quit or logout call runs.
                        element.HideMessage();
                        GameWorld.Instance.Quit();
                    };
                data.cancelName = "切换账号";
                data.cancelHandler = (element, arg2) =>
                    {
                        element.HideMessage();
                        GameServer.Instance.RequestLogout();
                    };
            }
            else
            {
                data.showCloseButton = true;
                data.message = "确认切换帐号并返回到登录界面?";
                data.enterName = "返回游戏";
                data.enterHandler = (element, arg2) =>
                {
                    element.HideMessage();
                };
                data.cancelName = "切换账号";
                data.cancelHandler = (element, arg2) =>
                {
                    element.HideMessage();
                    GameServer.Instance.RequestLogout();
                };
            }
            GameWorld.Instance.ShowMessage(data);
        }

        /// <summary>
        /// 打开战绩界面
        /// </summary>
        public void OpenRecordPanel()
        {
            //请求战绩
            TakeRecordRequest request = new TakeRecordRequest();
            if (GameServer.Instance.RequestSend(request))
            {
                // As with the shop, the panel waits for the record response descriptor only after
                // the send succeeds.
                GameWorld.Instance.WaitingMessage(TakeRecordResponse.Descriptor);
            }
        }


        public void ShareToSession()
        {
            Dictionary<string, string> shareArgs = new Dictionary<string, string>();
            shareArgs.Add("url", App.GetAppArg("HomeUrl"));
            shareArgs.Add("title", "江南十三水");
            shareArgs.Add("desc", "官网：" + App.GetAppArg("HomeUrl").Replace("http://", "") + "\n我在江南十三水玩牌，赶快一起加入吧！");
            // When Command returns false, a message box reports the failure. No callback is
            // passed, so nothing further happens after a successful share.
            bool result = PlatformSDKManager.Command("shareToSession", shareArgs, null);
            if (!result)
            {
                MessageBoxData data = default(MessageBoxData);
                data.message = "分享失败，你没有安装微信！";
                data.enterName = "确认";
                data.enterHandler = (element, arg2) =>
                {
                    element.HideMessage();
                };
                GameWorld.Instance.ShowMessage(data);
            }
        }

        public void ShareToTimeline()
        {
            Dictionary<string, string> shareArgs = new Dictionary<string, string>();
            shareArgs.Add("url", App.GetAppArg("HomeUrl"));
            shareArgs.Add("title", "江南十三水");
            shareArgs.Add("desc", "官网：" + App.GetAppArg("HomeUrl").Replace("http://", "") + "\n我在江南十三水玩牌，赶快一起加入吧！");
            bool result = PlatformSDKManager.Command("shareToTimeline", shareArgs,
                (name, args) =>
                {
                    var param = PlatformSDKManager.ContentToMap(args);
                    int retCode = 0;
                    string value = string.Empty;
                    // Success needs a "retCode" entry that parses as the integer 0; a missing or
                    // non-numeric code counts as a failure.
                    if (!param.TryGetValue("retCode", out value) || !int.TryParse(value, out retCode) || retCode != 0)
                    {
                        Debug.LogFormat("分享到朋友圈失败: {0}", param["retMsg"]);
                    }
                    else
                    {
                        Debug.Log("分享到朋友圈成功！");
                        //请求服务器增加分享积分
                        ShareToTimelineRequest request = new ShareToTimelineRequest();
                        //发送通信指令
                        GameServer.Instance.RequestSend(request);
                    }
                });
            if (!result)
            {
                MessageBoxData data = default(MessageBoxData);
                data.message = "分享失败，你没有安装微信！";
                data.enterName = "确认";
                data.enterHandler = (element, arg2) =>
                {
                    element.HideMessage();
                };
                GameWorld.Instance.ShowMessage(data);
            }
        }
        #endregion

        #region Private Method
        private IEnumerator DownloadHeadIcon(string iconUrl)
        {
            // Waits for the download to finish, then uses the texture only when no error string is
            // set.
            WWW www = new WWW(iconUrl);
            yield return www;

            Texture2D texture = string.IsNullOrEmpty(www.error) ? www.texture : null;
            // The WWW object is disposed after its texture has been taken, and any failure falls
            // back to defaultIcon.
            www.Dispose();
            if (texture != null)
            {
                playerInfoElement.HeadImage.texture = texture;
            }
            else
            {
                playerInfoElement.HeadImage.texture = defaultIcon;
            }
        }

        public void ShowAnimation(GameObject go)
        {
            // Skips an unset or already active object, so a second call does not replay the show
            // tweens.
            if (go == null || go.activeSelf)
            {
                return;
            }
            go.SetActive(true);
            //开启动画
            var tweens = go.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            DoTweenHelper.Show(tweens);
        }

        public void HideAnimation(GameObject go)
        {
            // Skips unset or inactive objects; deactivation is left to DoTweenHelper.Hide, which
            // receives the object.
            if (go == null || !go.activeSelf)
            {
                return;
            }

            //关闭动画
            var tweens = go.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            DoTweenHelper.Hide(tweens, go);
        }
        #endregion

        private void Update()
        {
            var localPlayer = GameWorld.localPlayer;
            if (localPlayer == null)
            {
                return;
            }
            // VipTime is read as DateTime ticks and compared with local time. A value of 0 gives a
            // date in year 1, which is already past, so the text is cleared.
            var vipTime = new DateTime(localPlayer.VipTime);
            if (DateTime.Now < vipTime)
            {
                var time = vipTime - DateTime.Now;
                // Under one hour, zero days and fractional hours are shown, so 30 minutes left
                // gives 0 and "0.5". From one hour up, whole days and remaining whole hours are
                // shown, so 1 day 3 hours 20 minutes gives 1 and 3.
                if (time.TotalHours < 1)
                {
                    vipText.text = string.Format("会员到期：{0}天{1}小时", 0, time.TotalHours.ToString("0.0"));
                }
                else
                {
                    vipText.text = string.Format("会员到期：{0}天{1}小时", time.Days, time.Hours);
                }
            }
            else
            {
                vipText.text = string.Empty;
            }
        }

        /// <summary>
        /// Serializable so that Unity shows its four references in the inspector as one group; the
        /// properties expose them read-only.
        /// </summary>
        [Serializable]
        private sealed class PlayerInfoElement
        {
            [SerializeField]
            private RawImage headImage = null;

            [SerializeField]
            private Text nickText;

            [SerializeField]
            private Text idText;

            [SerializeField]
            private Text moneyText;

            public RawImage HeadImage
            {
                get { return headImage; }
            }

            public Text NickText
            {
                get { return nickText; }
            }

            public Text IDText
            {
                get { return idText; }
            }

            public Text MoneyText
            {
                get { return moneyText; }
            }
        }
    }
}

/*
 * Login screen offering two sign-in routes, chosen when the panel is prepared. Built-in account
 * and password fields are used when the "ChannelName" app argument is empty, and a platform SDK
 * button is used otherwise. Both routes first require the agreement toggle. The SDK route then
 * calls GameWorld.RequestLogin, and the built-in route builds a LoginRequest for GameServer;
 * registration sends the same request with a "Register" entry. OnCommanding answers a "login"
 * command by building a success result map from the input fields and handing it to a callback
 * supplied in the request data. The panel also shows and hides an animated notice.
 */
namespace GameWorld.UI
{
    using System;
    using System.Collections.Generic;
    using CoreFoundation;
    using GameProtocol.Protocols;
    using global::GameWorld.UI.Elements;
    using UISystem;
    using UnityEngine;
    using UnityEngine.UI;
    using global::GameWorld.Utilities;
    using CoreFoundation.Helpers;
    using CoreFoundation.Utilities;
    using DG.Tweening;

    public sealed class LoginPanel : UIPanel
    {
        #region Inspector
        public GameObject noticeRoot = null;

        [SerializeField]
        private GameObject contentRoot = null;

        [SerializeField]
        private GameObject buildInRoot = null;

        [SerializeField]
        private GameObject sdkRoot = null;

        [SerializeField]
        private InputField accountText = null;

        [SerializeField]
        private InputField tokenText = null;

        [SerializeField]
        private Toggle agreementToggle = null;

        /// <summary>
        /// 显示公告
        /// </summary>
        public void OnShowNotice()
        {
            // Does nothing when the notice object is unset or already active, so repeated clicks
            // do not restart its tweens.
            if (noticeRoot == null||noticeRoot.activeSelf)
            {
                return;
            }
            // The object is activated before its animation components are collected, because
            // GetComponentsInChildren skips inactive objects by default.
            noticeRoot.SetActive(true);
            //开启动画
            var tweens = noticeRoot.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            DoTweenHelper.Show(tweens);
        }

        /// <summary>
        /// 隐藏公告
        /// </summary>
        public void OnHideNotice()
        {
            if (noticeRoot == null || !noticeRoot.activeSelf)
            {
                return;
            }

            //关闭动画
            var tweens = noticeRoot.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            // The root is not deactivated here; it is handed to DoTweenHelper.Hide together with
            // its tweens.
            DoTweenHelper.Hide(tweens, noticeRoot);
        }

        /// <summary>
        /// SDK登录
        /// </summary>
        public void OnSDKLogin()
        {
            // SDK sign-in checks only the agreement toggle; the account and password fields are
            // not read on this path.
            if (!agreementToggle.isOn)
            {
                MessageBoxData data = default(MessageBoxData);
                data.enterName = "确认";
                data.message = "请先同意用户使用协议！";
                GameWorld.Instance.ShowMessage(data);
                return;
            }
            GameWorld.Instance.RequestLogin();
        }
        /// <summary>
        /// 普通登录
        /// </summary>
        public void OnLogin()
        {
            if (!agreementToggle.isOn)
            {
                MessageBoxData data = default(MessageBoxData);
                data.enterName = "确认";
                data.message = "请先同意用户使用协议！";
                GameWorld.Instance.ShowMessage(data);
                return;
            }
            // The checks run in the order agreement, account, then password, and the first one
            // that fails shows its message and stops.
            if (string.IsNullOrEmpty(accountText.text))
            {
                MessageBoxData data = default(MessageBoxData);
                data.enterName = "确认";
                data.message = "请输入帐号！";
                GameWorld.Instance.ShowMessage(data);
                return;
            }
            if (string.IsNullOrEmpty(tokenText.text))
            {
                MessageBoxData data = default(MessageBoxData);
                data.enterName = "确认";
                data.message = "请输入密码！";
                GameWorld.Instance.ShowMessage(data);
                return;
            }
            LoginRequest request = new LoginRequest();
            request.Account = accountText.text;
            request.Token = tokenText.text;
            request.Channel = 0;
            // The account name is also sent as the nickname through the "Nick" entry.
            request.Datas.Add("Nick", request.Account);
            GameServer.Instance.RequestLogin(request);
        }

        /// <summary>
        /// 普通注册
        /// </summary>
        public void OnRegister()
        {
            if (!agreementToggle.isOn)
            {
                MessageBoxData data = default(MessageBoxData);
                data.enterName = "确认";
                data.message = "请先同意用户使用协议！";
                GameWorld.Instance.ShowMessage(data);
                return;
            }
            if (string.IsNullOrEmpty(accountText.text))
            {
                MessageBoxData data = default(MessageBoxData);
                data.enterName = "确认";
                data.message = "请输入帐号！";
                GameWorld.Instance.ShowMessage(data);
                return;
            }
            if (string.IsNullOrEmpty(tokenText.text))
            {
                MessageBoxData data = default(MessageBoxData);
                data.enterName = "确认";
                data.message = "请输入密码！";
                GameWorld.Instance.ShowMessage(data);
                return;
            }
            LoginRequest request = new LoginRequest();
            request.Account = accountText.text;
            request.Token = tokenText.text;
            request.Channel = 0;
            request.Datas.Add("Nick", request.Account);
            // The "Register" entry with the value "True" is the only difference from the request
            // built in OnLogin.
            request.Datas.Add("Register", "True");
            GameServer.Instance.RequestLogin(request);
        }


        public void OnCreate()
        {
            // Looks up a direct child named "Animation" and passes it to UObjectHelper.Normalize.
            var animRoot = this.transform.FindChild("Animation");
            UObjectHelper.Normalize(animRoot);
        }

        #endregion

        protected override bool OnPrepared()
        {
            base.OnPrepared();

            string channelName = App.GetAppArg("ChannelName");
            // With no channel name the built-in fields are shown and the account box is cleared;
            // otherwise only the SDK root is shown.
            if (string.IsNullOrEmpty(channelName))
            {
                //内置登录方式
                sdkRoot.SetActive(false);
                buildInRoot.SetActive(true);
                accountText.text = string.Empty;
            }
            else
            {
                //SDK登录方式
                sdkRoot.SetActive(true);
                buildInRoot.SetActive(false);
            }
           

            // The content root is shown on both paths, and the method always returns true.
            contentRoot.SetActive(true);

            return true;
        }

        protected override void OnHiding()
        {
            base.OnHiding();

        }

        protected override void OnCommanding()
        {
            // The string form of the request data selects the action, and only "login" is handled.
            string action = requestData.ToString();

            if (string.Equals(action, "login"))
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                // Reads the visible Text components of the input fields rather than
                // InputField.text.
                string account = accountText.textComponent.text;
                string token = tokenText.textComponent.text;

                if (string.IsNullOrEmpty(account))
                {
                    // An empty account falls back to the device's unique identifier, and the
                    // device name is used as the nick.
                    account = SystemInfo.deviceUniqueIdentifier;
                    result.Add("nick", SystemInfo.deviceName);
                }
                else
                {
                    result.Add("nick", account);
                }

                if (string.IsNullOrEmpty(token))
                {
                    // An empty token falls back to the account, so with both fields empty the
                    // token becomes the device identifier.
                    token = account;
                }

                // The callback is taken from index 1 of the request data array.
                PlatformSDKCommandCallback callback = requestDataArray[1] as PlatformSDKCommandCallback;
                // The result always reports success with a "retCode" of "0". It is serialized by
                // PlatformSDKManager.MapToContent and passed to the callback together with the
                // action name.
                result.Add("retCode", "0");
                result.Add("retMsg", "succeed");
                result.Add("account", account);
                result.Add("token", token);
                string data = PlatformSDKManager.MapToContent(result);
                callback(action, data);
            }
        }

        protected override void OnShowed()
        {
            base.OnShowed();
        }
    }
}

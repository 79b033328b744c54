/*
 * Answers platform SDK commands inside the game itself, using UI panels and PlayerPrefs.
 * Initialize stores the command callback and reports success at once. Command then routes login,
 * autologin, logout and hall entry. Results go back as content strings built by
 * PlatformSDKManager.MapToContent through that stored callback, so Initialize must run before a
 * login or autologin command. OnLoginResponse saves the account and token when retCode is "0",
 * which later lets autologin answer straight from PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CoreFoundation;
using CoreFoundation.Utilities;
using CoreFoundation.Helpers;
using UISystem;

namespace GameWorld
{
    public class BuildinSDKAdapter : MonoBehaviour, IPlatformSDKAdapter
    {
        /// <summary>
        /// Stays null until Initialize runs.
        /// </summary>
        public static BuildinSDKAdapter instance = null;
        public static BuildinSDKAdapter Instance { get { return instance; } }

        private PlatformSDKCommandCallback commandCallback = null;

        #region IPlatformSDKAdapter implements

        public bool Initialize(PlatformSDKInitializeCallback initCallback, PlatformSDKCommandCallback commandCallback)
        {
            instance = this;
            this.commandCallback = commandCallback;

            // With no init callback this returns false, but the instance and command callback are
            // already stored.
            if (initCallback != null)
            {
                Dictionary<string, string> map = new Dictionary<string, string>();
                map.Add("result", "true");
                string content = PlatformSDKManager.MapToContent(map);
                initCallback(content);
                return true;
            }

            return false;
        }

        public bool Shutdown(PlatformSDKShutdownCallback callback)
        {
            return false;
        }

        public bool Command(string name, string argContents)
        {
            if (name == "login")
            {
                // The login result does not come back from this method; LoginPanel later calls
                // OnLoginResponse.
                UIManager.Command("LoginPanel", new UIRequestGroup("TestSDK"), "login", new PlatformSDKCommandCallback(OnLoginResponse));
            }
            else if(name == "autologin")
            {
                // Both keys must exist. Otherwise the callback gets an empty string, which the
                // caller must treat as no saved login.
                if(PlayerPrefs.HasKey("token") && PlayerPrefs.HasKey("account"))
                {
                    Dictionary<string, string> map = new Dictionary<string, string>();
                    map.Add("account", PlayerPrefs.GetString("account"));
                    map.Add("token", PlayerPrefs.GetString("token"));

                    // The fixed channel id and the success codes make this reply carry the same
                    // fields as a successful interactive login.
                    map.Add("channelid", "0");
                    map.Add("retCode", "0");
                    map.Add("retMsg", "succeed");
                    string content = PlatformSDKManager.MapToContent(map);
                    this.commandCallback(name, content);
                }
                else
                {
                    this.commandCallback(name, string.Empty);
                }
            }
            else if(name == "logout")
            {
                // Logout only clears the stored credentials and sends nothing back through the
                // callback.
                PlayerPrefs.DeleteKey("account");
                PlayerPrefs.DeleteKey("token");
            }
            else if(StringHelper.IEquals(name, "enterHall"))
            {
                UIManager.Show("MainPanel");
            }
            else
                return false;

            // True means the command name was recognized, not that the action succeeded.
            return true;
        }

        private void OnLoginResponse(string name, string args)
        {
            // save token if login succeed
            Dictionary<string, string> map = PlatformSDKManager.ContentToMap(args);
            // Credentials are saved only for an explicit retCode of "0"; a missing or non-zero
            // code skips saving.
            if (map.ContainsKey("retCode") && map["retCode"] == "0")
            {
                PlayerPrefs.SetString("account", map["account"]);
                PlayerPrefs.SetString("token", map["token"]);
            }
            // 额外附加一些平台需要的参数
            map.Add("channelid", "0");
            // The reply is sent whether or not the login succeeded, re-serialized with the added
            // channel id and under the original command name.
            args = PlatformSDKManager.MapToContent(map);
            this.commandCallback(name, args);
        }

        #endregion
    }
}

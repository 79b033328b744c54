/*
 * Bridges to a native voice-chat SDK through PlatformSDKManager: it sends commands for login,
 * recording, speech recognition and playback, and receives results through callbacks registered in
 * the static constructor. Static state links the steps: the custom tag of the current recording,
 * the recognition tasks in progress keyed by clip URL, and the one URL playing plus one waiting
 * URL. A finished recording is sent for recognition. A successful recognition reports text,
 * length, URL and tag through MsgCompleteCallback and then starts playback. Status and failures go
 * out through AudioIMInfoCallback as MsgCode integers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using CoreFoundation.Utilities;

namespace GameWorld.Utilities
{
    public static class VoiceProxy
    {
        /// <summary>
        /// Its arguments, in order, are the recognized text, the clip length, the clip URL and the
        /// custom tag given when recording stopped.
        /// </summary>
        public static Action<string, string, string, string> MsgCompleteCallback { get; set; }
        /// <summary>
        /// Receives a MsgCode value cast to int, together with the native message or, for playback
        /// events, the URL that was playing.
        /// </summary>
        public static Action<int, string> AudioIMInfoCallback { get; set; }

        /// <summary>
        /// Holds the URL of the most recently finished recording, set whether or not recognition is
        /// started for it.
        /// </summary>
        public static string URL = null;
        /// <summary>
        /// Fields in the native callback messages are separated by this character, code 127.
        /// </summary>
        private const char separator = (char)127;
        /// <summary>
        /// Assigned in the static constructor to the app's temporary cache folder with a trailing
        /// slash. Recordings are written there.
        /// </summary>
        private static readonly string filePath = string.Empty;

        /// <summary>
        /// Non-null only between a successful start or stop of a recording and its finish or fail
        /// callback. When it is null at finish time, recognition is skipped.
        /// </summary>
        private static string curRecordcustom = null;
        /// <summary>
        /// Non-null while a clip is playing. StartPlayVoice will not start another until a complete
        /// or fail callback clears it.
        /// </summary>
        private static string playingVoice = null;
        private static string waitPlayVoice = null;

        private static StringBuilder strBuilder = new StringBuilder();

        private static Queue<KeyValuePair<string, ClipInfo>> recordQueue = new Queue<KeyValuePair<string, ClipInfo>>();
        private static Dictionary<string, ClipInfo> discernTask = new Dictionary<string, ClipInfo>();

       struct ClipInfo
        {
            public string clipLength;
            public string custom;

            public ClipInfo(string length, string custom)
            {
                this.clipLength = length;
                this.custom = custom;
            }
        }

        enum MsgCode
        {
            LoginSuccess = 0,
            RecordFail = 1,
            DiscernFail = 2,
            PlayFail = 3,
            PlayComplete = 4,
            TextFail = 5,
            PlayStart = 6
        }

        /// <summary>
        /// Registers every native callback once, on first use of the class, before any command is
        /// sent.
        /// </summary>
        static VoiceProxy()
        {
            filePath = Application.temporaryCachePath + "/";
            PlatformSDKManager.RegisterCommandCallback("AudioIM.OnLogout", OnLogout);
            PlatformSDKManager.RegisterCommandCallback("AudioIM.OnLoginSuccess", OnLoginSuccess);
            PlatformSDKManager.RegisterCommandCallback("AudioIM.OnSendTextFailMessage", OnSendTextFailMessage);
            //语音相关
            PlatformSDKManager.RegisterCommandCallback("AudioIM.OnRecordFailMessage", OnRecordFailMessage);
            PlatformSDKManager.RegisterCommandCallback("AudioIM.OnPlayFailMessage", OnPlayFailMessage);
            PlatformSDKManager.RegisterCommandCallback("AudioIM.OnSpeechDiscernSuccess", OnSpeechDiscernSuccess);
            PlatformSDKManager.RegisterCommandCallback("AudioIM.OnSpeechDiscernFail", OnSpeechDiscernFail);
            PlatformSDKManager.RegisterCommandCallback("AudioIM.OnRecordFinishMessage", OnRecordFinishMessage);
            PlatformSDKManager.RegisterCommandCallback("AudioIM.OnPlayCompleteMessage", OnPlayCompleteMessage);
        }

        public static void Login(string uid, string name, string roomId)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("uid", uid);
            data.Add("nickName", name);
            data.Add("roomId", roomId);
            string content = PlatformSDKManager.MapToContent(data);
            PlatformSDKManager.Command("YaYaLoginBinding", content, null);
        }

        /// <summary>
        /// Names the recording after the current tick count, e.g.
        /// "&lt;cache&gt;/638000000000000000.amr", so successive recordings get different files.
        /// The tag is stored only if the native start command succeeds.
        /// </summary>
        public static bool StartVoiceRecord(string custom)
        {
            Debug.Log("StartVoiceRecord");
            strBuilder.Length = 0;
            strBuilder.Append(filePath);
            strBuilder.Append(DateTime.Now.Ticks);
            strBuilder.Append(".amr");
            var ret = PlatformSDKManager.Command("YaYaStartVoiceRecord", strBuilder.ToString(), null);
            if (ret)
            {
                curRecordcustom = custom;
            }
            return ret;
        }
        /// <summary>
        /// The tag given here replaces the one from the start, so the finish callback uses the
        /// stop-time tag.
        /// </summary>
        public static bool StopVoiceRecord(string custom)
        {
            Debug.Log("StopVoiceRecord");
            var ret = PlatformSDKManager.Command("YaYaStopVoiceRecord", null);
            if (ret)
            {
                curRecordcustom = custom;
            }
            return ret;
        }
        /// <summary>
        /// The tag is cleared before stopping, so the finish callback that follows does not start
        /// recognition.
        /// </summary>
        public static bool CancelVoiceRecord()
        {
            Debug.Log("CancelVoiceRecord");
            curRecordcustom = null;
            return PlatformSDKManager.Command("YaYaStopVoiceRecord", null);
        }
        /// <summary>
        /// Only one waiting URL is kept; a new call overwrites any URL that has not started yet.
        /// </summary>
        public static void StartPlayVoiceByUrl(string url)
        {
            //URL 为null 或者为空不播
            if (string.IsNullOrEmpty(url))
                return;
            waitPlayVoice = url;
            StartPlayVoice();
        }

        /// <summary>
        /// When a clip is already playing or nothing is waiting, it only logs an error, and the
        /// waiting URL stays for a later call. On a successful native call the waiting URL moves to
        /// playingVoice and PlayStart is reported.
        /// </summary>
        public static void StartPlayVoice()
        {
            if (playingVoice != null || string.IsNullOrEmpty(waitPlayVoice))
            {
                Debug.LogError("StartPlayVoiceByUrl  : curPlayVoice is playing! : " + (String.IsNullOrEmpty(waitPlayVoice) ? "null" : waitPlayVoice));
            }
            else if (PlatformSDKManager.Command("YaYaStartPlayVoiceByUrl", waitPlayVoice, null))
            {
                playingVoice = waitPlayVoice;
                waitPlayVoice = null;
                OnPlayStart();
            }
        }

        public static void StopPlayVoice()
        {
            PlatformSDKManager.Command("YaYaStopPlayVoice", null);
        }

        #region frame_call

        private static bool SpeechDiscernByUrl(string url)
        {
            Debug.LogError("SpeechDiscernByUrl  :" + url);
            return PlatformSDKManager.Command("YaYaSpeechDiscernByUrl", url, null);
        }

        #endregion

        #region native_Callback

        static void OnInitComplete(string name, string msg)
        {
            Debug.LogError("OnInitComplete");
        }

        static void OnLoginSuccess(string name, string msg)
        {
            Debug.LogError("OnLoginSuccess");
            if (AudioIMInfoCallback != null)
                AudioIMInfoCallback((int)MsgCode.LoginSuccess, msg);
        }
        static void OnLogout(string name, string msg)
        {
        }


        static void OnSendTextFailMessage(string name, string msg)
        {
            Debug.LogError("OnRecordFailMessage" + msg);
            if (AudioIMInfoCallback != null)
                AudioIMInfoCallback((int)MsgCode.TextFail, msg);
        }
        static void OnRecordFailMessage(string name, string msg)
        {
            Debug.LogError("OnRecordFailMessage" + msg);
            if (AudioIMInfoCallback != null)
                AudioIMInfoCallback((int)MsgCode.RecordFail, msg);

            curRecordcustom = null;
        }

        /// <summary>
        /// The message is "&lt;length&gt;&lt;sep&gt;&lt;url&gt;". The length is read up to the
        /// first separator and the URL is everything after it. When the tag is set and the
        /// recognition request is accepted, a task keyed by URL is stored. The tag is then cleared
        /// whatever the outcome.
        /// </summary>
        static void OnRecordFinishMessage(string name, string msg)
        {
            int end = 0;
            string length = GetSplit(msg, 0, ref end);
            string url = msg.Substring(end + 1);
            URL = url;
            Debug.LogError(length + "OnRecordCompleteMessage  :" + url + "curRecordcustom :" + curRecordcustom);
            if (curRecordcustom != null && url != null && SpeechDiscernByUrl(url))
            {
                discernTask[url] = new ClipInfo(length, curRecordcustom);
            }

            curRecordcustom = null;
        }

        /// <summary>
        /// The message has three fields: length, URL and the recognized text, which is everything
        /// after the second separator. The entry found under the first field is removed after the
        /// callback and playback start, so each task reports once.
        /// </summary>
        static void OnSpeechDiscernSuccess(string name, string msg)
        {
            int end = 0;
            string length = GetSplit(msg, 0, ref end);
            string url = GetSplit(msg, end + 1, ref end);
            string content = msg.Substring(end + 1);

            if (discernTask.ContainsKey(length))
            {
                ClipInfo clip = discernTask[length];
                if (MsgCompleteCallback != null)
                    MsgCompleteCallback(content, clip.clipLength, url, clip.custom);

                StartPlayVoiceByUrl(url);
                discernTask.Remove(length);
                Debug.LogError("OnSpeechDiscernSuccess" + url + "  clipLength =" + clip.clipLength + "  custom =  " + clip.custom);
            }
        }

        /// <summary>
        /// Parses the same three fields as the success case. The DiscernFail code is sent with the
        /// whole raw message, whether or not a task entry was removed.
        /// </summary>
        static void OnSpeechDiscernFail(string name, string msg)
        {
            Debug.LogError("OnSpeechDiscernFail  :" + msg);
            int end = 0;
            string length = GetSplit(msg, 0, ref end);
            string url = GetSplit(msg, end + 1, ref end);
            string content = msg.Substring(end + 1);
            if (discernTask.ContainsKey(content))
            {
                discernTask.Remove(content);
                Debug.LogError("OnSpeechDiscernFail" + content);
            }
            if (AudioIMInfoCallback != null)
                AudioIMInfoCallback((int)MsgCode.DiscernFail, msg);
        }

        /// <summary>
        /// Returns the text from start up to the next separator and sets end to that separator's
        /// index. For "3&lt;sep&gt;u" from 0 it returns "3" and end becomes 1, so Substring(end +
        /// 1) gives "u". If start+1 reaches the end of the string, end is left unchanged. With no
        /// separator, end becomes -1 and the result is empty, so a caller's Substring(end + 1) gets
        /// the whole string.
        /// </summary>
        static string GetSplit(string src, int start, ref int end)
        {
            if (start + 1 >= src.Length)
            {
                return string.Empty;
            }
            end = src.IndexOf(separator, start);
            int length = end - start;
            if (length > 0)
            {
                return src.Substring(start, length);
            }
            return string.Empty;
        }

        static void OnPlayStart()
        {
            if (AudioIMInfoCallback != null)
                AudioIMInfoCallback((int)MsgCode.PlayStart, playingVoice);
        }
        /// <summary>
        /// Clears both the playing and waiting URLs, so a failed playback also drops the clip
        /// queued behind it.
        /// </summary>
        static void OnPlayFailMessage(string name, string msg)
        {
            Debug.LogError("OnPlayFailMessage : " + playingVoice);
            if (AudioIMInfoCallback != null)
                AudioIMInfoCallback((int)MsgCode.PlayFail, playingVoice);
            playingVoice = null;
            waitPlayVoice = null;//播放出错 剩下的也不播了
        }
        /// <summary>
        /// Clears only playingVoice. A waiting URL is not started here; it needs another
        /// StartPlayVoice call.
        /// </summary>
        static void OnPlayCompleteMessage(string name, string msg)
        {
            Debug.LogError("OnPlayCompleteMessage : " + playingVoice);
            if (AudioIMInfoCallback != null)
                AudioIMInfoCallback((int)MsgCode.PlayComplete, playingVoice);
            playingVoice = null;
        }
        #endregion

    }
}

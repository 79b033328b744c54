/*
 * Static bridge between the game and a native platform SDK, reached through an
 * IPlatformSDKAdapter. Initialize runs as a coroutine: it hands the adapter an init callback and
 * the OnCommanded dispatcher, then waits for that callback. It copies the returned key/value pairs
 * into Launcher app arguments and stores the adapter only on success, which is what IsInitialized
 * checks. Messages travel as key=value pairs joined by the delimiter and are converted with
 * MapToContent and ContentToMap. Replies arrive by command name at OnCommanded, which fires
 * one-shot callbacks registered by Command and then persistent ones registered by
 * RegisterCommandCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace CoreFoundation.Utilities {

    public static class PlatformSDKManager {
        public static bool IsInitialized {
            get { return sdkAdapter != null; }
        }

        public static string Delimiter {
            get { return delimiter; }
            set { delimiter = value; }
        }

        public static IEnumerator Initialize(IPlatformSDKAdapter adapter) {
            if (adapter == null) {
                Debug.LogError("The platform sdk adapter is null.");
                // Started through App.StartCoroutine, whose wrapper ends the coroutine at this
                // yield, so adapter.Initialize below is not reached.
                yield return CoroutineState.Failed;
            }

            // Holds -1 while waiting for the init callback, 1 when that callback reported
            // result=true, and 0 otherwise.
            int sdkInitState = -1;
            bool initResult = adapter.Initialize((resultContent) => {
                Debug.LogFormat("<color=#7FFFD4>[PlatformSDK]</color> Initialized: {0}", resultContent);
                Dictionary<string, string> resultDict = ContentToMap(resultContent);
                bool result = ParseResult(resultDict);
                // Every other key the SDK returns becomes an app argument; result is removed so
                // that it is not stored as one.
                resultDict.Remove("result");
                foreach (var kvp in resultDict) {
                    Launcher.SetAppArg(kvp.Key, kvp.Value);
                }
                sdkInitState = result ? 1 : 0;
            }, OnCommanded);
            if (!initResult) {
                yield return CoroutineState.Failed;
            }

            while (sdkInitState == -1) {
                yield return null;
            }
            if (sdkInitState == 0) {
                yield return CoroutineState.Failed;
            }

            // Assigned last, so Command and Shutdown keep returning false until initialization has
            // fully succeeded.
            sdkAdapter = adapter;
        }

        public static bool Shutdown(Action<bool> callback) {
            if (!IsInitialized) {
                return false;
            }
            return sdkAdapter.Shutdown((resultContent) => {
                Debug.LogFormat("<color=#7FFFD4>[PlatformSDK]</color> Shutdown: {0}", resultContent);
                bool result = ParseResult(ContentToMap(resultContent));
                callback(result);
            });
        }

        /// <summary>
        /// Drops the adapter so IsInitialized turns false, and restores the default delimiter.
        /// </summary>
        public static void OnShutdown() {
            sdkAdapter = null;
            delimiter = "#@#";
        }

        public static bool Command(string name, PlatformSDKCommandCallback callback) {
            if (!IsInitialized) {
                return false;
            }
            // The one-shot callback is registered before the command is sent, so a reply delivered
            // during adapter.Command still finds it.
            RegisterCommandCallback(tempCallbackDict, name, callback);
            return sdkAdapter.Command(name, null);
        }

        public static bool Command(string name, string argContents, PlatformSDKCommandCallback callback) {
            if (!IsInitialized) {
                return false;
            }
            RegisterCommandCallback(tempCallbackDict, name, callback);
            return sdkAdapter.Command(name, argContents);
        }

        public static bool Command(string name, Dictionary<string, string> argDict, PlatformSDKCommandCallback callback) {
            if (!IsInitialized) {
                return false;
            }
            RegisterCommandCallback(tempCallbackDict, name, callback);
            string argContents = MapToContent(argDict);
            return sdkAdapter.Command(name, argContents);
        }

        public static void RegisterCommandCallback(string name, PlatformSDKCommandCallback callback) {
            RegisterCommandCallback(persistCallbackDict, name, callback);
        }

        public static bool UnregisterCommandCallback(string name, PlatformSDKCommandCallback callback) {
            return UnregisterCommandCallback(persistCallbackDict, name, callback);
        }

        public static string MapToContent(Dictionary<string, string> argContents) {
            StringBuilder stringBuilder = new StringBuilder();
            // Example with the default delimiter: {a=1, b=2} becomes a=1#@#b=2, in dictionary
            // enumeration order; an empty dictionary gives an empty string.
            foreach (var kvp in argContents) {
                if (stringBuilder.Length != 0) {
                    stringBuilder.Append(delimiter);
                }
                stringBuilder.AppendFormat("{0}={1}", kvp.Key, kvp.Value);
            }
            return stringBuilder.ToString();
        }

        public static Dictionary<string, string> ContentToMap(string str) {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(str)) {
                return dict;
            }

            // Each piece must split into exactly two parts around '='. So a=1 is kept and a= keeps
            // an empty value, while a=b=c or a bare word is logged and skipped. A repeated key
            // keeps its first value.
            string[] args = str.Split(new string[] { delimiter }, StringSplitOptions.None);
            for (int i = 0; i < args.Length; ++i) {
                string valueStr = args[i];
                string[] values = valueStr.Split('=');
                if (values.Length != 2 || string.IsNullOrEmpty(values[0])) {
                    Debug.LogWarningFormat("The argument format error: {0}", valueStr);
                    continue;
                }
                string key = values[0];
                if (dict.ContainsKey(key)) {
                    Debug.LogWarningFormat("The argument already exist: {0}", valueStr);
                    continue;
                }
                dict.Add(key, values[1]);
            }
            return dict;
        }

        #region Internal
        /// <summary>
        /// One-shot callbacks are detached from tempCallbackDict before they run. A callback that
        /// calls Command again for the same name therefore registers for the next reply instead of
        /// being cleared here. Persistent callbacks then run on every reply for that name.
        /// </summary>
        static void OnCommanded(string name, string argContents) {
            Debug.LogFormat("<color=#7FFFD4>[PlatformSDK]</color> Commanded: {0} {1}", name, argContents);
            List<PlatformSDKCommandCallback> callbackTempList = null;
            tempCallbackDict.TryGetValue(name, out callbackTempList);
            if (callbackTempList != null) {
                tempCallbackDict.Remove(name);
                for (int i = 0; i < callbackTempList.Count; ++i) {
                    callbackTempList[i](name, argContents);
                }
                callbackTempList.Clear();
            }
            List<PlatformSDKCommandCallback> callbackPersistList = null;
            persistCallbackDict.TryGetValue(name, out callbackPersistList);
            if (callbackPersistList != null) {
                for (int i = 0; i < callbackPersistList.Count; ++i) {
                    callbackPersistList[i](name, argContents);
                }
            }
        }

        /// <summary>
        /// A missing result key, or text that bool.TryParse rejects, yields false. The match
        /// ignores case, so both True and true succeed.
        /// </summary>
        static bool ParseResult(Dictionary<string, string> results) {
            string value = string.Empty;
            results.TryGetValue("result", out value);
            bool result = false;
            bool.TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// A null callback is ignored. Registering a callback already in the list moves it to the
        /// end rather than adding a second copy, so it still fires once per reply.
        /// </summary>
        static void RegisterCommandCallback(Dictionary<string, List<PlatformSDKCommandCallback>> callbackDict,
            string name, PlatformSDKCommandCallback callback) {
            if (callback == null) {
                return;
            }

            List<PlatformSDKCommandCallback> callbackList = null;
            callbackDict.TryGetValue(name, out callbackList);
            if (callbackList == null) {
                callbackList = new List<PlatformSDKCommandCallback>();
                callbackDict.Add(name, callbackList);
            }
            for (int i = 0; i < callbackList.Count; ++i) {
                if (callbackList[i] == callback) {
                    callbackList.Remove(callback);
                    break;
                }
            }
            callbackList.Add(callback);
        }

        /// <summary>
        /// Returns true only when the callback was found and removed; an emptied list stays in the
        /// dictionary.
        /// </summary>
        static bool UnregisterCommandCallback(Dictionary<string, List<PlatformSDKCommandCallback>> callbackDict,
            string name, PlatformSDKCommandCallback callback) {
            if (callback == null) {
                return false;
            }

            List<PlatformSDKCommandCallback> callbackList = null;
            callbackDict.TryGetValue(name, out callbackList);
            if (callbackList == null) {
                return false;
            }
            for (int i = 0; i < callbackList.Count; ++i) {
                if (callbackList[i] == callback) {
                    callbackList.Remove(callback);
                    return true;
                }
            }
            return false;
        }
        #endregion
        //--Fields
        static IPlatformSDKAdapter sdkAdapter = null;
        /// <summary>
        /// Default separator between key=value pairs; OnShutdown puts it back after a custom
        /// Delimiter was set.
        /// </summary>
        static string delimiter = "#@#";
        static Dictionary<string, List<PlatformSDKCommandCallback>> persistCallbackDict =
            new Dictionary<string, List<PlatformSDKCommandCallback>>();
        /// <summary>
        /// Callbacks waiting for a single reply per command name, emptied when that reply arrives.
        /// </summary>
        static Dictionary<string, List<PlatformSDKCommandCallback>> tempCallbackDict =
            new Dictionary<string, List<PlatformSDKCommandCallback>>();
    }
}

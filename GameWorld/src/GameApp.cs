/*
 * Fits game startup, shutdown and per-frame work into App's lifecycle overrides. OnPreparing and
 * OnInitializing first drain the base coroutine inline, so the base work finishes before game
 * setup. That setup installs the platform SDK adapter, then DOTween, the UI manager, PBHelper
 * handlers and the game server. OnInitialized creates a persistent browser bridge and starts
 * GameWorld only once the message-box panel is shown. OnShutdown stops the server and destroys the
 * UI root before base shutdown, and OnUpdate ticks NetManager ahead of the base update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;
using CoreFoundation;
using CoreFoundation.Helpers;
using GameCommon.Net;
using UISystem;
using CoreFoundation.Utilities;
using GameCommon.Helpers;

namespace GameWorld
{
    public class GameApp : App
    {
        protected override IEnumerator OnPreparing()
        {
            // Stepping the base iterator by hand and re-yielding each value runs it as part of
            // this coroutine, not as a separate one.
            IEnumerator iter = base.OnPreparing();
            while (iter.MoveNext())
                yield return iter.Current;
            
            // This guard keeps a second preparation pass from adding another adapter component.
            if (!PlatformSDKManager.IsInitialized)
            {
                // 初始化平台SDK管理器
                BuildinSDKAdapter buildinPlatformSDK = App.gameObject.AddComponent<BuildinSDKAdapter>();
                iter = PlatformSDKManager.Initialize(buildinPlatformSDK);
                while (iter.MoveNext())
                    yield return iter.Current;
            }
        }

        protected override IEnumerator OnInitializing()
        {
            IEnumerator iter = base.OnInitializing();
            while (iter.MoveNext())
                yield return iter.Current;

            // If Init's result is not a DOTweenComponent, the renaming and persisting are skipped.
            DOTweenComponent doTween = DG.Tweening.DOTween.Init() as DOTweenComponent;
            if (doTween != null)
            {
                doTween.gameObject.name = "DOTween";
                UObjectHelper.Persist(doTween.gameObject);
            }

            // UIRoot is looked for as a child of the App object. When it is missing, a new
            // top-level object is made and a warning is logged.
            Transform uiRootTransform = App.gameObject.transform.Find("UIRoot");
            if (uiRootTransform == null)
            {
                uiRootTransform = (new UnityEngine.GameObject("UIRoot")).transform;
                UnityEngine.Debug.LogWarning(App.gameObject.name + "/" + "UIRoot transform could not be found.");
            }
            UIManager.SetPanelDir("Prefabs/UI/Panel/");
            uiRootTransform.gameObject.AddComponent<UIManager>();

            PBHelper.RegisterHandlers();
            // The server address comes from the "ServerIp" app argument.
            GameServer.Instance.Init(App.GetAppArg("ServerIp"));

            yield return true;
        }

        protected override void OnInitialized()
        {
            GameObject bridgeGO = new GameObject("InAppBrowserBridge");
            UObjectHelper.Persist(bridgeGO);
            InAppBrowserBridge bridge = bridgeGO.AddComponent<InAppBrowserBridge>();
            // Only the "close" message is handled, and it closes the in-app browser; other
            // messages are ignored.
            bridge.onJSCallback.AddListener((msg) =>
            {
                if (msg == "close")
                {
                    InAppBrowser.CloseBrowser();
                }
            });
            // Game world start-up runs from the panel's show callback, so it waits until
            // MessageBoxPanel has been shown.
            UIManager.Show("MessageBoxPanel", (panel, datas) =>
            {
                GameWorld.Instance.OnInitialized();
            });
        }

        protected override void OnShutdown()
        {
            GameServer.Instance.Stop();
            // The UI manager's GameObject is destroyed before base shutdown runs.
            UObjectHelper.Destroy(SingletonComponent<UIManager>.Instance.gameObject);
            base.OnShutdown();
        }

        protected override void OnUpdate()
        {
            // Network ticking runs every frame, before the base update.
            NetManager.Tick();
            base.OnUpdate();
        }

        protected override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();
        }

    }
}

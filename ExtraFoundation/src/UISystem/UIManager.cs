using System;
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Assets;
using UnityEngine;

namespace UISystem
{
    /// <summary>
    /// Lives on UIRoot. A panel is the child of UIRoot named after it: one the scene put there, or
    /// else the view "panel dir + name" loaded through AssetManager and placed there, hidden.
    /// Requests queue in order and run at the manager's next Update; while queued, a Refresh merges
    /// into the panel's latest Show when it has no data, and a command into one of its group.
    /// </summary>
    public class UIManager : SingletonComponent<UIManager>
    {
        private static string panelDir = string.Empty;

        /// <summary>
        /// Raised after a panel has run its show steps.
        /// </summary>
        public static event Action<UIPanel> PanelPostShow;

        private readonly List<UIRequest> requests = new List<UIRequest>();

        /// <summary>
        /// Shown panels in the order they were shown, leaving out the excluded ones; ShutdownAll
        /// rolls it back from the top.
        /// </summary>
        private readonly List<string> rollbackStack = new List<string>();
        private readonly List<string> rollbackExcludes = new List<string>();

        #region Public Methods
        /// <summary>
        /// Set before the manager is added, since panels load from this folder.
        /// </summary>
        public static void SetPanelDir(string dir)
        {
            panelDir = dir;
        }

        public static void Load(string panel, object[] datas, PanelCallback onLoaded)
        {
            Request(new UIRequest(UIRequest.Kind.Load, panel, null, datas, onLoaded));
        }

        public static void Show(string panel, PanelCallback onShown = null, params object[] datas)
        {
            Request(new UIRequest(UIRequest.Kind.Show, panel, null, datas, onShown));
        }

        public static void Hide(string panel, PanelCallback onHidden = null, params object[] datas)
        {
            Request(new UIRequest(UIRequest.Kind.Hide, panel, null, datas, onHidden));
        }

        public static void Refresh(string panel, params object[] datas)
        {
            Request(new UIRequest(UIRequest.Kind.Refresh, panel, null, datas, null));
        }

        public static void Command(string panel, UIRequestGroup group, params object[] datas)
        {
            Request(new UIRequest(UIRequest.Kind.Command, panel, group, datas, null));
        }

        public static void Command(string panel, params object[] datas)
        {
            Request(new UIRequest(UIRequest.Kind.Command, panel, null, datas, null));
        }

        public static void Switch(string show, string hide)
        {
            Show(show);
            Hide(hide);
        }

        public static bool IsShow(string panel)
        {
            UIPanel target = Instance.Find(panel);
            return target != null && target.gameObject.activeSelf;
        }

        /// <summary>
        /// Hides every panel not in exclude, the rollback stack first from its top, and drops
        /// their queued requests.
        /// </summary>
        public static void ShutdownAll(List<string> exclude)
        {
            UIManager manager = Instance;
            manager.requests.RemoveAll(r => !exclude.Contains(r.panelName));

            List<string> names = new List<string>(manager.rollbackStack);
            names.Reverse();
            for (int i = 0; i < manager.transform.childCount; ++i)
            {
                Transform child = manager.transform.GetChild(i);
                if (child.GetComponent<UIPanel>() != null && !names.Contains(child.name))
                {
                    names.Add(child.name);
                }
            }

            for (int i = 0; i < names.Count; ++i)
            {
                if (!exclude.Contains(names[i]))
                {
                    Hide(names[i]);
                }
            }
        }

        /// <summary>
        /// Keeps the panel off the rollback stack.
        /// </summary>
        public static void ExcludeRollback(string panel)
        {
            Instance.rollbackExcludes.Add(panel);
        }
        #endregion

        #region Internal
        private static void Request(UIRequest request)
        {
            UIManager manager = Instance;
            if (manager == null)
            {
                Debug.LogErrorFormat("No UIManager for the request to panel '{0}'.", request.panelName);
                return;
            }

            List<UIRequest> queue = manager.requests;
            if (request.kind == UIRequest.Kind.Refresh)
            {
                // Only when the panel's latest queued request is a Show without data: Show then
                // Refresh reaches OnRefreshing once, with the Refresh's data. Refreshes each run.
                int last = queue.FindLastIndex(r => r.panelName == request.panelName);
                if (last >= 0 && queue[last].kind == UIRequest.Kind.Show && (queue[last].datas == null || queue[last].datas.Length == 0))
                {
                    queue[last].datas = request.datas;
                    return;
                }
            }
            else if (request.kind == UIRequest.Kind.Command && request.group != null)
            {
                UIRequest same = queue.Find(r => r.kind == UIRequest.Kind.Command && r.panelName == request.panelName && request.group.Merges(r.group));
                if (same != null)
                {
                    same.datas = request.datas;
                    return;
                }
            }
            queue.Add(request);
        }

        private void Update()
        {
            // Requests made while these run (by callbacks and panel steps) run in this pass too.
            while (requests.Count > 0)
            {
                UIRequest request = requests[0];
                requests.RemoveAt(0);
                Run(request);
            }
        }

        private void Run(UIRequest request)
        {
            UIPanel panel = request.kind == UIRequest.Kind.Hide ? Find(request.panelName) : FindOrLoad(request.panelName);
            if (panel == null || !panel.Initialize())
            {
                return;
            }

            string panelName = request.panelName;
            switch (request.kind)
            {
                case UIRequest.Kind.Show:
                    panel.RunShow(request.datas);
                    rollbackStack.Remove(panelName);
                    if (!rollbackExcludes.Contains(panelName))
                    {
                        rollbackStack.Add(panelName);
                    }
                    if (PanelPostShow != null)
                    {
                        PanelPostShow(panel);
                    }
                    break;
                case UIRequest.Kind.Hide:
                    rollbackStack.Remove(panelName);
                    if (panel.gameObject.activeSelf)
                    {
                        panel.RunHide(request.datas);
                    }
                    break;
                case UIRequest.Kind.Refresh:
                    panel.RunRefresh(request.datas);
                    break;
                case UIRequest.Kind.Command:
                    panel.RunCommand(request.datas);
                    break;
            }

            if (request.callback != null)
            {
                request.callback(panel, request.datas);
            }
        }

        private UIPanel Find(string panel)
        {
            Transform child = transform.Find(panel);
            return child != null ? child.GetComponent<UIPanel>() : null;
        }

        private UIPanel FindOrLoad(string panel)
        {
            UIPanel result = Find(panel);
            if (result != null)
            {
                return result;
            }

            GameObject prefab = AssetManager.Load(panelDir + panel, typeof(GameObject)) as GameObject;
            if (prefab == null)
            {
                return null;
            }

            GameObject go = Instantiate(prefab, transform, false);
            go.name = panel;
            go.SetActive(false);
            result = go.GetComponent<UIPanel>();
            if (result == null)
            {
                Debug.LogErrorFormat("View '{0}' holds no panel.", panel);
                Destroy(go);
            }
            return result;
        }
        #endregion
    }
}

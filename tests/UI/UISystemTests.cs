/*
 * Tests UIManager's panel lifecycle using panels loaded from JSON files written to a fresh
 * temporary directory, along with a scene-placed panel, a view button click and a list view.
 * TestPanel writes each lifecycle step, with its request data and active state, into a static log
 * that the tests compare with exact sequences. Show, refresh, command, hide and switch requests
 * are queued and only carried out by PlayerLoop.Frame. Each test therefore issues calls, runs a
 * frame, and then checks the log and UIManager.IsShow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CoreFoundation.Assets;
using ExtraFoundation.Components;
using UISystem;
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    public class TestPanel : UIPanel
    {
        /// <summary>
        /// Static, so it outlives each panel instance; the test class clears it in its constructor
        /// and in ShowAndClear.
        /// </summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>
        /// Bound as the persistent onClick call of each panel's Close button in the JSON.
        /// </summary>
        public void OnCloseClicked() { Hide(); }

        private void Add(string step)
        {
            // Logs the step, then requestData, a slash and the comma-joined data array, then on or
            // off. A hide with no data logs "OnRequestHide / on", because an empty array joins to
            // nothing, whereas a null array would print null.
            string data = requestDataArray == null ? "null" : string.Join(",", requestDataArray);
            Log.Add(string.Format("{0} {1}/{2} {3}", step, requestData, data, gameObject.activeSelf ? "on" : "off"));
        }

        protected override bool OnPrepared() { Log.Add("prepared " + name); return base.OnPrepared(); }
        protected override void OnRequestShow() { Add("OnRequestShow"); }
        protected override void OnRefreshing() { Add("OnRefreshing"); }
        protected override void OnShowing() { Add("OnShowing"); }
        protected override void OnShowed() { Add("OnShowed"); }
        protected override void OnCommanding() { Add("OnCommanding"); }
        protected override void OnRequestHide() { Add("OnRequestHide"); }
        protected override void OnHiding() { Add("OnHiding"); }
        protected override void OnHided() { Add("OnHided"); }
    }

    public class TestItem : UIListViewItem
    {
        public readonly List<int> selected = new List<int>();
        /// <summary>
        /// Binding fails for index 1, so that item is expected to be left inactive by the list
        /// view.
        /// </summary>
        public override bool BindData(int index) { return base.BindData(index) && index != 1; }
        /// <summary>
        /// Records every index passed to OnSelect on this item.
        /// </summary>
        public override void OnSelect(int index) { selected.Add(index); }
    }

    [Collection("Core engine")]
    public class UISystemTests : IDisposable
    {
        /// <summary>
        /// A new directory name for each test instance, since xUnit builds the class once per test.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ui-tests-" + Guid.NewGuid().ToString("N"));
        private readonly GameObject uiRoot;
        private readonly List<string> log = TestPanel.Log;

        public UISystemTests()
        {
            PlayerLoop.Reset();
            log.Clear();
            Directory.CreateDirectory(Path.Combine(root, "Panels"));
            foreach (string panel in new[] { "PanelA", "PanelB", "PanelC" })
            {
                // Each panel file holds a root object with a TestPanel and a Close child whose
                // Button calls OnCloseClicked when clicked.
                File.WriteAllText(Path.Combine(root, "Panels", panel + ".json"), "{ \"name\": \"" + panel + "\", \"active\": true," +
                    " \"components\": [ { \"type\": \"Tests.UI.TestPanel\", \"fields\": {} } ]," +
                    " \"children\": [ { \"name\": \"Close\", \"active\": true, \"components\": [ { \"type\": \"UnityEngine.UI.Button\", \"fields\": {" +
                    " \"onClick\": [ { \"target\": \"\", \"type\": \"Tests.UI.TestPanel\", \"method\": \"OnCloseClicked\" } ] } } ], \"children\": [] } ] }");
            }
            // Asset loading is pointed at the temporary root through the non-public
            // AssetManager.SetLoader, reached by reflection. UIManager looks for panels under
            // Panels/, the folder just written.
            Resources.Root = root;
            typeof(AssetManager).GetMethod("SetLoader", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new AssetDefaultLoader() });
            UIManager.SetPanelDir("Panels/");
            uiRoot = new GameObject("UIRoot");
            uiRoot.AddComponent<UIManager>();
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Directory.Delete(root, true);
        }

        private void ShowAndClear(params string[] panels)
        {
            foreach (string panel in panels)
            {
                UIManager.Show(panel);
            }
            // One frame completes all the queued shows; clearing the log afterwards leaves only
            // the steps of the test's own requests.
            PlayerLoop.Frame();
            log.Clear();
        }

        [Fact]
        public void LoadedPanelShowsWithStepsInOrderAndItsData()
        {
            Action<UIPanel> postShow = p => log.Add("PostShow " + p.name);
            UIManager.PanelPostShow += postShow;
            try
            {
                UIManager.Load("PanelA", null, (panel, datas) =>
                {
                    panel.Showed += () => log.Add("Showed");
                    // Show is requested from inside the Load callback with data 5 and "x"; its own
                    // callback logs the data count, 2.
                    UIManager.Show("PanelA", (p, d) => log.Add("shown " + d.Length), 5, "x");
                });
                Assert.False(UIManager.IsShow("PanelA"));
                PlayerLoop.Frame();
            }
            finally
            {
                // PanelPostShow is static, so the handler is removed even when an assertion fails.
                UIManager.PanelPostShow -= postShow;
            }

            // The panel is still inactive through OnRefreshing and becomes active from OnShowing;
            // after OnShowed come the Showed event, then PanelPostShow, then the Show callback.
            Assert.Equal(new[] { "prepared PanelA", "OnRequestShow 5/5,x off", "OnRefreshing 5/5,x off", "OnShowing 5/5,x on",
                "OnShowed 5/5,x on", "Showed", "PostShow PanelA", "shown 2" }, log);
            Assert.True(UIManager.IsShow("PanelA"));
            Assert.NotNull(uiRoot.transform.Find("PanelA").GetComponent<TestPanel>());
        }

        [Fact]
        public void RefreshQueuedAfterShowHandsItsDataToTheShowAndLaterRefreshesEachRun()
        {
            UIManager.Show("PanelA", null, null);
            // This refresh, queued behind the show in the same frame, supplies r,3 to the show
            // steps and adds no OnRefreshing of its own.
            UIManager.Refresh("PanelA", "r", 3);
            PlayerLoop.Frame();
            Assert.Equal(new[] { "prepared PanelA", "OnRequestShow r/r,3 off", "OnRefreshing r/r,3 off", "OnShowing r/r,3 on", "OnShowed r/r,3 on" }, log);

            log.Clear();
            // Once the panel is shown, two refreshes queued in one frame each run OnRefreshing, in
            // order.
            UIManager.Refresh("PanelA", "s");
            UIManager.Refresh("PanelA", "t");
            PlayerLoop.Frame();
            Assert.Equal(new[] { "OnRefreshing s/s on", "OnRefreshing t/t on" }, log);
        }

        [Fact]
        public void CommandsOfOneGroupMergeWhileQueued()
        {
            ShowAndClear("PanelA");
            // The two commands of group wait merge, so only stopwait runs, at the place where the
            // first was queued; the default and Unique commands each run.
            UIManager.Command("PanelA", new UIRequestGroup("wait"), "wait");
            UIManager.Command("PanelA", "default", 1);
            UIManager.Command("PanelA", "default", 2);
            UIManager.Command("PanelA", new UIRequestGroup("wait"), "stopwait");
            UIManager.Command("PanelA", UIRequestGroup.Unique, "chat", 1);
            UIManager.Command("PanelA", UIRequestGroup.Unique, "chat", 2);
            PlayerLoop.Frame();
            Assert.Equal(new[] { "OnCommanding stopwait/stopwait on", "OnCommanding default/default,1 on", "OnCommanding default/default,2 on",
                "OnCommanding chat/chat,1 on", "OnCommanding chat/chat,2 on" }, log);
        }

        [Fact]
        public void HideRunsItsStepsAndLoadsNothing()
        {
            ShowAndClear("PanelA");
            UIManager.Hide("PanelA", (p, d) => log.Add("hidden " + p.name));
            UIManager.Hide("PanelB");
            PlayerLoop.Frame();
            // The panel stays active through OnHiding and is inactive at OnHided, before the hide
            // callback runs.
            Assert.Equal(new[] { "OnRequestHide / on", "OnHiding / on", "OnHided / off", "hidden PanelA" }, log);
            Assert.False(UIManager.IsShow("PanelA"));
            // PanelB was never loaded, and hiding it did not load it.
            Assert.Null(uiRoot.transform.Find("PanelB"));
        }

        [Fact]
        public void SwitchShowsOneAndHidesTheOther()
        {
            ShowAndClear("PanelA");
            UIManager.Switch("PanelB", "PanelA");
            PlayerLoop.Frame();
            Assert.True(UIManager.IsShow("PanelB"));
            Assert.False(UIManager.IsShow("PanelA"));
        }

        [Fact]
        public void ShutdownAllHidesAllButTheExcludedAndDropsTheirRequests()
        {
            // PanelA is marked with ExcludeRollback, yet ShutdownAll still hides it; only PanelB,
            // passed in the list, stays shown.
            UIManager.ExcludeRollback("PanelA");
            ShowAndClear("PanelA", "PanelB", "PanelC");
            // The command queued for PanelC is dropped by ShutdownAll and never reaches
            // OnCommanding.
            UIManager.Command("PanelC", "late");
            UIManager.ShutdownAll(new List<string> { "PanelB" });
            PlayerLoop.Frame();
            Assert.DoesNotContain(log, l => l.StartsWith("OnCommanding"));
            Assert.False(UIManager.IsShow("PanelA"));
            Assert.True(UIManager.IsShow("PanelB"));
            Assert.False(UIManager.IsShow("PanelC"));
        }

        [Fact]
        public void ScenePanelPreparesWhenEnabledAndShowsWithoutLoading()
        {
            GameObject go = new GameObject("ScenePanel");
            // The object is inactive while the panel is added and the panel is disabled, so
            // nothing is logged until the panel is enabled.
            go.SetActive(false);
            TestPanel panel = go.AddComponent<TestPanel>();
            panel.enabled = false;
            go.transform.SetParent(uiRoot.transform, false);
            go.SetActive(true);
            panel.Prepared += () => log.Add("Prepared");
            // Show is called from the Initialized event, so OnRequestShow follows preparing in the
            // same frame, with the object already active.
            panel.Initialized += () => { log.Add("Initialized"); panel.Show(); };
            Assert.Empty(log);

            panel.enabled = true;
            PlayerLoop.Frame();
            Assert.Equal(new[] { "prepared ScenePanel", "Prepared", "Initialized", "OnRequestShow / on" }, log.GetRange(0, 4));
            Assert.True(UIManager.IsShow("ScenePanel"));
        }

        [Fact]
        public void ClickOnAViewButtonReachesItsPersistentCall()
        {
            ShowAndClear("PanelA");
            // The click on the Close button's path reaches OnCloseClicked, and the hide it
            // requests completes on the next frame.
            Assert.True(TextScreen.Execute("click UIRoot/PanelA/Close", new StringWriter()));
            PlayerLoop.Frame();
            Assert.Contains("OnHided / off", log);
            Assert.False(UIManager.IsShow("PanelA"));
        }

        [Fact]
        public void ListViewSelectsTheClickedItemsEntry()
        {
            GameObject list = new GameObject("List");
            list.SetActive(false);
            TestItem[] items = new TestItem[4];
            for (int i = 0; i < items.Length; ++i)
            {
                GameObject item = new GameObject("Item" + i);
                item.transform.SetParent(list.transform, false);
                items[i] = item.AddComponent<TestItem>();
            }
            UIListView view = list.AddComponent<UIListView>();
            list.SetActive(true);
            view.SetDataCount(3);
            // With three data entries, items 0 and 2 are bound and active; item 1 is hidden by its
            // failing BindData, and item 3 has no data.
            Assert.Equal(new[] { true, false, true, false }, Array.ConvertAll(items, it => it.gameObject.activeSelf));

            Assert.True(TextScreen.Execute("click List/Item2", new StringWriter()));
            Assert.Equal(2, view.SelectedIndex);
            // Selecting index 2 reaches OnSelect on the active items 0 and 2, but not on the
            // inactive item 1.
            Assert.Equal(new[] { 2 }, items[0].selected);
            Assert.Equal(new[] { 2 }, items[2].selected);
            Assert.Empty(items[1].selected);
        }
    }
}

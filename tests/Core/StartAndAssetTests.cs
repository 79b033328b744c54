/*
 * Runs the engine start and the asset pipeline end to end through CoreEngine.Start, which builds
 * the scene, loads from the temporary Resources folder and pumps frames. Tests check their results
 * together with the captured error log: expected failures are matched by message, and Assert.Empty
 * catches unexpected ones. The tests move from the start sequence and single loads to the load
 * queue, the batcher and the spawner pool.
 */
using System.Linq;
using CoreFoundation;
using CoreFoundation.Assets;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// No constructor reset is needed because each test begins with CoreEngine.Start, which calls
    /// Reset itself.
    /// </summary>
    [Collection("Core engine")]
    public class StartAndAssetTests
    {
        [Fact]
        public void StartRunsPrepareInitializeAndInitializedThenQuitShutsDown()
        {
            var app = CoreEngine.Start();
            Assert.Equal(new[] { "prepare", "initialize", "initialized" }, app.Stages);
            Assert.True(App.IsInitialized);
            // The value comes from the argsKey and argsVal pair that Start writes into the
            // Launcher.
            Assert.Equal("127.0.0.1:1", App.GetAppArg("ServerIp"));
            Assert.Empty(CoreEngine.Errors);

            Assert.True(App.Quit());
            Assert.Equal("shutdown", app.Stages.Last());
            Assert.True(Application.isQuitting);
        }

        [Theory]
        [InlineData("Tests.Core.NoSuchApp", "Entry class is not exist")]
        [InlineData("Tests.Core.CoreEngineCollection", "Entry class is not incorrect")]
        public void WrongEntryClassStopsTheStart(string entryClass, string error)
        {
            Assert.Null(CoreEngine.Start(entryClass));
            Assert.Contains(CoreEngine.Errors, e => e.Contains(error));
        }

        [Fact]
        public void MissingCameraStopsBeforeInitialized()
        {
            var app = CoreEngine.Start(camera: false);
            // Without a camera the start runs prepare and initialize but stops before
            // OnInitialized and logs the camera error.
            Assert.Equal(new[] { "prepare", "initialize" }, app.Stages);
            Assert.False(App.IsInitialized);
            Assert.Contains(CoreEngine.Errors, e => e.Contains("The main camera is not set."));
        }

        [Fact]
        public void AssetManagerLoadsViewAndTextAsyncThenSyncFromCache()
        {
            CoreEngine.Start();
            var view = AssetManager.LoadAsync<GameObject>("Views/Box");
            // The text path keeps its extension for this async load and drops it for the sync load
            // below, and both forms resolve.
            var text = AssetManager.LoadAsync("Texts/Hello.txt", typeof(TextAsset));
            CoreEngine.RunUntil(() => view.IsCompleted && text.IsCompleted);

            var box = (GameObject)view.Asset;
            Assert.Equal(7, box.GetComponent<Marker>().value);
            Assert.NotNull(box.transform.Find("Lid"));
            Assert.Equal("hello", ((TextAsset)text.Asset).text);
            // The sync load returns the very object the async load produced, so the result was
            // cached.
            Assert.Same(box, AssetManager.Load("Views/Box", typeof(GameObject)));
            Assert.Equal("hello", ((TextAsset)AssetManager.Load("Texts/Hello", typeof(TextAsset))).text);
        }

        [Fact]
        public void MissingAssetGivesNullSyncAndAsync()
        {
            CoreEngine.Start();
            Assert.Null(AssetManager.Load("Views/None"));
            var handle = AssetManager.LoadAsync("Views/Gone");
            CoreEngine.RunUntil(() => handle.IsCompleted);
            Assert.Null(handle.Asset);
            // Both failures are logged, in the order the loads were issued.
            Assert.Collection(CoreEngine.Errors, e => Assert.Contains("Load asset failed: Views/None", e),
                e => Assert.Contains("Load asset failed: Views/Gone", e));
        }

        // A cached object destroyed before the next frame prunes it is loaded again.
        [Fact]
        public void LoadAfterTheCachedObjectWasDestroyedLoadsItAgain()
        {
            CoreEngine.Start();
            Object.DestroyImmediate(AssetManager.Load("Views/Box"));
            Assert.Equal("Box", AssetManager.Load("Views/Box").name);

            // Shaders.Find is expected to behave the same way: a destroyed cached shader is found
            // again by name.
            Object.DestroyImmediate(Shaders.Find("Tests/Plain"));
            Assert.Equal("Tests/Plain", Shaders.Find("Tests/Plain").name);
        }

        [Fact]
        public void AsyncLoadOfAnAssetMissingFromResourcesTriesTheExtendLoader()
        {
            CoreEngine.Start();
            var hello = AssetManager.Load("Texts/Hello", typeof(TextAsset));
            AssetDefaultLoader.ExtendLoader = (name, type) => name == "Extra/Hello" ? hello : null;
            try
            {
                var handle = AssetManager.LoadAsync("Extra/Hello");
                CoreEngine.RunUntil(() => handle.IsCompleted);
                Assert.Same(hello, handle.Asset);
                Assert.Empty(CoreEngine.Errors);
            }
            finally
            {
                // ExtendLoader is static, so it is cleared even when an assertion fails, keeping
                // it out of later tests.
                AssetDefaultLoader.ExtendLoader = null;
            }
        }

        // Every loading slot is taken, so the last load waits in the queue when it is unloaded.
        [Fact]
        public void UnloadOfAQueuedLoadEndsItsHandle()
        {
            CoreEngine.Start();
            // LoadConcurrency loads of missing assets take every slot before the box is requested.
            for (int i = 0; i < AssetManager.LoadConcurrency; i++)
                AssetManager.LoadAsync("Views/Gone" + i);
            var queued = AssetManager.LoadAsync("Views/Box");
            // Unload returns true for the queued load, and its handle still completes, with no
            // asset.
            Assert.True(AssetManager.Unload("Views/Box"));
            CoreEngine.RunUntil(() => queued.IsCompleted);
            Assert.Null(queued.Asset);
        }

        [Fact]
        public void AssetBatcherLoadsEachRequestOnceAndCompletesTheBatch()
        {
            CoreEngine.Start();
            var batcher = new AssetBatcher(1);
            var box = batcher.Request("Views/Box");
            var text = batcher.Request<TextAsset>("Texts/Hello");
            // Requesting the same path again returns the same request object, so each asset is
            // loaded only once.
            Assert.Same(box, batcher.Request("Views/Box"));

            var batch = batcher.Begin();
            CoreEngine.RunUntil(() => batch.IsCompleted);
            Assert.Equal("Box", box.Asset.name);
            Assert.Equal("hello", ((TextAsset)text.Asset).text);
            Assert.True(batcher.IsCompleted);
        }

        // One slot: the box is loading and the text queued when both are cancelled.
        [Fact]
        public void CancelledBatchRequestsEndAndTheAssetStaysLoadable()
        {
            CoreEngine.Start();
            var batcher = new AssetBatcher(1);
            var box = batcher.Request("Views/Box");
            var text = batcher.Request<TextAsset>("Texts/Hello");
            batcher.Begin();
            // Cancel returns true for both the loading request and the queued one, and both
            // handles still complete.
            Assert.True(batcher.Cancel("Views/Box"));
            Assert.True(batcher.Cancel("Texts/Hello"));
            CoreEngine.RunUntil(() => box.IsCompleted && text.IsCompleted);

            // A fresh load of the cancelled box succeeds, and nothing is logged as an error.
            var again = AssetManager.LoadAsync("Views/Box");
            CoreEngine.RunUntil(() => again.IsCompleted);
            Assert.Equal("Box", again.Asset.name);
            Assert.Empty(CoreEngine.Errors);
        }

        // Builds: the template clone and 2 items, then per mode: -2 recycles round-robin, -1 doubles, 3 adds 3.
        [Theory]
        [InlineData(-2, 3)]
        [InlineData(-1, 5)]
        [InlineData(3, 6)]
        public void AssetSpawnerPoolGrowsByItsModeAndRecycles(int increaseMode, int builds)
        {
            CoreEngine.Start();
            var spawner = new AssetSpawner();
            int built = 0;
            spawner.Builded += (name, obj) => built++;
            // Registers the box view with two items and the mode under test; Build loads it, and
            // every Spawn then takes an item from the pool.
            Assert.True(spawner.Add("Views/Box", 2, increaseMode));
            var build = spawner.Build();
            CoreEngine.RunUntil(() => build.IsCompleted);

            var first = spawner.Spawn("Views/Box");
            var second = spawner.Spawn("Views/Box");
            var third = spawner.Spawn("Views/Box");
            Assert.NotSame(first, second);
            // Only mode -2 hands the first item out again as the third spawn; the other modes grow
            // the pool instead.
            Assert.Equal(increaseMode == -2, ReferenceEquals(first, third));
            Assert.Equal(builds, built);

            // A recycled item is the next one Spawn returns, and recycling under a name the
            // spawner doesn't have returns false.
            Assert.True(spawner.Recycle("Views/Box", second));
            Assert.Same(second, spawner.Spawn("Views/Box"));
            Assert.False(spawner.Recycle("Views/Other", second));
        }
    }
}

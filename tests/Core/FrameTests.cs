/*
 * Covers app shutdown, the circular object pool, and platform SDK command callbacks.
 * AnsweringSDKAdapter reports a successful initialize straight away and keeps the manager's
 * command callback, so each test decides when, and with what, a command is answered.
 */
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Utilities;
using Xunit;

namespace Tests.Core
{
    // An SDK that accepts every command and answers only when the test calls Answer.
    public class AnsweringSDKAdapter : IPlatformSDKAdapter
    {
        public PlatformSDKCommandCallback Answer;
        public bool Initialize(PlatformSDKInitializeCallback initCallback, PlatformSDKCommandCallback commandCallback)
        {
            Answer = commandCallback;
            initCallback("result=true");
            return true;
        }
        public bool Shutdown(PlatformSDKShutdownCallback callback) { return false; }
        public bool Command(string name, string argContents) { return true; }
    }

    [Collection("Core engine")]
    public class FrameTests
    {
        public FrameTests() { CoreEngine.Reset(); }

        [Fact]
        public void QuitShutsTheAppDownOnce()
        {
            var app = CoreEngine.Start();
            // Quit is expected to return true and to run OnShutdown exactly once.
            Assert.True(App.Quit());
            Assert.Single(app.Stages, s => s == "shutdown");
        }

        [Fact]
        public void CircularPoolReusesEachItemInTurnAlsoAfterARebuild()
        {
            var items = new[] { new object(), new object(), new object() };
            // With IncreaseMode -2 the pool cycles: once three spawns have used up the items, the
            // next three return the same items again in order.
            var spawner = new ObjectSpawner<object>(new object(), items) { IncreaseMode = -2 };
            for (int i = 0; i < items.Length; i++)
                spawner.Spawn();
            Assert.Equal(items, new[] { spawner.Spawn(), spawner.Spawn(), spawner.Spawn() });

            spawner.Spawn();
            spawner.Spawn();
            spawner.DestroyAll();
            var fewer = new[] { new object(), new object() };
            // After DestroyAll and a Build with two new items, the cycle restarts on the new list,
            // so the third spawn returns fewer[0] again.
            spawner.Build(new object(), fewer);
            spawner.Spawn();
            spawner.Spawn();
            Assert.Same(fewer[0], spawner.Spawn());
        }

        [Fact]
        public void CommandIssuedAgainFromItsCallbackWaitsForTheNextAnswer()
        {
            var adapter = new AnsweringSDKAdapter();
            var init = PlatformSDKManager.Initialize(adapter);
            // Initialize is an enumerator, and draining it runs the adapter's Initialize, which
            // answers at once.
            while (init.MoveNext()) { }
            var calls = new List<string>();
            PlatformSDKManager.Command("login", (name, args) =>
            {
                calls.Add("first " + args);
                // A command reissued from its own callback must not take the answer being
                // delivered: "1" reaches only the first callback and "2" only the new one.
                PlatformSDKManager.Command("login", (again, args2) => calls.Add("again " + args2));
            });
            adapter.Answer("login", "1");
            adapter.Answer("login", "2");
            PlatformSDKManager.OnShutdown();
            Assert.Equal(new[] { "first 1", "again 2" }, calls);
        }
    }
}

/*
 * Shared harness for the core engine tests, whose engine state is global. CoreEngineCollection
 * puts every class that names the collection on one fixture with parallel runs off, and when the
 * collection ends its Log fixture restores the original error writer and deletes the temporary
 * Resources folder. Reset clears the player loop, redirects Console.Error into a fresh
 * StringWriter that Errors filters, and writes the Resources folder once per run. Start builds the
 * camera and a Launcher, then pumps frames, while TestApp records each lifecycle stage it reaches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreFoundation;
using CoreFoundation.Managers;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
    // Engine state is static: these tests run alone, one after another, with the log captured.
    [CollectionDefinition("Core engine", DisableParallelization = true)]
    public class CoreEngineCollection : ICollectionFixture<CoreEngineCollection.Log>
    {
        public class Log : IDisposable
        {
            /// <summary>
            /// Captured when the fixture is built, before any Reset swaps Console.Error, so that
            /// Dispose can put the real writer back.
            /// </summary>
            readonly TextWriter original = Console.Error;
            public void Dispose() { Console.SetError(original); CoreEngine.DeleteResources(); }
        }
    }

    public class TestApp : App
    {
        /// <summary>
        /// Stage names in call order; tests compare the whole list, so each hook adds exactly one
        /// entry.
        /// </summary>
        public readonly List<string> Stages = new List<string>();
        protected override IEnumerator OnPreparing() { Stages.Add("prepare"); yield return null; }
        protected override IEnumerator OnInitializing() { Stages.Add("initialize"); yield return null; }
        protected override void OnInitialized() { Stages.Add("initialized"); }
        protected override void OnShutdown() { Stages.Add("shutdown"); }
    }

    public class Marker : MonoBehaviour
    {
        public int value;
    }

    public static class CoreEngine
    {
        static StringWriter log = new StringWriter();
        static string resources;

        // The error and exception lines logged since the last reset.
        public static List<string> Errors
        {
            // Splitting on '\n' can leave a trailing '\r', which doesn't affect StartsWith; only
            // lines that begin with [Error] or [Exception] are returned.
            get { return log.ToString().Split('\n').Where(l => l.StartsWith("[Error]") || l.StartsWith("[Exception]")).ToList(); }
        }

        // A fresh engine with a Resources folder holding a view and a text asset.
        public static void Reset()
        {
            PlayerLoop.Reset();
            Console.SetError(log = new StringWriter());
            // The folder survives from one Reset to the next, so tests share a single copy;
            // DeleteResources clears the path so that the next Reset writes it again.
            if (resources == null)
            {
                string root = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(root, "Views"));
                Directory.CreateDirectory(Path.Combine(root, "Texts"));
                // Box describes a view with a Marker whose value is 7 and one child named Lid,
                // which the asset tests read back.
                File.WriteAllText(Path.Combine(root, "Views", "Box.json"),
                    "{\"name\":\"Box\",\"active\":true,\"components\":[{\"type\":\"Tests.Core.Marker\",\"fields\":{\"value\":7}}]," +
                    "\"children\":[{\"name\":\"Lid\",\"active\":true,\"components\":[],\"children\":[]}]}");
                File.WriteAllText(Path.Combine(root, "Texts", "Hello.txt"), "hello");
                resources = root;
            }
            Resources.Root = resources;
        }

        public static void DeleteResources()
        {
            if (resources != null) Directory.Delete(resources, true);
            resources = null;
        }

        // The scene as the start builds it: a camera with CameraManager and a Launcher whose serialized
        // fields are written before it wakes; then some frames.
        public static TestApp Start(string entryClass = "Tests.Core.TestApp", bool camera = true)
        {
            Reset();
            if (camera)
            {
                var cam = new GameObject("Camera");
                cam.AddComponent<Camera>();
                cam.AddComponent<CameraManager>();
            }
            var go = new GameObject("Launcher");
            go.SetActive(false);
            var launcher = go.AddComponent<Launcher>();
            // The JSON names the entry class, the asset loader and a single app argument,
            // ServerIp, which the start test reads back through App.GetAppArg.
            JsonUtility.FromJsonOverwrite("{\"entryClass\":\"" + entryClass + "\",\"defaultSetting\":{\"loaderClass\":" +
                "\"CoreFoundation.Assets.AssetDefaultLoader\",\"argsKey\":[\"ServerIp\"],\"argsVal\":[\"127.0.0.1:1\"]}}", launcher);
            go.SetActive(true);
            Frames(10);
            // The as cast yields null when App.Instance isn't a TestApp, which the wrong-entry
            // tests rely on.
            return App.Instance as TestApp;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                PlayerLoop.Frame();
        }

        public static void RunUntil(Func<bool> done)
        {
            // The 100-frame cap makes a condition that never comes true end in a failed assertion
            // instead of looping forever; done is checked again after the loop.
            for (int i = 0; i < 100 && !done(); i++)
                PlayerLoop.Frame();
            Assert.True(done());
        }
    }
}

/*
 * Tests bundle loading against a temporary built-in folder and external folder that the
 * constructor points Application at. Each test builds its catalog with Write: version.txt, a
 * zipped database and one zip per Pack. Start then builds the launcher scene and uses Run to drive
 * PlayerLoop frames until the app initializes or an error is logged. Assets are loaded through
 * AssetManager and kept alive only through the held field. Release and Refresh then show bundles
 * being unloaded, measured by how many AssetBundle objects still exist. BundleVersion is tested
 * apart from the rest by stepping its coroutine directly with Drive.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using CoreFoundation;
using CoreFoundation.Assets;
using CoreFoundation.Assets.Bundle;
using CoreFoundation.Managers;
using Tests.Core;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Bundle
{
    // The FromMemory rows store their bundle XOR-ed with 0x5A.
    public class XorDecryptor : IBundleDecryptor
    {
        /// <summary>
        /// XOR with the same byte undoes itself, so Write also calls this to encrypt; for example
        /// 0x00 becomes 0x5A and 0x5A goes back to 0x00.
        /// </summary>
        public byte[] Decrypt(byte[] bytes) => bytes.Select(b => (byte)(b ^ 0x5A)).ToArray();
    }

    // One bundle of a database: a single asset, asked for by Asset without extension, stored as Assets/Res/<Asset>.
    public record Pack(string Name, string Asset, string Content, string Method = "FromFile", string Hash = "a1",
        string[] Deps = null, int Package = 0, bool Xor = false, bool BadCrc = false);

    /// <summary>
    /// The constructor, Start and Dispose change static state (CoreEngine, Application paths,
    /// PlayerLoop), so the tests must not run in parallel; xUnit runs tests of one collection one
    /// after another.
    /// </summary>
    [Collection("Core engine")]
    public class BundleLoaderTests : IDisposable
    {
        /// <summary>
        /// A view whose root is Box with a single child Lid; Hold returns the first child's name,
        /// so tests replace "Lid" to tell which copy of the bundle was read.
        /// </summary>
        const string Box = "{\"name\":\"Box\",\"children\":[{\"name\":\"Lid\"}]}";
        /// <summary>
        /// ui depends on common, so loading Views/Box also loads the common bundle.
        /// </summary>
        static readonly Pack Ui = new Pack("ui", "Views/Box.json", Box, Deps: new[] { "common" });
        static readonly Pack Common = new Pack("common", "Texts/Hello.txt", "hello");
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder, which Dispose
        /// deletes.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "bundle-tests-" + Guid.NewGuid().ToString("N"));
        string Builtin => Path.Combine(root, "builtin");
        string External => Path.Combine(root, "external");
        Object held;

        public BundleLoaderTests()
        {
            // The reset comes first so that the paths set next are not cleared; the builtin folder
            // is created later by Write or by the test itself.
            CoreEngine.Reset();
            Directory.CreateDirectory(External);
            Application.streamingAssetsPath = Builtin;
            Application.persistentDataPath = External;
            Application.temporaryCachePath = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Writes a zip with one text entry, then reopens it to read the entry CRCs and returns
        /// their XOR; with a single entry this is just that entry's CRC32.
        /// </summary>
        static uint Zip(string file, string entry, string content)
        {
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            using (var w = new StreamWriter(zip.CreateEntry(entry).Open()))
                w.Write(content);
            using (var zip = ZipFile.OpenRead(file))
                return zip.Entries.Aggregate(0u, (crc, e) => crc ^ e.Crc32);
        }

        static int Id(string name) => AssetManager.AssetId(name);

        // version.txt, database.bundle (the BundleDatabase as JSON) and one <name>.bundle per pack.
        static void Write(string dir, string version, string[] basics, string[] preloads, params Pack[] packs)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "version.txt"), version);
            var infos = packs.Select(p =>
            {
                string file = Path.Combine(dir, p.Name + ".bundle");
                uint crc = Zip(file, "Assets/Res/" + p.Asset, p.Content);
                // The CRC was taken from the plain zip before this XOR, so only the file bytes
                // change.
                if (p.Xor) File.WriteAllBytes(file, new XorDecryptor().Decrypt(File.ReadAllBytes(file)));
                string asset = Path.ChangeExtension(p.Asset, null);
                return new
                {
                    name = p.Name, packageIndex = p.Package, version = p.Hash, size = 0, persistent = false,
                    crc = p.BadCrc ? crc + 1 : crc, processor = -1, decryptor = p.Xor ? 0 : -1, loadMethod = p.Method,
                    idNameKeys = new[] { Id(asset) }, idNameVals = new[] { p.Asset }, assets = new[] { Id(asset) },
                    dependencies = (p.Deps ?? new string[0]).Select(Id).ToArray(),
                };
            }).ToArray();
            var database = new
            {
                rootPath = "Assets/Res", processors = new string[0], decryptors = new[] { "Tests.Bundle.XorDecryptor" },
                basics = basics.Select(Id).ToArray(), preloads = preloads.Select(Id).ToArray(), bundleInfos = infos,
            };
            Zip(Path.Combine(dir, "database.bundle"), "database.json", JsonSerializer.Serialize(database));
        }

        static void Run(Func<bool> done)
        {
            // At most 3000 frames with a 1 ms sleep each; a timeout returns without failing, so
            // callers assert the outcome themselves.
            for (int i = 0; i < 3000 && !done(); i++)
            {
                PlayerLoop.Frame();
                Thread.Sleep(1);
            }
        }

        // The scene as the start builds it, with the Launcher's loader set to BundleLoader.
        static void Start()
        {
            var cam = new GameObject("Camera");
            cam.AddComponent<Camera>();
            cam.AddComponent<CameraManager>();
            var go = new GameObject("Launcher");
            go.SetActive(false);
            JsonUtility.FromJsonOverwrite("{\"entryClass\":\"Tests.Core.TestApp\",\"defaultSetting\":" +
                "{\"loaderClass\":\"CoreFoundation.Assets.Bundle.BundleLoader\"}}", go.AddComponent<Launcher>());
            go.SetActive(true);
            Run(() => App.IsInitialized || CoreEngine.Errors.Count > 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Object Load(string name, bool sync = false)
        {
            if (sync)
                return AssetManager.Load(name, typeof(Object));
            var handle = AssetManager.LoadAsync(name);
            Run(() => handle.IsCompleted);
            Assert.True(handle.IsCompleted);
            return handle.Asset;
        }

        // An asset is held only in `held` and touched only here, since a debug build keeps a test method's
        // temporaries alive; Hold gives what a player would see of it: a view's first child or a text.
        [MethodImpl(MethodImplOptions.NoInlining)]
        string Hold(string name)
        {
            held = Load(name);
            return held is TextAsset text ? text.text : ((GameObject)held).transform.GetChild(0).name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Release()
        {
            // Destroying the asset and clearing the only reference lets the next Refresh treat its
            // bundle as unused.
            Object.DestroyImmediate(held);
            held = null;
        }

        static void Refresh()
        {
            var handle = AssetManager.RefreshAsync(false);
            Run(() => handle.IsCompleted);
        }

        /// <summary>
        /// Counts AssetBundle objects still in memory, which shows which bundles were unloaded.
        /// </summary>
        static int LoadedBundles => Resources.FindObjectsOfTypeAll<AssetBundle>().Length;

        // Drives BundleVersion.Load as a coroutine would, stopping where it yields Failed.
        static void Drive(IEnumerator routine)
        {
            // Every yield except a CustomYieldInstruction that is still waiting moves on at once;
            // a waiting one gets up to about 3000 ms.
            while (routine.MoveNext() && !(routine.Current is CoroutineState.Failed))
                for (int i = 0; i < 3000 && routine.Current is CustomYieldInstruction y && y.keepWaiting; i++)
                    Thread.Sleep(1);
        }

        [Theory]
        [InlineData("1.2.3\n2", null, "1.2.3", 2, false)]
        [InlineData("\uFEFF1.2.3\r\n2", "1.10.0\r\n4", "1.10.0", 4, true)]
        [InlineData("1.2.3\n1", "1.2.3\n5", "1.2.3", 1, false)]
        [InlineData("1.2", null, "", -1, false)]
        public void VersionFileParsedAndExternalWinsOnlyWhenGreater(string builtin, string external, string version, int package, bool isExternal)
        {
            Directory.CreateDirectory(Builtin);
            File.WriteAllText(Path.Combine(Builtin, "version.txt"), builtin);
            if (external != null)
                File.WriteAllText(Path.Combine(External, "version.txt"), external);

            var bundleVersion = new BundleVersion();
            Drive(bundleVersion.Load("version.txt"));
            Assert.Equal((version, package, isExternal), (bundleVersion.Version, bundleVersion.Package, bundleVersion.External));
            // The parse error must be logged exactly when the version comes out empty.
            Assert.Equal(version == "", CoreEngine.Errors.Any(e => e.Contains("Failed to parse version file")));
        }

        [Theory]
        [InlineData("1.0.1", "New")]
        [InlineData("1.0.0", "Old")]
        public void ExternalUpdateReplacesChangedBundlesOnly(string externalVersion, string child)
        {
            Write(Builtin, "1.0.0", new string[0], new string[0], Ui with { Content = Box.Replace("Lid", "Old") }, Common);
            // common is unchanged in the external catalog: it is read from the built-in folder.
            Write(External, externalVersion, new string[0], new string[0], Ui with { Content = Box.Replace("Lid", "New"), Hash = "a2" }, Common);
            File.Delete(Path.Combine(External, "common.bundle"));

            Start();
            Assert.True(App.IsInitialized);
            Assert.Equal(child, Hold("Views/Box"));
            Assert.Equal("hello", Hold("Texts/Hello"));
            Assert.Empty(CoreEngine.Errors);
        }

        [Fact]
        public void DependencyLoadsWithItsBundleAndBothAreUnloadedOnRefreshWhenUnused()
        {
            Write(Builtin, "1.0.0", new string[0], new string[0], Ui, Common);
            Start();

            // The view and its dependency stay loaded after Release until a Refresh, hence the
            // count of 2; hello is then read from the already loaded common bundle.
            Assert.Equal("Lid", Hold("Views/Box"));
            Release();
            Assert.Equal(2, LoadedBundles);
            Assert.Equal("hello", Hold("Texts/Hello"));

            // ui has no asset left; common stays while hello is alive.
            Refresh();
            Assert.Equal(1, LoadedBundles);
            Release();
            Refresh();
            Assert.Equal(0, LoadedBundles);
            Assert.Empty(CoreEngine.Errors);
        }

        [Fact]
        public void SharedDependencyStaysUntilItsLastParentIsUnloaded()
        {
            // cup copies ui under another name and asset, so it has the same Box content and also
            // depends on common.
            Write(Builtin, "1.0.0", new string[0], new string[0], Ui, Common, Ui with { Name = "cup", Asset = "Views/Cup.json" });
            Start();

            Assert.Equal("Lid", Hold("Views/Box"));
            Release();
            Assert.Equal("Lid", Hold("Views/Cup"));

            // ui goes; common stays for cup.
            Refresh();
            Assert.Equal(2, LoadedBundles);
            Release();
            Refresh();
            Assert.Equal(0, LoadedBundles);
            Assert.Empty(CoreEngine.Errors);
        }

        [Theory]
        [InlineData("Default", false, false, false, null)]
        [InlineData("FromCache", false, false, false, null)]
        [InlineData("FromFile", false, false, false, null)]
        [InlineData("FromMemory", false, false, false, null)]
        [InlineData("FromMemory", true, false, false, null)]
        [InlineData("FromFile", false, true, false, "Failed to load asset file")]
        [InlineData("FromFile", false, false, true, null)]
        [InlineData("FromMemory", false, false, true, null)]
        [InlineData("FromMemory", true, false, true, null)]
        [InlineData("Default", false, false, true, "does not support synchronous loading")]
        public void EachLoadMethodLoadsTheBundle(string method, bool xor, bool badCrc, bool sync, string error)
        {
            // Deps is cleared so that only the ui bundle takes part.
            Write(Builtin, "1.0.0", new string[0], new string[0], Ui with { Method = method, Xor = xor, BadCrc = badCrc, Deps = null });
            Start();

            var box = Load("Views/Box", sync);
            // On an expected error no asset comes back, so box?.name is null.
            Assert.Equal(error == null ? "Box" : null, box?.name);
            if (error == null)
                Assert.Empty(CoreEngine.Errors);
            else
                Assert.Contains(CoreEngine.Errors, e => e.Contains(error));
        }

        [Theory]
        [InlineData("Views/None", "Failed to find asset from asset database: Views/None")]
        [InlineData("Views/Extra", "the client does not contain the index 3 asset package")]
        public void AssetOutsideTheDatabaseOrThePackageGivesNull(string name, string error)
        {
            Write(Builtin, "1.0.0\n2", new string[0], new string[0], Ui with { Deps = null },
                new Pack("extra", "Views/Extra.json", Box, Package: 3));
            Start();

            Assert.Null(Load(name));
            Assert.Contains(CoreEngine.Errors, e => e.Contains(error));
            Assert.Equal(0, LoadedBundles);
        }

        // Slip 8: a preload already loaded as a basic has no handle left to wait on.
        [Fact]
        public void PreloadAlsoListedAsBasicDoesNotStopTheStart()
        {
            // common is listed as both a basic and a preload; the start must still finish with ui
            // and common loaded and no error logged.
            Write(Builtin, "1.0.0", new[] { "common" }, new[] { "common", "ui" }, Ui, Common);
            Start();

            Assert.True(App.IsInitialized);
            Assert.Empty(CoreEngine.Errors);
            Assert.Equal(2, LoadedBundles);
        }
    }
}

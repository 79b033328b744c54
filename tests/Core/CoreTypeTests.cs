/*
 * Unit tests for the core value, mapping, reflection, directory tree, id, handle and snapshot
 * types, run in the shared engine collection with a reset before each test. The small classes at
 * the top are targets shaped for single features, such as a private base field next to a
 * NonSerialized one, struct members reached by a path, or list, dictionary and enum members filled
 * from a map. Each test builds its objects, drives them directly or through a few frames, and
 * checks the resulting state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CoreFoundation;
using CoreFoundation.Helpers;
using CoreFoundation.Utilities;
using CoreFoundation.Variables;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Core
{
    public class MappedSetup : IMappable
    {
        public int count;
        public float ratio = 0.5f;
        [SerializeField] private string label = "none";
        public string Label => label;
        public UFullDataSet Received;
        /// <summary>
        /// Stores the argument so the test can check it is the mapper's own dataSet instance.
        /// </summary>
        public void OnMaped(UFullDataSet fullDataSet) { Received = fullDataSet; }
    }

    public class HiddenBase
    {
        private int hidden;
        public int Hidden { get => hidden; set => hidden = value; }
    }

    public class Sample : HiddenBase
    {
        public int kept;
        /// <summary>
        /// The clone test expects this to come back as 0 while kept and the private base field are
        /// copied.
        /// </summary>
        [NonSerialized] public int skipped;
    }

    public class Placed
    {
        public Vector3 position;
        /// <summary>
        /// One element each, so the data[0] paths in the path test resolve without growing the
        /// array or list.
        /// </summary>
        public Vector3[] points = new Vector3[1];
        public List<Vector3> path = new List<Vector3> { Vector3.zero };
    }

    public enum MapSuit { Club, Heart }

    public class MapTarget
    {
        public List<int> counts;
        public List<string> names;
        public Dictionary<string, int> scores;
        public Dictionary<string, string> labels;
        public MapSuit suit, other;
        /// <summary>
        /// Get-only, so the Total entry in the map cannot be written, yet CreateByMap is still
        /// expected to return true.
        /// </summary>
        public int Total => 3;
    }

    public class SampleAsset : ScriptableObject { }

    public class Waiter : MonoBehaviour
    {
        public bool done;
        public IEnumerator Wait(YieldHandle handle) { yield return handle; done = true; }
    }

    [Collection("Core engine")]
    public class CoreTypeTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with a cleared player
        /// loop and a fresh log.
        /// </summary>
        public CoreTypeTests() { CoreEngine.Reset(); }

        [Fact]
        public void MutableValueKeepsTypedValuesAndRebuildsEnumAfterSerialization()
        {
            // A value set through the untyped Value is read back typed, and a typed setter is read
            // back through Value.
            var rect = new MutableValue(MutableType.Rect) { Value = new Rect(10, 20, 300, 40) };
            Assert.Equal(300, rect.RectValue.width);
            var color = new MutableValue(MutableType.Color) { ColorValue = Color.red };
            Assert.Equal(Color.red, color.Value);

            var mode = new MutableValue(MutableType.Enum) { EnumValue = LoopMode.PingPong };
            // After a JsonUtility round trip Value must again be the LoopMode enum; a boxed int
            // would not equal LoopMode.PingPong.
            var copy = JsonUtility.FromJson<MutableValue>(JsonUtility.ToJson(mode));
            Assert.Equal(LoopMode.PingPong, copy.Value);
        }

        [Fact]
        public void ObjectMapperFillsMembersFromItsFullDataSet()
        {
            var mapper = new ObjectMapper();
            UDataSet raised = null;
            mapper.Maped += (obj, data) => raised = data;
            // Only FromJsonOverwrite runs before Instance is read, and no Map call comes first;
            // the Maped handler captures the data set it is raised with.
            JsonUtility.FromJsonOverwrite("{\"className\":\"Tests.Core.MappedSetup\",\"dataSet\":{\"names\":[\"count\",\"label\",\"ratio\"]," +
                "\"values\":[{\"type\":\"Int\",\"intValue\":3},{\"type\":\"String\",\"stringValue\":\"set\"},{\"type\":\"Int\",\"intValue\":9}]}}", mapper);

            var setup = (MappedSetup)mapper.Instance;
            Assert.Equal(3, setup.count);
            Assert.Equal("set", setup.Label);
            // ratio keeps its default because its value arrives typed Int, and the test expects
            // that value not to land in the float field.
            Assert.Equal(0.5f, setup.ratio);
            Assert.Same(mapper.dataSet, setup.Received);
            Assert.Same(mapper.dataSet, raised);

            // A class name that resolves to no type makes Map return false.
            JsonUtility.FromJsonOverwrite("{\"className\":\"Tests.Core.Missing\"}", mapper = new ObjectMapper());
            Assert.False(mapper.Map());
        }

        [Fact]
        public void ReflectHelperCreatesAndClones()
        {
            // Create handles a ScriptableObject type as well as a plain class found by its full
            // name through GetType.
            Assert.IsType<SampleAsset>(ReflectHelper.Create(typeof(SampleAsset)));
            var sample = (Sample)ReflectHelper.Create(ReflectHelper.GetType("Tests.Core.Sample"));
            sample.kept = 4;
            sample.skipped = 5;
            sample.Hidden = 6;
            // Clone is expected to copy the public field and the private base field but skip the
            // NonSerialized one: 4 and 6 survive, and 5 becomes 0.
            var clone = (Sample)ReflectHelper.Clone(sample);
            Assert.NotSame(sample, clone);
            Assert.Equal(4, clone.kept);
            Assert.Equal(0, clone.skipped);
            Assert.Equal(6, clone.Hidden);

            var go = new GameObject("Original");
            go.AddComponent<Marker>().value = 2;
            // GameObjects clone as well, together with their components and field values: the
            // Marker value 2 carries over.
            var goClone = (GameObject)ReflectHelper.Clone(go);
            Assert.NotSame(go, goClone);
            Assert.Equal(2, goClone.GetComponent<Marker>().value);
        }

        [Fact]
        public void ReflectHelperSetsValuesThroughStructsOnThePath()
        {
            var placed = new Placed();
            // Each path steps through a Vector3, which is a struct, so the changed copy has to be
            // stored back into its owner for the asserts to pass; Array.data[0] indexes an element
            // in the same form as Unity property paths.
            Assert.True(ReflectHelper.SetValueByPath(placed, "position.x", 5f));
            Assert.True(ReflectHelper.SetValueByPath(placed, "points.Array.data[0].y", 6f));
            Assert.True(ReflectHelper.SetValueByPath(placed, "path.Array.data[0].z", 7f));
            Assert.Equal(new Vector3(5, 0, 0), placed.position);
            Assert.Equal(6f, placed.points[0].y);
            Assert.Equal(7f, placed.path[0].z);
        }

        [Fact]
        public void ReflectHelperFillsListsDictionariesAndEnumsFromAMap()
        {
            var target = new MapTarget();
            // Map keys name members. A nested map with keys "0" and "1" fills a list by index,
            // other keys fill a dictionary, and an enum member accepts its number (1) as well as
            // its name ("Heart"), so counts becomes [4, 7].
            Assert.True(ReflectHelper.CreateByMap(target, new Dictionary<string, object>
            {
                ["Total"] = 5,
                ["counts"] = new Dictionary<string, object> { ["0"] = 4, ["1"] = 7 },
                ["names"] = new Dictionary<string, object> { ["0"] = "ace" },
                ["scores"] = new Dictionary<string, object> { ["ace"] = 14 },
                ["labels"] = new Dictionary<string, object> { ["ace"] = "A" },
                ["suit"] = 1,
                ["other"] = "Heart",
            }));
            Assert.Equal(new[] { 4, 7 }, target.counts);
            Assert.Equal(new[] { "ace" }, target.names);
            Assert.Equal(14, target.scores["ace"]);
            Assert.Equal("A", target.labels["ace"]);
            Assert.Equal(MapSuit.Heart, target.suit);
            Assert.Equal(MapSuit.Heart, target.other);
        }

        [Fact]
        public void DirectoryTreeGivesEachFileToTheDeepestFolderAndRemovesNestedOnes()
        {
            string a = Path.Combine(Path.GetTempPath(), "core-tree-" + Guid.NewGuid().ToString("N")), b = Path.Combine(a, "b");
            Directory.CreateDirectory(b);
            string top = Path.Combine(a, "1.txt"), nested = Path.Combine(b, "2.txt");
            File.WriteAllText(top, "");
            File.WriteAllText(nested, "");
            var tree = new DirectoryTree();
            var removed = new List<string>();
            tree.FileRemoved += (node, file) => removed.Add(file);

            // Added alone, the root node owns both files, including the one inside b.
            var rootNode = tree.Add(a);
            Assert.Equal(2, rootNode.FileList.Count);
            // Adding b moves 2.txt to the deeper node, and the root reports the move through
            // FileRemoved.
            var nestedNode = tree.Add(b);
            Assert.Equal(new[] { nested }, nestedNode.FileList);
            Assert.Equal(new[] { top }, rootNode.FileList);
            Assert.Equal(new[] { nested }, removed);

            // Removing b gives its file back to the root, which has two files again; a second
            // Remove of b returns false.
            Assert.True(tree.Remove(b));
            Assert.Equal(2, rootNode.FileList.Count);
            Assert.False(tree.Remove(b));
            Directory.Delete(a, true);
        }

        [Fact]
        public void DirectoryTreeNestsAddedFoldersOnceAndKeepsThemWhenTheirRootGoes()
        {
            string a = Path.Combine(Path.GetTempPath(), "core-tree-" + Guid.NewGuid().ToString("N")), b = Path.Combine(a, "b"), c = Path.Combine(b, "c"), d = Path.Combine(a, "d");
            Directory.CreateDirectory(c);
            Directory.CreateDirectory(d);
            string top = Path.Combine(a, "1.txt"), middle = Path.Combine(b, "2.txt"), deep = Path.Combine(c, "3.txt"), cached = Path.Combine(d, "4.txt");
            foreach (var file in new[] { top, middle, deep, cached })
                File.WriteAllText(file, "");
            var tree = new DirectoryTree();
            var removed = new List<string>();
            tree.FileRemoved += (node, file) => removed.Add(file);

            // Folders are added out of depth order: d with a given file list, then c before b, yet
            // each file still ends up under its deepest added folder.
            var rootNode = tree.Add(a);
            tree.Add(d, new List<string> { cached });
            var deepNode = tree.Add(c);
            var middleNode = tree.Add(b);
            Assert.Equal(new[] { top }, rootNode.FileList);
            Assert.Equal(new[] { middle }, middleNode.FileList);
            Assert.Equal(new[] { deep }, deepNode.FileList);

            removed.Clear();
            // Removing a reports only the top file, because b, c and d stay as nodes with their
            // files; removing b then reports 2.txt, and c outlives both, so Remove(c) still
            // succeeds.
            Assert.True(tree.Remove(a));
            Assert.True(tree.Remove(b));
            Assert.Equal(new[] { top, middle }, removed);
            Assert.True(tree.Remove(c));
            Directory.Delete(a, true);
        }

        [Fact]
        public void UniqueIdSkipsHeldIdsAfterTheCounterWraps()
        {
            var ids = new UniqueId();
            Assert.Equal(1, ids.Generate());
            Assert.Equal(2, ids.Generate());
            Assert.False(ids.Collect(2));

            var current = typeof(UniqueId).GetField("currentId", BindingFlags.NonPublic | BindingFlags.Instance);
            // currentId is set through reflection to force the wrap: from -1 the next ids are 1
            // and 2; set back to 1, the next id is 3 because 2 is held, and Collect(2) then
            // succeeds exactly once.
            current.SetValue(ids, -1);
            Assert.Equal(1, ids.Generate());
            Assert.Equal(2, ids.Generate());
            current.SetValue(ids, 1);
            Assert.Equal(3, ids.Generate());
            Assert.True(ids.Collect(2));
            Assert.False(ids.Collect(2));
        }

        [Theory]
        [InlineData(Whether.Mode.And, true, "SF", false)]
        [InlineData(Whether.Mode.And, true, "SS", true)]
        [InlineData(Whether.Mode.Or, false, "FS", true)]
        [InlineData(Whether.Mode.Or, false, "FF", false)]
        [InlineData(Whether.Mode.Override, true, "SF", false)]
        [InlineData(Whether.Mode.Override, false, "FS", true)]
        public void WhetherCombinesOutcomesByMode(Whether.Mode mode, bool start, string outcomes, bool expected)
        {
            // In these cases And ends false once any outcome fails, Or ends true once any
            // succeeds, and Override takes the last outcome whatever the start value.
            var whether = new Whether(mode, start);
            foreach (char c in outcomes)
            {
                if (c == 'S') whether.Succeed();
                else whether.Failed();
            }
            Assert.Equal(expected, whether.Value);
        }

        [Fact]
        public void ScalableFloatFollowsItsCurveUntilSetThroughIValue()
        {
            var value = new ScalableFloat();
            // With min 2, max 10 and a linear curve from 0 to 1, GetValue(0.5) gives 2 + 0.5 * (10
            // - 2) = 6, and GetValue(1) gives 10.
            JsonUtility.FromJsonOverwrite("{\"type\":\"Curve\",\"min\":2,\"max\":10,\"curve1\":{\"keys\":[{\"time\":0,\"value\":0},{\"time\":1,\"value\":1}]}}", value);
            Assert.Equal(6f, value.GetValue(0.5f));
            Assert.Equal(10f, value.GetValue(1f));

            ((IValue)value).Value = 3f;
            // After the plain set through IValue, GetValue ignores its time argument and returns
            // 3, and the typed interface reads the same 3.
            Assert.Equal(3f, value.GetValue(0.9f));
            Assert.Equal(3f, ((IValue<float>)value).Value);
        }

        [Theory]
        [InlineData("Clamp", 1.25f, 1f)]
        [InlineData("Loop", 1.25f, 0.25f)]
        [InlineData("PingPong", 1.25f, 0.75f)]
        [InlineData("PingPong", 0.5f, 0.5f)]
        public void ScalableColorSamplesItsGradientByLoopMode(string mode, float time, float gray)
        {
            var value = new ScalableColor();
            // A black-to-white gradient makes r equal to the sampled time: Clamp turns 1.25 into
            // 1, Loop wraps it to 0.25, PingPong reflects it to 2 - 1.25 = 0.75, and a time inside
            // 0..1 is unchanged.
            JsonUtility.FromJsonOverwrite("{\"type\":\"Gradient\",\"mode\":\"" + mode + "\",\"gradient1\":{\"colorKeys\":[" +
                "{\"color\":{\"r\":0,\"g\":0,\"b\":0,\"a\":1},\"time\":0},{\"color\":{\"r\":1,\"g\":1,\"b\":1,\"a\":1},\"time\":1}]}}", value);
            Assert.Equal(gray, value.GetValue(time).r, 3);

            ((IValue<Color>)value).Value = Color.red;
            // Once set through IValue<Color>, the gradient is no longer sampled: red comes back at
            // any time.
            Assert.Equal(Color.red, value.GetValue(time));
            Assert.Equal(Color.red, ((IValue)value).Value);
        }

        [Fact]
        public void YieldHandleCompletesAfterItsDependenciesAndResumesWaiters()
        {
            var child = new ProgressHandle(0.5f);
            var handle = new DefaultHandle();
            var chained = new DefaultHandle();
            int calls = 0;
            handle.Depend(child);
            handle.Listen(h => calls++);
            handle.Listen(chained);
            // The child's 0.5 progress shows through the parent before anything has completed.
            Assert.Equal(0.5f, handle.Progress);

            var waiter = new GameObject("Waiter").AddComponent<Waiter>();
            waiter.StartCoroutine(waiter.Wait(handle));
            // This Complete is ignored while the child is pending: after two frames neither the
            // handle nor the waiting coroutine has finished.
            handle.Complete();
            CoreEngine.Frames(2);
            Assert.False(handle.IsCompleted || waiter.done);

            // Once the child completes, a second Complete finishes the handle and completes
            // chained; within two frames the waiter resumes, and the listener has run exactly
            // once.
            child.Complete();
            handle.Complete();
            CoreEngine.Frames(2);
            Assert.True(handle.IsCompleted && chained.IsCompleted && waiter.done);
            Assert.Equal(1, calls);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UObjectAgentFindsTheChildByPath(bool underParent)
        {
            var root = new GameObject("Root");
            var child = new GameObject("Child");
            child.transform.SetParent(root.transform);
            var leaf = new GameObject("Leaf");
            leaf.transform.SetParent(child.transform);

            var parent = new NValue { Type = MutableType.Object, ObjectValue = underParent ? root.transform : null };
            var path = new NValue { Type = MutableType.String, StringValue = underParent ? "Child/Leaf" : "Root/Child/Leaf" };
            var agent = new UObjectAgent(new UOAChildFinder(), parent, path);
            // With a parent Transform the path is relative to it and the agent returns the Leaf
            // Transform; with no parent the full path from the root is used and the GameObject
            // itself is returned.
            Assert.Same(underParent ? (Object)leaf.transform : leaf, agent.Object);
        }

        [Fact]
        public void UObjectSnapshotRestoresAGameObjectAndItsComponents()
        {
            var go = new GameObject("Snap");
            var marker = go.AddComponent<Marker>();
            marker.value = 1;
            go.transform.localPosition = new Vector3(1, 2, 3);
            var snapshot = new UObjectSnapshot();
            // Store captures the component field, the enabled flag and the local position, and
            // Restore brings all three back after they have been changed.
            snapshot.Store(go);

            marker.value = 9;
            marker.enabled = false;
            go.transform.localPosition = Vector3.zero;
            snapshot.Restore();
            Assert.Equal(1, marker.value);
            Assert.True(marker.enabled);
            Assert.Equal(new Vector3(1, 2, 3), go.transform.localPosition);
        }
    }
}

/*
 * Models watched folders as a tree in which each file path is listed on the deepest node whose
 * folder contains it. A node scans its folder recursively, then takes each found file out of its
 * ancestors' lists, so ancestors keep only files no child claims. Attaching and detaching nodes
 * moves files and children between levels, and each move raises the node's events and then the
 * owning DirectoryTree's.
 */
using CoreFoundation.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CoreFoundation
{

    /// <summary>
    /// Case-insensitive string comparer, used by Refresh when diffing file lists.
    /// </summary>
    public class IgnoreCaseComparer : IEqualityComparer<string>
    {
        public static IgnoreCaseComparer Default = new IgnoreCaseComparer();

        public bool Equals(string x, string y)
        {
            return StringHelper.IEquals(x, y);
        }

        public int GetHashCode(string obj)
        {
            return StringHelper.LowerHashCode(obj);
        }
    }

    public class DirectoryNode
    {
        public string Name
        {
            get { return this.name; }
        }

        public List<string> FileList
        {
            get { return this.fileList; }
        }

        public event System.Action<DirectoryNode, string> FileAdded;
        public event System.Action<DirectoryNode, string> FileRemoved;

        private string name = string.Empty;
        private DirectoryNode parent = null;
        private DirectoryTree tree = null;
        private List<string> fileList = new List<string>();
        /// <summary>
        /// Nested folder nodes; the Add methods only accept folders inside this one.
        /// </summary>
        protected List<DirectoryNode> children = new List<DirectoryNode>();

        private DirectoryNode(DirectoryTree tree, DirectoryNode parent, string name)
        {
            this.tree = tree;
            this.parent = parent;
            this.name = name;
        }

        /// <summary>
        /// Without a cache list the folder is scanned on disk and each file raises an added event;
        /// with one, the list is copied and no added event fires for the new node. Either way
        /// ancestors drop these files, raising removed events.
        /// </summary>
        internal static DirectoryNode MakeNode(DirectoryTree tree, DirectoryNode parent, string name, List<string> cacheFileList)
        {
            var node = new DirectoryNode(tree, parent, name);
            if (cacheFileList == null)
            {
                node.CollectFileList(true);
            }
            else
            {
                node.fileList.AddRange(cacheFileList);
                for (int i = 0; i < cacheFileList.Count && parent != null; i++)
                    parent.TakeFile(cacheFileList[i], true);
            }
            return node;
        }

        /// <summary>
        /// Prefix test up to a folder boundary: "a/bc" is not inside "a/b".
        /// </summary>
        private bool Holds(string path)
        {
            return StringHelper.IStartsWith(IOHelper.AdjustPath(path) + "/", IOHelper.AdjustPath(this.name).TrimEnd('/') + "/");
        }

        /// <summary>
        /// Returns null for an empty name or a folder outside this one. Children are tried first so
        /// the node lands as deep as possible. Example: node "a" with child "a/b/c"; Add("a/b")
        /// finds no child holding it, creates "a/b" here and moves "a/b/c" under it.
        /// </summary>
        public DirectoryNode Add(string name, List<string> cacheFileList)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            if (!Holds(name))
                return null;

            DirectoryNode node = null;
            for (int i = 0; i < children.Count; i++)
            {
                node = children[i].Add(name, cacheFileList);
                if (node != null)
                    return node;
            }

            node = MakeNode(this.tree, this, name, cacheFileList);
            // Children lying inside the new folder move under it; backwards because node.Add takes
            // them off this list.
            for (int i = children.Count - 1; i >= 0; i--)
                node.Add(children[i]);
            this.children.Add(node);

            return node;
        }

        /// <summary>
        /// Returns the node once attached, or null when it is this node or lies outside this
        /// folder. The node's files are then removed from this node or the nearest ancestor listing
        /// them, so no file is listed twice.
        /// </summary>
        public DirectoryNode Add(DirectoryNode node)
        {
            if (node == this)
                return null;

            if (!Holds(node.name))
                return null;

            DirectoryNode added = null;
            for (int i = 0; i < children.Count; i++)
            {
                added = children[i].Add(node);
                if (added != null)
                    return added;
            }

            if (node.parent != null)
                node.parent.children.Remove(node);
            node.parent = this;
            children.Add(node);

            for (int i = 0; i < node.fileList.Count; i++)
            {
                var file = node.fileList[i];
                TakeFile(file, true);
            }

            return node;
        }

        /// <summary>
        /// Direct children are matched first, then each subtree; a match detaches by Break.
        /// </summary>
        public bool Remove(string name)
        {
            for (int i = 0; i < children.Count; i++)
            {
                var node = children[i];
                if (StringHelper.IEquals(node.name, name))
                {
                    node.Break();
                    return true;
                }
            }

            for (int i = 0; i < children.Count; i++)
            {
                var node = children[i];
                if (node.Remove(name))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The rescan raises no events. Children refresh before the diff so files they reclaim from
        /// this list are not reported as added here; only the net case-insensitive difference
        /// raises events.
        /// </summary>
        public void Refresh()
        {
            List<string> oldFiles = new List<string>();
            oldFiles.AddRange(fileList);
            fileList.Clear();
            CollectFileList(false);

            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                child.Refresh();
            }

            var addedFiles = fileList.Except(oldFiles, IgnoreCaseComparer.Default).ToList();
            var removedFiles = oldFiles.Except(fileList, IgnoreCaseComparer.Default).ToList();

            for (int i = 0; i < addedFiles.Count; i++)
                TouchFileAdded(addedFiles[i]);

            for (int i = 0; i < removedFiles.Count; i++)
                TouchFileRemoved(removedFiles[i]);
        }

        /// <summary>
        /// Detaches this node: its files and children go back to the parent, which raises added
        /// events for the files. A root leaves the tree: its files are reported removed and its
        /// children become roots.
        /// </summary>
        public void Break()
        {
            if (parent == null)
            {
                if (!tree.children.Remove(this))
                    return;
                for (int i = 0; i < fileList.Count; i++)
                    TouchFileRemoved(fileList[i]);
                for (int i = 0; i < children.Count; i++)
                {
                    children[i].parent = null;
                    tree.children.Add(children[i]);
                }
                children.Clear();
                return;
            }

            for (int i = 0; i < fileList.Count; i++)
            {
                var file = fileList[i];
                parent.GiveFile(file);
            }

            this.parent.children.Remove(this);

            // Backwards because parent.Add takes each child off this list.
            for (int i = children.Count - 1; i >= 0; i--)
            {
                var child = children[i];
                parent.Add(child);
            }

            this.parent = null;
        }

        /// <summary>
        /// Recursive scan, resolved against the working directory when the name is relative; hidden
        /// and .meta files are skipped.
        /// </summary>
        private void CollectFileList(bool hasEvent)
        {
            DirectoryInfo directory = new DirectoryInfo(name);
            FileInfo[] files = directory.GetFiles("*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                var fileInfo = files[i];
                // ignore the hidden file
                if ((fileInfo.Attributes & FileAttributes.Hidden) != 0)
                    continue;

                // ignore the meta file
                if (StringHelper.IEndsWith(fileInfo.Name, ".meta"))
                    continue;

                string file = IOHelper.AdjustPath(fileInfo.FullName);

                fileList.Add(file);

                if (parent != null)
                    parent.TakeFile(file, hasEvent);

                if (hasEvent)
                    TouchFileAdded(file);
            }
        }

        /// <summary>
        /// Removes the file from this list, else from the first ancestor that has it, matching case
        /// exactly. Returns false if no list on the path had it.
        /// </summary>
        private bool TakeFile(string file, bool hasEvent)
        {
            if (fileList.Remove(file))
            {
                if (hasEvent)
                    TouchFileRemoved(file);
                return true;
            }

            if (this.parent != null)
                return parent.TakeFile(file, hasEvent);
            return false;
        }

        /// <summary>
        /// Adds only missing files, so none is duplicated or reported twice.
        /// </summary>
        private void GiveFile(string file)
        {
            if (!fileList.Contains(file))
            {
                fileList.Add(file);
                TouchFileAdded(file);
            }
        }

        /// <summary>
        /// Node handlers hear additions before tree handlers; for removals the tree hears first.
        /// </summary>
        private void TouchFileAdded(string file)
        {
            if (this.FileAdded != null)
                this.FileAdded(this, file);
            tree.TouchFileAdded(this, file);
        }

        private void TouchFileRemoved(string file)
        {
            tree.TouchFileRemoved(this, file);
            if (this.FileRemoved != null)
                this.FileRemoved(this, file);
        }
    }
}

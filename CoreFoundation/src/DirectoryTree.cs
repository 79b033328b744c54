/*
 * Holds the root folder nodes and relays every file event raised in them. Add puts a folder under
 * the deepest node containing it, or makes it a new root that adopts roots lying inside it; Remove
 * and Refresh route to the roots.
 */
using CoreFoundation.Helpers;
using System;
using System.Collections.Generic;

namespace CoreFoundation
{
    public class DirectoryTree
    {
        public event System.Action<DirectoryNode, string> FileAdded;
        public event System.Action<DirectoryNode, string> FileRemoved;

        /// <summary>
        /// Root nodes; DirectoryNode.Break edits this list directly when a root detaches.
        /// </summary>
        internal List<DirectoryNode> children = new List<DirectoryNode>();

        public DirectoryNode Add(string name)
        {
            return Add(name, null);
        }

        public DirectoryNode Add(string name, List<string> cacheFileList)
        {
            DirectoryNode node = null;
            for (int i = 0; i < children.Count; i++)
            {
                node = children[i].Add(name, cacheFileList);
                if (node != null)
                    return node;
            }

            node = DirectoryNode.MakeNode(this, null, name, cacheFileList);

            // Add returns the child itself only when it moved under the new root; roots have no
            // parent list, so the tree removes it here and steps i back.
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                if (node.Add(child) != child)
                    continue;
                children.Remove(child);
                i--;
            }
            children.Add(node);

            return node;
        }

        /// <summary>
        /// Only roots whose name starts the path, ignoring case, are searched; an exact match
        /// detaches that root, otherwise its subtree is searched.
        /// </summary>
        public bool Remove(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                if (!StringHelper.IStartsWith(name, child.Name))
                    continue;

                if (StringHelper.IEquals(child.Name, name))
                {
                    child.Break();
                    return true;
                }

                if (child.Remove(name))
                    return true;
            }

            return false;
        }

        public void Refresh()
        {
            for (int i = 0; i < children.Count; i++)
            {
                var node = children[i];
                node.Refresh();
            }
        }

        internal void TouchFileAdded(DirectoryNode node, string file)
        {
            if (this.FileAdded != null)
                this.FileAdded(node, file);
        }

        internal void TouchFileRemoved(DirectoryNode node, string file)
        {
            if (this.FileRemoved != null)
                this.FileRemoved(node, file);
        }
    }
}

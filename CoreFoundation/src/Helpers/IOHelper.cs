using System.IO;
using UnityEngine;

namespace CoreFoundation.Helpers {
    /// <summary>
    /// Path helpers and the two asset roots: built-in (shipped with the player) and external
    /// (downloaded into the persistent data folder).
    /// </summary>
    public static class IOHelper {
        /// <summary>
        /// Stable across runs and platforms (asset and bundle ids are stored in files): separators and
        /// case do not matter.
        /// </summary>
        public static int PathHashCode(string path) {
            path = AdjustPath(path).ToLowerInvariant();
            int hash = 0;
            for (int i = 0; i < path.Length; ++i) {
                hash = unchecked(hash * 31 + path[i]);
            }
            return hash;
        }

        public static string GetFileNameWithoutExt(string path) {
            return Path.GetFileNameWithoutExtension(path);
        }

        public static string GetPathWithoutExt(string path) {
            return Path.ChangeExtension(path, null);
        }

        /// <summary>
        /// Uses '/' as the only separator.
        /// </summary>
        public static string AdjustPath(string path) {
            return path.Replace('\\', '/');
        }

        public static string BuiltinPath(string relativePath) {
            return AdjustPath(Path.Combine(Application.streamingAssetsPath, relativePath));
        }

        public static string BuiltinUrl(string relativePath) {
            return "file://" + BuiltinPath(relativePath);
        }

        public static string ExternalPath(string relativePath) {
            return AdjustPath(Path.Combine(Application.persistentDataPath, relativePath));
        }

        public static string ExternalUrl(string relativePath) {
            return "file://" + ExternalPath(relativePath);
        }

        public static string ReadAllText(string path) {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public static byte[] ReadAllBytes(string path) {
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}

using UnityEngine;

namespace CoreFoundation.Helpers {
    /// <summary>
    /// Engine object helpers for cloning, destroying, finding and keeping objects.
    /// </summary>
    public static class UObjectHelper {
        public static Object[] Clone(Object source, int count) {
            var result = new Object[count];
            for (int i = 0; i < count; ++i) {
                result[i] = Object.Instantiate(source);
            }
            return result;
        }

        /// <summary>
        /// A component goes with its whole GameObject, as its clones were made from the GameObject.
        /// </summary>
        public static void Destroy(Object obj) {
            var component = obj as Component;
            Object.Destroy(component != null ? component.gameObject : obj);
        }

        /// <summary>
        /// Null when no object lies at the '/'-separated path below root.
        /// </summary>
        public static Transform FindByPath(Transform root, string path) {
            return root.Find(path);
        }

        /// <summary>
        /// Keeps the object alive across scene loads.
        /// </summary>
        public static void Persist(GameObject go) {
            Object.DontDestroyOnLoad(go);
        }

        /// <summary>
        /// Resets the local position, rotation and scale.
        /// </summary>
        public static void Normalize(Transform transform) {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
    }
}

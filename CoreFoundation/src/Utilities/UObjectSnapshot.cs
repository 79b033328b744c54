/*
 * UObjectSnapshot records the current values of public members on a Unity object, and on a
 * GameObject also on its components, then writes those values back on Restore. Store picks
 * properties that are readable, writable, not obsolete and of an included type, plus public
 * instance fields. It skips components whose type matches an excluded type. Restore sets each
 * recorded member again through reflection. Only the latest Store is kept. MecanimEventManager is
 * a separate static registry mapping each Animator to a list of IMecanimEventListener objects.
 */
using System; 
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CoreFoundation.Utilities {

    public class UObjectSnapshot {
        struct Record {
            public UnityEngine.Object target;
            public MemberInfo member;
            public object value;

            public Record(UnityEngine.Object target, MemberInfo member, object value) {
                this.target = target;
                this.member = member;
                this.value = value;
            }
        }

        /// <summary>
        /// A property qualifies when Helpers.ReflectHelper.IsAssignableTo accepts its type against
        /// one of these; the UnityEngine.Object entry lets object references be captured.
        /// </summary>
        static readonly Type[] defaultIncludeMemberTypes = new Type[] {
            typeof(float), typeof(int), typeof(bool),
            typeof(Vector2), typeof(Vector3), typeof(Vector4), typeof(Quaternion), typeof(Color),
            typeof(UnityEngine.Object),
        };

        /// <summary>
        /// Components matched against these are left out of a snapshot entirely, together with all
        /// their members.
        /// </summary>
        static readonly Type[] defaultExcludeComponentTypes = new Type[] {
            typeof(Camera), typeof(Animator), typeof(Animation), typeof(MeshFilter), typeof(Renderer), typeof(Material), typeof(Rigidbody)
        };

        List<Record> recordList = new List<Record>();
        Type[] includeMemberTypes = null;
        Type[] excludeComponentTypes = null;

        public Type[] IncludeMemberTypes { get { return includeMemberTypes; } set { includeMemberTypes = value; } }

        public Type[] ExcludeComponentTypes { get { return excludeComponentTypes; } set { excludeComponentTypes = value; } }

        public UObjectSnapshot() {
            includeMemberTypes = defaultIncludeMemberTypes;
            excludeComponentTypes = defaultExcludeComponentTypes;
        }

        /// <summary>
        /// With mergeDefault, the given types are appended to the defaults and duplicates are
        /// skipped. For example, passing {typeof(string)} for includes yields the nine defaults
        /// plus string, and a null array keeps the defaults. Without mergeDefault, the arrays are
        /// used exactly as passed.
        /// </summary>
        public UObjectSnapshot(Type[] includeMemberTypes, Type[] excludeComponentTypes, bool mergeDefault) {
            if (!mergeDefault) {
                this.includeMemberTypes = includeMemberTypes;
                this.excludeComponentTypes = excludeComponentTypes;
                return;
            }
            this.includeMemberTypes = defaultIncludeMemberTypes;
            this.excludeComponentTypes = defaultExcludeComponentTypes;
            if (includeMemberTypes != null) {
                List<Type> list = new List<Type>();
                list.AddRange(this.includeMemberTypes);
                for (int i = 0; i < includeMemberTypes.Length; ++i) {
                    if (!list.Contains(includeMemberTypes[i])) {
                        list.Add(includeMemberTypes[i]);
                    }
                }
                this.includeMemberTypes = list.ToArray();
            }
            if (excludeComponentTypes != null) {
                List<Type> list = new List<Type>();
                list.AddRange(this.excludeComponentTypes);
                for (int i = 0; i < excludeComponentTypes.Length; ++i) {
                    if (!list.Contains(excludeComponentTypes[i])) {
                        list.Add(excludeComponentTypes[i]);
                    }
                }
                this.excludeComponentTypes = list.ToArray();
            }
        }

        public void Store(UnityEngine.Object target, bool includeChildren = false) {
            if (target == null) {
                return;
            }
            // Each call replaces the previous snapshot, so one instance holds one snapshot at a
            // time; a null target returns early and leaves the old one intact.
            recordList.Clear();
            var list = new List<UnityEngine.Object>();
            list.Add(target);
            GameObject go = target as GameObject;
            if (go != null) {
                Component[] components = null;
                if (includeChildren) {
                    // Passing true to GetComponentsInChildren also collects components on inactive
                    // children.
                    components = go.GetComponentsInChildren<Component>(true);
                }
                else {
                    components = go.GetComponents<Component>();
                }
                for (int i = 0; i < components.Length; ++i) {
                    Component component = components[i];
                    // A component slot can be null, for example when its script is missing, so
                    // such slots are skipped.
                    if (component == null) {
                        continue;
                    }
                    var type = component.GetType();
                    if (IsExcludeComponentType(type)) {
                        continue;
                    }
                    list.Add(component);
                }
            }

            for (int k = 0; k < list.Count; ++k) {
                UnityEngine.Object obj = list[k];
                var properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                for (int n = 0; n < properties.Length; ++n) {
                    PropertyInfo pi = properties[n];
                    // Properties carrying ObsoleteAttribute are not recorded.
                    object[] attrs = pi.GetCustomAttributes(typeof(ObsoleteAttribute), true);
                    if (attrs != null && attrs.Length > 0) {
                        continue;
                    }
                    if (!pi.CanRead || !pi.CanWrite || !IsIncludeMemberType(pi.PropertyType)) {
                        continue;
                    }
                    // A getter that throws simply leaves that property out of the snapshot.
                    try {
                        // Values are stored as returned: a struct such as Vector3 is boxed as a
                        // copy, while a UnityEngine.Object is kept as a reference. Restore
                        // therefore puts the same reference back, not that object's earlier state.
                        object value = pi.GetGetMethod().Invoke(obj, null);
                        recordList.Add(new Record(obj, pi, value));
                    }
                    catch {
                    }
                }
                var fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                for (int n = 0; n < fields.Length; ++n) {
                    FieldInfo fi = fields[n];
                    object value = fi.GetValue(obj);
                    recordList.Add(new Record(obj, fi, value));
                }
            }
        }

        public void Restore() {
            for (int i = 0; i < recordList.Count; ++i) {
                Record record = recordList[i];
                // Unity's overloaded null check treats destroyed objects as null, so records on
                // them are skipped.
                if (record.target == null || record.member == null) {
                    continue;
                }
                // A failure on one member is logged, and the remaining records are still restored.
                try {
                    if (record.member.MemberType == MemberTypes.Property) {
                        PropertyInfo pi = record.member as PropertyInfo;
                        pi.GetSetMethod().Invoke(record.target, new object[] { record.value });
                    }
                    else if (record.member.MemberType == MemberTypes.Field) {
                        FieldInfo fi = record.member as FieldInfo;
                        fi.SetValue(record.target, record.value);
                    }
                    else {
                        Debug.LogWarning("Can not support record member type: " + record.member.MemberType.ToString());
                    }
                }
                catch (Exception e) {
                    Debug.LogWarning(e.ToString());
                }
            }
        }

        bool IsExcludeComponentType(Type type) {
            for (int i = 0; i < excludeComponentTypes.Length; ++i) {
                Type excludeType = excludeComponentTypes[i];
                if (Helpers.ReflectHelper.IsAssignableTo(type, excludeType)) {
                    return true;
                }
            }
            return false;
        }

        bool IsIncludeMemberType(Type type) {
            for (int i = 0; i < includeMemberTypes.Length; ++i) {
                Type includeType = includeMemberTypes[i];
                if (Helpers.ReflectHelper.IsAssignableTo(type, includeType)) {
                    return true;
                }
            }
            return false;
        }
    }

    public static class MecanimEventManager {
        private static Dictionary<Animator, List<IMecanimEventListener>> listenerMap = new Dictionary<Animator, List<IMecanimEventListener>>();

        /// <summary>
        /// Returns the registry's own list, not a copy, so a caller's changes affect later lookups.
        /// The result is null when the animator is null or has never had a listener.
        /// </summary>
        public static List<IMecanimEventListener> GetListeners(Animator animator) {
            if (animator == null) {
                return null;
            }
            List<IMecanimEventListener> listeners = null;
            listenerMap.TryGetValue(animator, out listeners);
            return listeners;
        }

        /// <summary>
        /// A listener is added to an animator's list only once; the list is created on first use.
        /// </summary>
        public static void AddListener(Animator animator, IMecanimEventListener listener) {
            if (animator == null) {
                return;
            }
            List<IMecanimEventListener> listeners = null;
            if (!listenerMap.TryGetValue(animator, out listeners)) {
                listeners = new List<IMecanimEventListener>();
                listenerMap.Add(animator, listeners);
            }
            if (!listeners.Contains(listener)) {
                listeners.Add(listener);
            }
        }

        /// <summary>
        /// Removing the last listener leaves an empty list in the map, so GetListeners then returns
        /// an empty list rather than null.
        /// </summary>
        public static void RemoveListener(Animator animator, IMecanimEventListener listener) {
            if (animator == null) {
                return;
            }
            List<IMecanimEventListener> listeners = null;
            if (listenerMap.TryGetValue(animator, out listeners)) {
                listeners.Remove(listener);
            }
        }
    }
}

/*
 * Serializable recipe for building an object by reflection from a class name and a data set of
 * saved member values. Map resolves the class. It reuses or adds the class as a component on a
 * given GameObject when it derives from Component, and otherwise constructs it with Activator.
 * MapDatas then fills the object's fields and properties from the data set, notifying the object
 * through IMappable and listeners through Maped. GetSerializedMembers decides which members take
 * part, and Instance maps lazily on first read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CoreFoundation.Helpers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CoreFoundation
{
    /// <summary>
    /// 对象映射封装
    /// </summary>
    [Serializable]
    public class ObjectMapper
    {
        /// <summary>
        /// 被映射的对象
        /// </summary>
        public object Instance
        {
            get
            {
                // Lazy mapping passes no GameObject, so a Component class fails here and Instance
                // stays null; isMapped is set only on success, so a failing map is retried and
                // logged on every read.
                if (!isMapped)
                {
                    Map();
                }

                return instance;
            }
        }

        /// <summary>
        /// 映射类名
        /// </summary>
        public string ClassName
        {
            get { return className; }
        }

        /// <summary>
        /// 映射数据
        /// </summary>
        public event Action<object, UDataSet> Maped;

        [SerializeField] private string className = string.Empty;
        /// <summary>
        /// Member values keyed by member name, read by MapDatas.
        /// </summary>
        [SerializeField] public UFullDataSet dataSet = new UFullDataSet();

        /// <summary>
        /// Member types left out of mapping, compared by exact type: Enum, Enum[] and
        /// List&lt;Enum&gt;, not concrete enum types.
        /// </summary>
        private static List<Type> ignoreTypes;
        private object instance = null;
        private bool isMapped = false;

        static ObjectMapper()
        {
            var types = new List<Type>();
            types.Add(typeof(Enum));
            types.Add(typeof(Enum[]));
            types.Add(typeof(List<Enum>));
            ignoreTypes = types;
        }

        /// <summary>
        /// 映射对象
        /// </summary>
        public bool Map()
        {
            return Map(null);
        }

        /// <summary>
        /// 映射对象
        /// </summary>
        public bool Map(GameObject go)
        {
            // Each successful call replaces instance and refills it, which for non-component
            // classes means a new object each time.
            if (string.IsNullOrEmpty(className))
            {
                Debug.LogError("The mappable class name is empty.", go);
                return false;
            }

            var type = ReflectHelper.GetType(className);
            if (type == null)
            {
                Debug.LogError("The mappable class type can not be founded: " + className, go);
                return false;
            }

            if (type.IsSubclassOf(typeof(Component)))
            {
                if (go == null)
                {
                    Debug.LogError("The gameObject of mappable component is null.");
                    return false;
                }

                // An existing component of the type is reused before one is added, so repeated
                // maps on the same GameObject fill the same component.
                instance = go.GetComponent(type);
                if (instance == null)
                {
                    instance = go.AddComponent(type);
                }
            }
            else
                instance = Activator.CreateInstance(type);

            if (instance == null)
            {
                Debug.LogError("Failed to create an instance: " + className);
                return false;
            }

            // Member data is written, and the callbacks raised, before isMapped is set.
            MapDatas();
            isMapped = true;
            return true;
        }

        /// <summary>
        /// 获取类型序列化成员
        /// </summary>
        public static void GetSerializedMembers(Type type, List<MemberInfo> memberInfos)
        {
            // The caller's list is cleared and refilled, so one list can be reused across calls.
            memberInfos.Clear();
            var tempType = type;
            while (tempType != null)
            {
                var members = tempType.GetMembers(BindingFlags.Instance | BindingFlags.Public |
                                                  BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                // Inserting each level at the front puts base-class members first: for C deriving
                // from B deriving from A, the order is A's, then B's, then C's members.
                memberInfos.InsertRange(0, members);
                tempType = tempType.BaseType;
            }

            // Filters in place; each RemoveAt is followed by i-- so the element that shifted into
            // slot i is checked next.
            for (var i = 0; i < memberInfos.Count; ++i)
            {
                var memberInfo = memberInfos[i];
                switch (memberInfo)
                {
                    case MethodInfo _:
                        memberInfos.RemoveAt(i);
                        i--;
                        continue;

                    case FieldInfo _:
                    case PropertyInfo _:
                        break;

                    default:
                        memberInfos.RemoveAt(i);
                        i--;
                        continue;
                }

                var notSerializedAttribute = ReflectHelper.GetAttribute<NonSerializedAttribute>(memberInfo);
                if (notSerializedAttribute != null)
                {
                    memberInfos.RemoveAt(i);
                    i--;
                    continue;
                }

                if (memberInfo is FieldInfo fieldInfo)
                {
                    // Exact type check only, so a field of a concrete enum type is kept.
                    if (ignoreTypes.Contains(fieldInfo.FieldType))
                    {
                        memberInfos.RemoveAt(i);
                        i--;
                        continue;
                    }

                    // Non-public fields take part only with SerializeField, following Unity's own
                    // field rule.
                    if (!fieldInfo.IsPublic)
                    {
                        var serializeField = ReflectHelper.GetAttribute<SerializeField>(memberInfo);
                        if (serializeField == null)
                        {
                            memberInfos.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }
                }
                else if (memberInfo is PropertyInfo propertyInfo)
                {
                    if (ignoreTypes.Contains(propertyInfo.PropertyType))
                    {
                        memberInfos.RemoveAt(i);
                        i--;
                        continue;
                    }

                    // Properties need a setter, and GetSetMethod() without arguments returns only
                    // a public one, so properties with non-public setters are dropped too.
                    if (!propertyInfo.CanWrite)
                    {
                        memberInfos.RemoveAt(i);
                        i--;
                        continue;
                    }

                    var setMethod = propertyInfo.GetSetMethod();
                    if (setMethod == null)
                    {
                        memberInfos.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        private void MapDatas()
        {
            if (instance == null)
                return;

            var type = instance.GetType();
            var members = new List<MemberInfo>();
            GetSerializedMembers(type, members);
            for (var index = 0; index < members.Count; index++)
            {
                var memberInfo = members[index];
                // A member is assigned only when the data set reports a result for that name and
                // type; the others keep what the constructor or an earlier map gave them.
                if (memberInfo is FieldInfo)
                {
                    var fieldInfo = memberInfo as FieldInfo;
                    var result = dataSet.GetData(fieldInfo.Name, fieldInfo.FieldType);
                    if (result.Result)
                    {
                        fieldInfo.SetValue(instance, result.Value);
                    }
                }
                else if (memberInfo is PropertyInfo)
                {
                    var propertyInfo = memberInfo as PropertyInfo;
                    var result = dataSet.GetData(propertyInfo.Name, propertyInfo.PropertyType);
                    if (result.Result)
                    {
                        propertyInfo.SetValue(instance, result.Value, null);
                    }
                }
            }

            // Raised after all members are set, then the Maped event follows; both receive the
            // same data set.
            if (instance is IMappable mappable)
            {
                mappable.OnMaped(dataSet);
            }

            Maped?.Invoke(instance, dataSet);
        }
    }
}

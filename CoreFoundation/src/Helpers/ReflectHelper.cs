/*
 * Keeps a static cache of every type in the assemblies loaded into the current AppDomain, keyed by
 * full type name. It is built when the class is first used and rebuilt by RefreshTypes. The name
 * lookups and the subtype search read only this cache. The path helpers walk dotted field paths
 * such as "items[2].name" through a type or a live object. At each step they step into arrays and
 * List<T> by bracketed index and look up fields on the current type and its base types. The
 * creation, clone and map-filling helpers build objects, sending ScriptableObject through Unity's
 * own factory. CreateByMapImpl and GetMemberValue call each other to fill nested objects from
 * string-keyed dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CoreFoundation.Helpers {
    public static class ReflectHelper {
        /// <summary>
        /// The dictionaries are created before RefreshTypes runs because RefreshTypes starts by
        /// clearing them. The cache is therefore full before any other member of the class can run.
        /// </summary>
        static ReflectHelper() {
            typeMap = new Dictionary<string, TypeData>();
            assemblyMap = new Dictionary<string, Assembly>();

            RefreshTypes();
        }

        /// <summary>
        /// Pairs a cached type with the assembly it was read from, so GetAssembly can answer with a
        /// single dictionary lookup.
        /// </summary>
        class TypeData {
            public Type type;
            public Assembly assembly;
        }

        /// <summary>
        /// Keyed by Type.FullName, for example "CoreFoundation.Helpers.ReflectHelper", with "+"
        /// between a nested type and its outer type. When two assemblies define the same full name,
        /// the one enumerated first keeps the key.
        /// </summary>
        static Dictionary<string, TypeData> typeMap;
        /// <summary>
        /// Keyed by simple assembly name. In this class it is only read to detect a second assembly
        /// that has a name already seen.
        /// </summary>
        static Dictionary<string, Assembly> assemblyMap;

        /// <summary>
        /// Call this after more assemblies are loaded so the lookups can see their types. Both maps
        /// are cleared first, so the rebuilt cache holds only what is loaded now.
        /// </summary>
        public static void RefreshTypes() {
            typeMap.Clear();
            assemblyMap.Clear();

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; ++i) {
                var assembly = assemblies[i];
                var assemblyName = assembly.GetName();
                // A second assembly with the same simple name (one file loaded twice, as a test host
                // does) is skipped: the first one enumerated wins, as for types.
                if (assemblyMap.ContainsKey(assemblyName.Name)) continue;
                assemblyMap.Add(assemblyName.Name, assembly);

                Type[] types = null;
                try {
                    // GetTypes throws before the loop when some type in the assembly fails to
                    // load. In that case none of the assembly's types reach typeMap, although its
                    // name is already recorded in assemblyMap.
                    types = assembly.GetTypes();

                    for (int j = 0; j < types.Length; ++j) {
                        var type = types[j];
                        TypeData typeData = new TypeData();
                        typeData.type = type;
                        typeData.assembly = assembly;

                        // The first type registered under a full name is kept, and later
                        // duplicates are ignored without notice.
                        if (!typeMap.ContainsKey(type.FullName)) {
                            typeMap.Add(type.FullName, typeData);
                        }
                    }
                }
                catch (Exception e) {
                    // The failure is only logged, and the outer loop goes on with the next
                    // assembly.
                    Debug.LogErrorFormat("Failed to load assembly types [{0}]: {1}", assembly.GetName().Name, e.Message);
                }
            }
        }

        // Instance
        public static object Instance(string className) {
            // An empty name, or a name missing from the cache, gives null rather than an
            // exception. Activator.CreateInstance still throws when the type has no public
            // parameterless constructor or is abstract.
            if (string.IsNullOrEmpty(className)) {
                return null;
            }

            TypeData typeData = null;
            if (!typeMap.TryGetValue(className, out typeData)) {
                return null;
            }

            return Activator.CreateInstance(typeData.type);
        }

        // GetAssembly
        public static Assembly GetAssembly(string className) {
            // Same lookup as Instance, but it returns the assembly recorded with the type.
            if (string.IsNullOrEmpty(className)) {
                return null;
            }

            TypeData typeData = null;
            if (!typeMap.TryGetValue(className, out typeData)) {
                return null;
            }

            return typeData.assembly;
        }

        // GetType
        public static Type GetType(string className) {
            // Only cached types are found. GetTypes lists open generic definitions such as
            // "System.Collections.Generic.List`1", so a closed form like List<int> has no entry
            // and gives null.
            if (string.IsNullOrEmpty(className)) {
                return null;
            }

            TypeData typeData = null;
            if (!typeMap.TryGetValue(className, out typeData)) {
                return null;
            }

            return typeData.type;
        }

        // GetAllSubTypes
        public static Type[] GetAllSubTypes(Type type) {
            // Excludes the given type itself from the result.
            return GetAllSubTypes(type, false);
        }

        /// <summary>
        /// Scans every cached type, so its cost grows with the size of the AppDomain. For an
        /// interface it returns the implementing classes and the derived interfaces. The order
        /// follows dictionary enumeration and is not sorted.
        /// </summary>
        public static Type[] GetAllSubTypes(Type type, bool includeSelf) {
            List<Type> results = new List<Type>();

            var etor = typeMap.GetEnumerator();
            while (etor.MoveNext()) {
                var subtype = etor.Current.Value.type;
                if (!includeSelf && subtype == type) {
                    continue;
                }

                if (IsAssignableTo(subtype, type)) {
                    results.Add(subtype);
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Fills the caller's list, which is cleared first. DeclaredOnly on each level of the base
        /// chain lists every field once, derived fields before base fields. The loop below then
        /// keeps public fields not marked NonSerialized and non-public fields that carry
        /// SerializeField.
        /// </summary>
        public static void GetSerializedFields(Type type, List<FieldInfo> fieldInfos) {
            fieldInfos.Clear();

            var curType = type;
            const BindingFlags FIND_FLAGS = BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

            while (curType != null) {
                var fields = curType.GetFields(FIND_FLAGS);
                fieldInfos.AddRange(fields);

                curType = curType.BaseType;
            }

            // Remove non-serialized fields
            for (int i = 0; i < fieldInfos.Count; ++i) {
                var fieldInfo = fieldInfos[i];

                // Static fields does not serialize
                if (fieldInfo.IsStatic) {
                    continue;
                }

                // Remove non-serialized attribute fields
                var nonSerializedAttribute = GetAttribute<NonSerializedAttribute>(fieldInfo);
                // RemoveAt shifts the later fields down by one, so i is decremented to examine the
                // field that now sits at slot i.
                if (nonSerializedAttribute != null) {
                    fieldInfos.RemoveAt(i);
                    i--;
                    continue;
                }

                // IsPublic is false for protected and internal fields too, so those also need
                // SerializeField to be kept.
                if (!fieldInfo.IsPublic) {
                    // Remove private fields without SerializeField attribute
                    var serializeFieldAttribute = GetAttribute<SerializeField>(fieldInfo);
                    if (serializeFieldAttribute == null) {
                        fieldInfos.RemoveAt(i);
                        i--;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the declared type reached by following field names, or null when a field is
        /// missing. When the current type is an array or List&lt;T&gt;, everything up to the first
        /// "]" is skipped and the element type is used. So "items[2].name" and
        /// "items.Array.data[2].name" both resolve, and the index value is never read.
        /// </summary>
        public static Type GetTypeByPath(Type type, string path) {
            var curType = type;

            // Empty path do not need go next
            while (!string.IsNullOrEmpty(path)) {
                if (IsArrayOrList(curType)) {
                    var ket = path.IndexOf(']');
                    if (ket < 0) {
                        return null;
                    }

                    // ket + 2 skips "]" and the following "."; Mathf.Min keeps Substring in range
                    // when "]" is the last character.
                    path = path.Substring(Mathf.Min(ket + 2, path.Length));
                    curType = GetArrayOrListElementType(curType);
                    continue;
                }

                // Parse member name
                var memberName = path;
                // A leading dot is dropped before the name is cut. For example, ".x.y" gives
                // member "x" and remaining path "y", while ".x" gives member "x" and an empty
                // path.
                var dele = path.IndexOf('.');
                if (dele >= 0) {
                    if (dele == 0) {
                        path = path.Substring(dele + 1);
                        memberName = path;
                        dele = path.IndexOf('.');
                    }

                    if (dele > 0) {
                        memberName = path.Substring(0, dele);
                        path = path.Substring(dele + 1);
                    }
                    else {
                        path = string.Empty;
                    }
                }
                else {
                    path = string.Empty;
                }

                FieldInfo curFieldInfo = null;

                // Multi-layer find
                var findType = curType;
                // Type.GetField does not return private fields declared on a base class, so each
                // base type is searched in turn until one declares the name.
                while (findType != null) {
                    curFieldInfo = findType.GetField(memberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                    if (curFieldInfo != null) {
                        break;
                    }

                    findType = findType.BaseType;
                }

                if (curFieldInfo == null) {
                    return null;
                }

                curType = curFieldInfo.FieldType;
            }

            // A null or empty path returns the starting type unchanged.
            return curType;
        }

        /// <summary>
        /// Walks the path like GetTypeByPath but returns the last field met. For "items[2]" that is
        /// the FieldInfo of items, because the index step only changes curType. An empty path
        /// returns null.
        /// </summary>
        public static FieldInfo GetFieldInfoByPath(Type type, string path) {
            var curType = type;
            FieldInfo curFieldInfo = null;

            // Empty path do not need go next
            while (!string.IsNullOrEmpty(path)) {
                if (IsArrayOrList(curType)) {
                    var ket = path.IndexOf(']');
                    if (ket < 0) {
                        return null;
                    }

                    path = path.Substring(Mathf.Min(ket + 2, path.Length));
                    curType = GetArrayOrListElementType(curType);
                    continue;
                }

                // Parse member name
                var memberName = path;
                var dele = path.IndexOf('.');
                if (dele >= 0) {
                    memberName = path.Substring(0, dele);
                    path = path.Substring(dele + 1);
                }
                else {
                    path = string.Empty;
                }

                FieldInfo findFieldInfo = null;

                // Multi-layer find
                var findType = curType;
                while (findType != null) {
                    findFieldInfo = findType.GetField(memberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                    if (findFieldInfo != null) {
                        break;
                    }

                    findType = findType.BaseType;
                }

                if (findFieldInfo == null) {
                    return null;
                }

                curFieldInfo = findFieldInfo;
                curType = findFieldInfo.FieldType;
            }

            return curFieldInfo;
        }

        /// <summary>
        /// Follows the path through live values. It returns null when a field is missing, when
        /// brackets are absent on an array or list step, or when any value along the way is null,
        /// since the loop then exits with curObj null.
        /// </summary>
        public static object GetValueByPath(object obj, string path) {
            var curObj = obj;

            // Empty path do not need go next
            while (curObj != null && !string.IsNullOrEmpty(path)) {
                // Dots left in front of the path are trimmed on each pass, so a member name is
                // never cut as an empty string after a dot.
                path = path.TrimStart('.');

                if (IsArrayOrList(curObj.GetType())) {
                    var bra = path.IndexOf('[');
                    var ket = path.IndexOf(']');

                    if (bra < 0 || ket < 0) {
                        return null;
                    }

                    // Example: for "[12].x", bra is 0 and ket is 3, so indexStr is "12".
                    // Substring(5) then leaves "x". The bracket text must parse as an int, or
                    // int.Parse throws.
                    var indexStr = path.Substring(bra + 1, ket - bra - 1);
                    var index = int.Parse(indexStr);
                    path = path.Substring(Mathf.Min(ket + 2, path.Length));

                    if (IsList(curObj.GetType())) {
                        var curList = curObj as IList;
                        // The List<T> indexer throws when the index is outside 0..Count-1.
                        curObj = curList[index];
                    }
                    else {
                        var curArray = curObj as Array;
                        // For arrays, an index at or past Length gives null instead of an
                        // exception.
                        if (index < curArray.Length) {
                            curObj = curArray.GetValue(index);
                        }
                        else {
                            return null;
                        }
                    }
                    continue;
                }

                // Parse member name
                var memberName = path;
                var dele = path.IndexOf('.');
                if (dele >= 0) {
                    memberName = path.Substring(0, dele);
                    path = path.Substring(dele + 1);
                }
                else {
                    path = string.Empty;
                }

                FieldInfo curFieldInfo = null;

                // Multi-layer find
                var findType = curObj.GetType();
                while (findType != null) {
                    curFieldInfo = findType.GetField(memberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                    if (curFieldInfo != null) {
                        break;
                    }

                    findType = findType.BaseType;
                }

                if (curFieldInfo == null) {
                    return null;
                }

                // A struct field is returned boxed, so later steps read from a copy, which is fine
                // for reading only.
                curObj = curFieldInfo.GetValue(curObj);
            }

            return curObj;
        }

        /// <summary>
        /// Writes value at the end of the path, returning true only when a write happened.
        /// Intermediate values are read through GetValue. An intermediate struct is read as a boxed
        /// copy, so the copy is written and then stored back where it was read.
        /// </summary>
        public static bool SetValueByPath(object obj, string path, object value) {
            // Example for a Vector3[] field named points with path "points[1].x": the array is
            // reached as a reference, then element 1 is read as a boxed copy. The recursive call
            // sets x on that box, and SetValue(box, 1) stores it back into the array. Without the
            // store-back, the change would be lost with the copy.
            var curObj = obj;

            while (curObj != null && !string.IsNullOrEmpty(path)) {
                if (IsArrayOrList(curObj.GetType())) {
                    var bra = path.IndexOf('[');
                    var ket = path.IndexOf(']');

                    if (bra < 0 || ket < 0) {
                        return false;
                    }

                    var indexStr = path.Substring(bra + 1, ket - bra - 1);
                    path = path.Substring(Mathf.Min(ket + 2, path.Length));

                    // The bracket text must parse as an int, or int.Parse throws.
                    var index = int.Parse(indexStr);

                    if (IsList(curObj.GetType())) {
                        var curList = curObj as IList;
                        if (!string.IsNullOrEmpty(path)) {
                            curObj = curList[index];
                            if (curObj is ValueType) {
                                var done = SetValueByPath(curObj, path, value);
                                curList[index] = curObj;
                                return done;
                            }
                        }
                        else {
                            // Only the upper bound is checked here. An index at or past Count
                            // writes nothing and returns false.
                            if (curList.Count > index) {
                                curList[index] = value;
                                return true;
                            }
                            else {
                                return false;
                            }
                        }
                    }
                    else {
                        var curArray = curObj as Array;
                        if (!string.IsNullOrEmpty(path)) {
                            curObj = curArray.GetValue(index);
                            if (curObj is ValueType) {
                                var done = SetValueByPath(curObj, path, value);
                                curArray.SetValue(curObj, index);
                                return done;
                            }
                        }
                        else {
                            if (curArray.Length > index) {
                                curArray.SetValue(value, index);
                                return true;
                            }
                            else {
                                return false;
                            }
                        }
                    }
                    // Reached only when the element at the index is a reference object. It is
                    // changed in place, so the walk simply continues into it. A null element ends
                    // the loop with false.
                    continue;
                }

                // Parse member name
                var memberName = path;
                var dele = path.IndexOf('.');
                if (dele >= 0) {
                    memberName = path.Substring(0, dele);
                    path = path.Substring(dele + 1);
                }
                else {
                    path = string.Empty;
                }

                FieldInfo curFieldInfo = null;

                // Multi-layer find
                var findType = curObj.GetType();
                while (findType != null) {
                    curFieldInfo = findType.GetField(memberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                    if (curFieldInfo != null) {
                        break;
                    }

                    findType = findType.BaseType;
                }

                if (curFieldInfo == null) {
                    return false;
                }

                // When more path remains, the field's value becomes the next object. Reference
                // objects need no write-back; boxed structs are written back like array elements
                // above.
                if (!string.IsNullOrEmpty(path)) {
                    var fieldObj = curFieldInfo.GetValue(curObj);
                    if (fieldObj is ValueType) {
                        var done = SetValueByPath(fieldObj, path, value);
                        curFieldInfo.SetValue(curObj, fieldObj);
                        return done;
                    }
                    curObj = fieldObj;
                }
                else {
                    // FieldInfo.SetValue throws when value cannot be assigned to the field's type.
                    curFieldInfo.SetValue(curObj, value);
                    return true;
                }
            }

            // Reached when obj is null, the path is empty, or an intermediate value is null, and
            // in each of these cases nothing is written.
            return false;
        }

        /// <summary>
        /// For string it returns "" rather than null. For value types it returns a zeroed instance,
        /// for example 0 for int or the enum member whose value is 0. For every other reference
        /// type it returns null.
        /// </summary>
        public static object GetDefaultValue(Type type) {
            if (type == typeof(string)) {
                return string.Empty;
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Type derives from MemberInfo, so this overload reaches the MemberInfo version below.
        /// </summary>
        public static TAttribute GetAttribute<TAttribute>(Type classType) where TAttribute : Attribute {
            return GetAttribute(classType, typeof(TAttribute)) as TAttribute;
        }

        public static TAttribute GetAttribute<TClass, TAttribute>() where TAttribute : Attribute {
            return GetAttribute(typeof(TClass), typeof(TAttribute)) as TAttribute;
        }

        public static TAttribute GetAttribute<TAttribute>(MemberInfo memberInfo) where TAttribute : Attribute {
            return GetAttribute(memberInfo, typeof(TAttribute)) as TAttribute;
        }

        /// <summary>
        /// Passing true also looks up attributes inherited from base declarations. The first
        /// non-null match is returned, and null is returned when there is none or when either
        /// argument is null.
        /// </summary>
        public static Attribute GetAttribute(MemberInfo memberInfo, Type attributeType) {
            if (memberInfo == null || attributeType == null) {
                return null;
            }

            var attributes = memberInfo.GetCustomAttributes(attributeType, true);
            for (int i = 0; i < attributes.Length; i++) {
                var attr = attributes[i];
                if (attr == null) {
                    continue;
                }

                return attr as Attribute;
            }

            return null;
        }

        /// <summary>
        /// Every type other than ScriptableObject needs a public parameterless constructor for
        /// Activator.CreateInstance.
        /// </summary>
        public static object Create(Type type) {
            if (IsAssignableTo<ScriptableObject>(type)) {
                // UnityEngine.ScriptableObject class must use UnityEngine.ScriptableObject.CreateInstance to create instance
                return ScriptableObject.CreateInstance(type);
            }
            else {
                return Activator.CreateInstance(type);
            }
        }

        /// <summary>
        /// ScriptableObject subclasses go through Unity's factory. Any other UnityEngine.Object
        /// subclass is logged and gives null instead of an instance.
        /// </summary>
        public static T Create<T>() where T : class, new() {
            var type = typeof(T);
            if (IsAssignableTo<ScriptableObject>(type)) {
                // UnityEngine.ScriptableObject class must use UnityEngine.ScriptableObject.CreateInstance to create instance
                return ScriptableObject.CreateInstance(type) as T;
            }
            else if (IsAssignableTo<UnityEngine.Object>(type)) {
                Debug.LogException(new NotSupportedException("UnityEngine.Object not support create instance."));
                return null;
            }
            else {
                return Activator.CreateInstance(type) as T;
            }
        }

        /// <summary>
        /// Shallow copy: referenced objects are shared, not duplicated. Base types are walked
        /// because GetFields omits private fields declared in them. Fields marked NonSerialized
        /// are skipped.
        /// </summary>
        public static object Clone(object src) {
            if (src == null) {
                return null;
            }

            object result = null;
            var type = src.GetType();

            // Only logs, leaving result null, so the check below returns null.
            if (IsAssignableTo<ScriptableObject>(type)) {
                Debug.LogException(new NotSupportedException("ScriptableObject not support clone instance."));
            }
            else if (IsAssignableTo<UnityEngine.Object>(type)) {
                // Unity's Instantiate makes the copy, and the field loop is skipped.
                return UnityEngine.Object.Instantiate(src as UnityEngine.Object);
            }
            else {
                result = Activator.CreateInstance(type);
            }

            if (result == null) {
                return null;
            }

            var fields = new List<FieldInfo>();
            for (var curType = type; curType != null; curType = curType.BaseType) {
                fields.AddRange(curType.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance));
            }

            for (int i = 0; i < fields.Count; i++) {
                var field = fields[i];
                // IsNotSerialized is true for fields marked NonSerialized.
                if (field.IsNotSerialized) {
                    continue;
                }

                field.SetValue(result, field.GetValue(src));
            }

            return result;
        }

        /// <summary>
        /// Both overloads pass the object as object, so CreateByMapImpl sees the runtime type
        /// rather than T.
        /// </summary>
        public static bool CreateByMap<T>(T obj, Dictionary<string, object> datas) {
            return CreateByMapImpl(obj, datas);
        }

        public static bool CreateByMap(object obj, Dictionary<string, object> datas) {
            return CreateByMapImpl(obj, datas);
        }

        /// <summary>
        /// Treats as a struct any value type that is not a primitive (int, float, bool, char and so
        /// on), an enum or decimal. Vector3 and DateTime count as structs, so GetMemberValue
        /// rebuilds them from nested maps while decimal goes through Convert.ChangeType.
        /// </summary>
        public static bool IsStruct(this Type type) {
            return
                type.IsValueType &&
                !type.IsPrimitive &&
                !type.IsEnum &&
                type != typeof(decimal);
        }

        /// <summary>
        /// The TypeCode range SByte..Decimal covers the signed and unsigned integers, float, double
        /// and decimal, and leaves out Boolean and Char. An enum reports its underlying type's
        /// code, so enums count as numeric.
        /// </summary>
        public static bool IsNumeric(this Type type) {
            var typeCode = Type.GetTypeCode(type);
            return
                typeCode >= TypeCode.SByte &&
                typeCode <= TypeCode.Decimal;
        }

        public static bool IsAssignableTo<T>(this Type type) {
            return IsAssignableTo(type, typeof(T));
        }

        /// <summary>
        /// Reads as "a value of type can be stored in assignableType". For example,
        /// typeof(List&lt;int&gt;).IsAssignableTo(typeof(IList)) is true.
        /// </summary>
        public static bool IsAssignableTo(this Type type, Type assignableType) {
            return assignableType.IsAssignableFrom(type);
        }

        /// <summary>
        /// Only the exact List&lt;T&gt; definition matches. Subclasses of List&lt;T&gt; and other
        /// IList types do not.
        /// </summary>
        public static bool IsList(this Type type) {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        public static bool IsArrayOrList(this Type type) {
            return type.IsArray || IsList(type);
        }

        /// <summary>
        /// Returns null for anything that is neither an array nor List&lt;T&gt;. The path helpers
        /// only call it after IsArrayOrList is true.
        /// </summary>
        public static Type GetArrayOrListElementType(this Type type) {
            if (type.IsArray) {
                return type.GetElementType();
            }
            else if (IsList(type)) {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        /// <summary>
        /// Enum.GetValues sorts by the unsigned magnitude of the values, so for enum { A = 5, B = 1
        /// } this returns B. A non-enum type or an enum with no members gives null.
        /// </summary>
        public static Enum GetDefaultEnum(Type type) {
            if (type == null) {
                return null;
            }

            Enum defaultValue = null;
            if (type != null && type.IsEnum) {
                var enumValues = Enum.GetValues(type);
                if (enumValues.Length > 0) {
                    defaultValue = enumValues.GetValue(0) as Enum;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// datas must be exactly Dictionary&lt;string, object&gt;; any other type is logged and
        /// gives false. Only public fields and properties are matched, and keys that match no
        /// member are ignored. It still returns true when no key matched.
        /// </summary>
        static bool CreateByMapImpl(object obj, object datas) {
            if (obj == null || datas == null) {
                return false;
            }

            if (datas.GetType() != typeof(Dictionary<string, object>)) {
                Debug.LogException(new Exception("Field value type does not match Map<string, object>."));
                return false;
            }

            var dictionary = datas as Dictionary<string, object>;

            var objType = obj.GetType();
            var fieldInfos = objType.GetFields();
            var propertyInfos = objType.GetProperties();

            var fields = new Dictionary<string, FieldInfo>();
            for (int i = 0; i < fieldInfos.Length; ++i) {
                var fieldInfo = fieldInfos[i];

                // A trailing underscore is trimmed, so field "count_" matches key "count". If both
                // "count" and "count_" exist, the two trimmed names collide and Dictionary.Add
                // throws.
                fields.Add(fieldInfo.Name.TrimEnd('_'), fieldInfo);
            }

            var properties = new Dictionary<string, PropertyInfo>();
            for (int i = 0; i < propertyInfos.Length; ++i) {
                var propertyInfo = propertyInfos[i];
                properties.Add(propertyInfo.Name.TrimEnd('_'), propertyInfo);
            }

            var etor = dictionary.GetEnumerator();
            while (etor.MoveNext()) {
                FieldInfo fieldInfo = null;
                PropertyInfo propertyInfo = null;

                // A field wins over a property that trims to the same key.
                if (fields.TryGetValue(etor.Current.Key, out fieldInfo)) {
                    var memberValue = GetMemberValue(fieldInfo.FieldType, etor.Current.Value);

                    // When obj is a boxed struct from GetMemberValue, SetValue writes into that
                    // box, which is then returned as the member value.
                    fieldInfo.SetValue(obj, memberValue);
                }
                else if (properties.TryGetValue(etor.Current.Key, out propertyInfo) && propertyInfo.CanWrite) {
                    var memberValue = GetMemberValue(propertyInfo.PropertyType, etor.Current.Value);

                    propertyInfo.SetValue(obj, memberValue, null);
                }
            }

            return true;
        }

        /// <summary>
        /// Converts raw map data to memberType. Structs and plain classes recurse into nested maps.
        /// Enums take a name or a number; other value types go through Convert.ChangeType. Strings
        /// are passed through unchanged; list elements and dictionary values convert the same way.
        /// </summary>
        static object GetMemberValue(Type memberType, object memberData) {
            // The branch order matters: structs are tested before the general value-type branch,
            // so Vector3-like types are filled from nested maps rather than passed to
            // Convert.ChangeType. A string member keeps the data as it is.
            object memberValue = memberData;

            if (IsStruct(memberType)) {
                // if Struct package child elements
                var structObj = Create(memberType);
                CreateByMapImpl(structObj, memberData);
                memberValue = structObj;
            }
            else if (memberType.IsEnum) {
                // A string is parsed as a member name, for example "Red". A number is first
                // converted to the enum's underlying type, so a long 2 becomes the int 2 before
                // Enum.ToObject.
                memberValue = memberData is string ? Enum.Parse(memberType, (string)memberData) : Enum.ToObject(memberType, Convert.ChangeType(memberData, Enum.GetUnderlyingType(memberType)));
            }
            else if (memberType.IsValueType) {
                // For example, a long 3 becomes 3f for a float member. A string such as "1.5" is
                // parsed using the current culture.
                memberValue = Convert.ChangeType(memberData, memberType);
            }
            else if (memberType.IsGenericType) {
                if (memberType.GetGenericTypeDefinition() == typeof(List<>)) {
                    // if List package child elements
                    var dataMap = (Dictionary<string, object>)memberData;
                    var list = Create(memberType) as IList;

                    for (int i = 0; i < dataMap.Count; ++i) {
                        object memberMapObj = null;
                        if (!dataMap.TryGetValue(i.ToString(), out memberMapObj)) {
                            Debug.LogException(new Exception($"Failed to fill List, because the data can not find the {i.ToString()} index"));
                        }
                        else {
                            var listObj = GetMemberValue(memberType.GetGenericArguments()[0], memberMapObj);
                            list.Add(listObj);
                        }
                    }

                    memberValue = list;
                }
                else if (memberType.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
                    // if Dictionary package child elements
                    var types = memberType.GetGenericArguments();
                    var keyType = types[0];
                    var valueType = types[1];

                    // After the log the conversion is still attempted for each key.
                    if (!keyType.IsValueType && keyType != typeof(string)) {
                        Debug.LogException(new Exception($"The map key type must be a value type."));
                    }

                    var dataMap = (Dictionary<string, object>)memberData;
                    var dictionary = Create(memberType) as IDictionary;

                    var etor = dataMap.GetEnumerator();
                    while (etor.MoveNext()) {
                        // Keys arrive as strings and are converted with Convert.ChangeType, so
                        // "42" becomes 42 for int keys. Keys "1" and "01" both become 1, and Add
                        // then throws on the duplicate.
                        var keyTypeObj = Convert.ChangeType(etor.Current.Key, keyType);
                        var valueTypeObj = GetMemberValue(valueType, etor.Current.Value);

                        dictionary.Add(keyTypeObj, valueTypeObj);
                    }

                    memberValue = dictionary;
                }
                else {
                    // memberValue stays the raw data, and the caller still tries to assign it.
                    Debug.LogException(new Exception($"Unsupported data type: {memberType.Name}"));
                }
            }
            else if (memberType != typeof(string)) {
                // if obj package child elements
                var objObj = Create(memberType);
                CreateByMapImpl(objObj, memberData);

                memberValue = objObj;
            }

            return memberValue;
        }
    }
}

/*
 * Serializable tagged value that holds one of several common Unity value kinds, chosen by the type
 * field, in a fixed set of backing fields so Unity can save it. Integer, float, bool and string
 * use their own fields. Every vector-like kind (two-, three- and four-component vectors,
 * quaternions, rects and colors) shares one Vector4. An enum is stored as its type's full name in
 * the string field plus its number in the int field. The typed properties test the tag through
 * Check before touching storage, while Value dispatches on the tag through GetValue and SetValue,
 * and the static GetType maps a CLR type to a tag.
 */
using System;
using CoreFoundation.Helpers;
using UnityEngine;

namespace CoreFoundation
{
    /// <summary>
    /// 可变的通用数值对象，可支持序列化保存，可用于参数配置的数据对象，支持常用数值对象类型
    /// </summary>
    [Serializable]
    public class MutableValue : IValue<object>, IValue
    {
        /// <summary>
        /// 数据类型
        /// </summary>
        public MutableType Type
        {
            // Changing the tag neither converts nor clears stored data; the shared fields are then
            // read as the new kind, so switching Vector3 to Color reads x, y, z, w as r, g, b, a.
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// 具体值
        /// </summary>
        public object Value
        {
            // Boxes the current kind's value; for Enum it goes through EnumValue so an enum loaded
            // from saved data is rebuilt.
            get { return GetValue(); }
            // The boxed value must be exactly the tag's type, since unboxing a boxed double under
            // Float, or null under Int, throws.
            set { SetValue(value); }
        }

        public int IntValue
        {
            get
            {
                // A tag mismatch is reported through Check's error log, and the backing field is
                // read either way.
                Check(MutableType.Int);
                return intValue;
            }
            set
            {
                Check(MutableType.Int);
                intValue = value;
            }
        }

        public float FloatValue
        {
            get
            {
                Check(MutableType.Float);
                return floatValue;
            }
            set
            {
                Check(MutableType.Float);
                floatValue = value;
            }
        }

        public bool BoolValue
        {
            get
            {
                Check(MutableType.Bool);
                return boolValue;
            }
            set
            {
                Check(MutableType.Bool);
                boolValue = value;
            }
        }

        public string StringValue
        {
            get
            {
                Check(MutableType.String);
                return stringValue;
            }
            set
            {
                Check(MutableType.String);
                stringValue = value;
            }
        }

        public Vector2 Vector2Value
        {
            get
            {
                Check(MutableType.Vector2);
                // Only x and y of the shared Vector4 are used; z and w keep whatever an earlier
                // kind left there.
                return new Vector2(vector4Value.x, vector4Value.y);
            }
            set
            {
                Check(MutableType.Vector2);
                // Unlike SetValue, this setter leaves z and w as they were.
                vector4Value.x = value.x;
                vector4Value.y = value.y;
            }
        }

        public Vector3 Vector3Value
        {
            get
            {
                Check(MutableType.Vector3);
                return new Vector3(vector4Value.x, vector4Value.y, vector4Value.z);
            }
            set
            {
                Check(MutableType.Vector3);
                vector4Value.x = value.x;
                vector4Value.y = value.y;
                vector4Value.z = value.z;
            }
        }

        public Vector4 Vector4Value
        {
            get
            {
                Check(MutableType.Vector4);
                return vector4Value;
            }
            set
            {
                Check(MutableType.Vector4);
                vector4Value = value;
            }
        }

        public Quaternion QuaternionValue
        {
            get
            {
                Check(MutableType.Quaternion);
                return new Quaternion(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w);
            }
            set
            {
                Check(MutableType.Quaternion);
                vector4Value.x = value.x;
                vector4Value.y = value.y;
                vector4Value.z = value.z;
                vector4Value.w = value.w;
            }
        }

        public Rect RectValue
        {
            get
            {
                Check(MutableType.Rect);
                // Rect packs x, y, width and height into x, y, z and w, so Rect(1, 2, 30, 40) is
                // stored as (1, 2, 30, 40).
                return new Rect(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w);
            }
            set
            {
                Check(MutableType.Rect);
                vector4Value.x = value.x;
                vector4Value.y = value.y;
                vector4Value.z = value.width;
                vector4Value.w = value.height;
            }
        }

        public Color ColorValue
        {
            get
            {
                Check(MutableType.Color);
                // Channels map r to x, g to y, b to z and a to w.
                return new Color(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w);
            }
            set
            {
                Check(MutableType.Color);
                vector4Value.x = value.r;
                vector4Value.y = value.g;
                vector4Value.z = value.b;
                vector4Value.w = value.a;
            }
        }

        public Enum EnumValue
        {
            get
            {
                Check(MutableType.Enum);
                // The cached enum is not saved, so after loading it is null and is rebuilt from
                // the stored type name and number. With stringValue holding an enum's full name
                // and intValue 2, Enum.Parse of the text "2" yields that enum's value 2. An empty
                // name leaves the result null.
                if (enumValue == null && !string.IsNullOrEmpty(stringValue))
                {
                    // ReflectHelper resolves the saved full name back to the enum type.
                    var valueType = ReflectHelper.GetType(stringValue);
                    enumValue = (Enum) Enum.Parse(valueType, intValue.ToString());
                }

                return enumValue;
            }
            set
            {
                Check(MutableType.Enum);
                enumValue = value;
                // Assigning null clears the type name so the getter will not rebuild, but leaves
                // intValue unchanged.
                stringValue = string.Empty;
                if (value != null)
                {
                    stringValue = value.GetType().FullName;
                    // Convert.ToInt32 stores the member's numeric value, e.g. 3 for a member
                    // declared as 3, sharing the same int field that IntValue uses.
                    intValue = Convert.ToInt32(value);
                }
            }
        }

        public UnityEngine.Object ObjectValue
        {
            get
            {
                Check(MutableType.Object);
                return objectValue;
            }
            set
            {
                Check(MutableType.Object);
                objectValue = value;
            }
        }

        /// <summary>
        /// Only the fields marked SerializeField are saved by Unity; the tag defaults to Int.
        /// </summary>
        [SerializeField] private MutableType type = MutableType.Int;
        [SerializeField] private int intValue = 0;
        [SerializeField] private float floatValue = 0;
        [SerializeField] private bool boolValue = false;
        [SerializeField] private string stringValue = string.Empty;
        [SerializeField] private Vector4 vector4Value = Vector4.zero;
        [SerializeField] private UnityEngine.Object objectValue = null;
        /// <summary>
        /// Private and without SerializeField, so Unity does not save it; EnumValue rebuilds it
        /// from stringValue and intValue.
        /// </summary>
        private Enum enumValue = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MutableValue()
        {
            type = MutableType.Int;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MutableValue(MutableType type)
        {
            this.type = type;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MutableValue(MutableValue source)
        {
            // Copies field by field, so source must not be null; objectValue and enumValue are
            // copied as references to the same objects.
            Copy(source);
        }

        /// <summary>
        /// 复制新的数值对象
        /// </summary>
        public void Copy(MutableValue source)
        {
            type = source.type;
            intValue = source.intValue;
            floatValue = source.floatValue;
            boolValue = source.boolValue;
            stringValue = source.stringValue;
            vector4Value = source.vector4Value;
            objectValue = source.objectValue;
            enumValue = source.enumValue;
        }

        /// <summary>
        /// 重置数据
        /// </summary>
        public void Reset()
        {
            // The tag is kept, so after Reset the value reads as that kind's zero: 0, false, an
            // empty string, a zero vector or null.
            intValue = 0;
            floatValue = 0;
            boolValue = false;
            stringValue = string.Empty;
            vector4Value = Vector4.zero;
            objectValue = null;
            enumValue = null;
        }

        /// <summary>
        /// 获取字符串
        /// </summary>
        public override string ToString()
        {
            // A null result, as from an unset Object, an unset enum or a tag with no case, prints
            // "Null".
            if (Value == null)
                return "Null";

            return Value.ToString();
        }

        /// <summary>
        /// 获取对应类型
        /// </summary>
        public static MutableType GetType(Type type)
        {
            // (MutableType)(-1) is the result for null and for any type not matched below, so
            // callers must test for it.
            if (type == null)
                return (MutableType) (-1);

            // Exact type matches come first, so types such as double or long match nothing here
            // and fall through to -1.
            if (type == typeof(int))
                return MutableType.Int;

            if (type == typeof(float))
                return MutableType.Float;

            if (type == typeof(bool))
                return MutableType.Bool;

            if (type == typeof(string))
                return MutableType.String;

            if (type == typeof(Vector2))
                return MutableType.Vector2;

            if (type == typeof(Vector3))
                return MutableType.Vector3;

            if (type == typeof(Vector4))
                return MutableType.Vector4;

            if (type == typeof(Quaternion))
                return MutableType.Quaternion;

            if (type == typeof(Rect))
                return MutableType.Rect;

            if (type == typeof(Color))
                return MutableType.Color;

            // Types ReflectHelper reports as assignable to Enum map to Enum, and those assignable
            // to UnityEngine.Object map to Object; both are tested only after the exact matches.
            if (ReflectHelper.IsAssignableTo(type, typeof(Enum)))
                return MutableType.Enum;

            if (ReflectHelper.IsAssignableTo(type, typeof(UnityEngine.Object)))
                return MutableType.Object;

            return (MutableType) (-1);
        }

        /// <summary>
        /// Compares the tag with the expected kind and logs an error naming the expected kind in
        /// lower case, e.g. "not a vector3 value"; returns whether they matched.
        /// </summary>
        private bool Check(MutableType type)
        {
            if (this.type != type)
            {
                Debug.LogError($"The generic value object is not a {type.ToString().ToLower()} value");
                return false;
            }

            return true;
        }

        private object GetValue()
        {
            switch (type)
            {
                case MutableType.Int:
                    return intValue;

                case MutableType.Float:
                    return floatValue;

                case MutableType.Bool:
                    return boolValue;

                case MutableType.String:
                    return stringValue;

                // Each vector-like kind builds a fresh struct from the shared Vector4, so changing
                // the returned copy does not change the stored value.
                case MutableType.Vector2:
                    return new Vector2(vector4Value.x, vector4Value.y);

                case MutableType.Vector3:
                    return new Vector3(vector4Value.x, vector4Value.y, vector4Value.z);

                case MutableType.Vector4:
                    return vector4Value;

                case MutableType.Quaternion:
                    return new Quaternion(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w);

                case MutableType.Rect:
                    return new Rect(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w);

                case MutableType.Color:
                    return new Color(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w);

                case MutableType.Enum:
                    return EnumValue;

                case MutableType.Object:
                    return objectValue;

                default:
                    // Tags with no case yield null.
                    return null;
            }
        }

        private void SetValue(object value)
        {
            // A tag with no case leaves all storage unchanged.
            switch (type)
            {
                case MutableType.Int:
                    intValue = (int) value;
                    break;

                case MutableType.Float:
                    floatValue = (float) value;
                    break;

                case MutableType.Bool:
                    boolValue = (bool) value;
                    break;

                case MutableType.String:
                    stringValue = (string) value;
                    break;

                case MutableType.Vector2:
                    var vector2 = (Vector2) value;
                    // Vector2 and Vector3 zero the shared Vector4 first, so unused components read
                    // 0 later; the four-component kinds overwrite all of x, y, z and w.
                    vector4Value = Vector4.zero;
                    vector4Value.x = vector2.x;
                    vector4Value.y = vector2.y;
                    break;

                case MutableType.Vector3:
                    var vector3 = (Vector3) value;
                    vector4Value = Vector4.zero;
                    vector4Value.x = vector3.x;
                    vector4Value.y = vector3.y;
                    vector4Value.z = vector3.z;
                    break;

                case MutableType.Vector4:
                    vector4Value = (Vector4) value;
                    break;

                case MutableType.Quaternion:
                    var quaternion = (Quaternion) value;
                    vector4Value.x = quaternion.x;
                    vector4Value.y = quaternion.y;
                    vector4Value.z = quaternion.z;
                    vector4Value.w = quaternion.w;
                    break;

                case MutableType.Rect:
                    var rect = (Rect) value;
                    vector4Value.x = rect.x;
                    vector4Value.y = rect.y;
                    vector4Value.z = rect.width;
                    vector4Value.w = rect.height;
                    break;

                case MutableType.Color:
                    var color = (Color) value;
                    vector4Value.x = color.r;
                    vector4Value.y = color.g;
                    vector4Value.z = color.b;
                    vector4Value.w = color.a;
                    break;

                case MutableType.Enum:
                    // Routes through EnumValue so the type name and number are also recorded for
                    // saving.
                    EnumValue = (Enum) value;
                    break;

                case MutableType.Object:
                    objectValue = (UnityEngine.Object) value;
                    break;
            }
        }
    }
}

/*
 * Attribute that stores a set of types, an optional name and a full-map flag. Each is set only
 * through the constructors and read back through get-only properties. In this program,
 * PlatformSetting tags its setup mapper list with it, passing the flag on and its setup interface
 * as the single type.
 */
using System;

namespace CoreFoundation
{
    /// <summary>
    /// 映射类型标记
    /// </summary>
    public class MapTypeAttribute : Attribute
    {
        private Type[] group;
        private string name;
        private bool isFullMapMode = false;

        /// <summary>
        /// 可映射的类型组
        /// </summary>
        public Type[] Group
        {
            get { return group; }
        }

        /// <summary>
        /// 是否完整映射模式
        /// </summary>
        public bool IsFullMapMode
        {
            get { return isFullMapMode; }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MapTypeAttribute(bool isFullMapMode, params Type[] group)
        {
            // The two-argument constructor leaves Name null.
            this.isFullMapMode = isFullMapMode;
            this.group = group;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MapTypeAttribute(string name, bool isFullMapMode, params Type[] group)
        {
            this.name = name;
            this.isFullMapMode = isFullMapMode;
            this.group = group;
        }
    }
}

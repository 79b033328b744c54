/*
 * Keeps one static instance per type argument T; constructing any subclass registers it as that
 * instance, and CreateSingleton builds one on demand.
 */
using UnityEngine;

namespace CoreFoundation
{
    /// <summary>
    /// c#实现的泛型单例
    /// </summary>
    /// <typeparam name="T">接口类型</typeparam>
    public class Singleton<T> where T : class
    {
        private static T instance = default(T);
        
        /// <summary>
        /// 获取单例
        /// </summary>
        public static T Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 创建单例
        /// </summary>
        /// <typeparam name="TSubType"></typeparam>
        /// <returns></returns>
        public static TSubType CreateSingleton<TSubType>() where TSubType : T, new()
        {
            if (instance == null)
            {
                // The protected constructor already stores the new object in instance, so this
                // assignment repeats it.
                instance = new TSubType() as T;
            }

            // If an existing instance is not a TSubType, this cast throws InvalidCastException.
            return (TSubType)(object)instance;
        }
        
        /// <summary>
        /// 销毁自己
        /// </summary>
        public void DestroySingleton()
        {
            instance = default(T);
        }

        protected Singleton()
        {
            if (instance != null)
            {
                Debug.LogError(string.Format("Multiple instance of a singleton '{0}'.", GetType().Name));
            }

            // The newest construction replaces the old instance even after the error is logged.
            instance = this as T;
        }
    }
}

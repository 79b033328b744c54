using UnityEngine;

namespace CoreFoundation
{
    /// <summary>
    /// 组件单例
    /// </summary>
    /// <typeparam name="T">类型</typeparam>
    public class SingletonComponent<T> : MonoBehaviour where T : class
    {
        private static T instance = default(T);

        /// <summary>
        /// 获取单例
        /// </summary>
        public static T Instance
        {
            get { return instance; }
        }

        protected virtual void Awake()
        {
            // The newest Awake wins; an earlier component stays alive but no longer answers
            // Instance.
            if (instance != null)
            {
                Debug.LogError("Multiple instance of a singleton '" + GetType().Name + "' component.");
            }

            instance = this as T;
        }

        /// <summary>
        /// Only the current singleton clears Instance when destroyed.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (instance == this as T)
                instance = default(T);
        }
    }
}

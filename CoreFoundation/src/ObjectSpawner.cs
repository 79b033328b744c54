/*
 * Pools reusable objects of a reference type, cloned from a template or taken from a supplied list
 * or array. Build fills the pool and fires the build hooks per item, Spawn hands out the first
 * idle item and grows or recycles by IncreaseMode when none is idle, and Recycle or RecycleAll
 * mark items idle again. Items that implement IPoolObject get OnBuilded, OnSpawned, OnRecycled and
 * OnDestroying alongside the matching events, and receive a Recycler that routes back into
 * Recycle. ResidueCount tracks the idle items and moves with every change of a used flag.
 */
using System;
using System.Collections.Generic;
using CoreFoundation.Helpers;

namespace CoreFoundation
{
    /// <summary>
    /// 对象池
    /// </summary>
    /// <typeparam name="T">对象类型</typeparam>
    public class ObjectSpawner<T> where T : class
    {
        /// <summary>
        /// 对象信息
        /// </summary>
        protected class PoolItem
        {
            /// <summary>
            /// 是否使用中
            /// </summary>
            public bool used;

            /// <summary>
            /// 对象实例
            /// </summary>
            public T itemObject;

            /// <summary>
            /// IPoolObject实例
            /// </summary>
            public IPoolObject poolObject;

            /// <summary>
            /// Caches the IPoolObject view of the item once so later hooks need no cast; it stays
            /// null for other types and for a null item, and every item starts idle.
            /// </summary>
            public PoolItem(T item)
            {
                used = false;
                itemObject = item;
                if (itemObject != null && ReflectHelper.IsAssignableTo(itemObject.GetType(), PoolObjectType))
                {
                    poolObject = itemObject as IPoolObject;
                }
            }
        }

        /// <summary>
        /// 回收策略
        /// 0:动态增长
        /// -1:自动增长
        /// -2:循环使用
        /// 其他值:固定增长
        /// </summary>
        public int IncreaseMode { get; set; }

        /// <summary>
        /// 闲置的对象数量
        /// </summary>
        public int ResidueCount { get; private set; }

        /// <summary>
        /// 构建对象池是的模板
        /// </summary>
        public T Template { get; protected set; }

        /// <summary>
        /// 用户数据
        /// </summary>
        public object UserData { get; set; }

        /// <summary>
        /// 容量
        /// </summary>
        public int Capacity
        {
            get { return itemPool != null ? itemPool.Count : 0; }
            set
            {
                // Capacity can be raised only after a Build has set a template, and it never
                // shrinks the pool.
                if (itemPool == null || Template == null) return;

                // Example: with 5 items, setting 8 adds 3 clones through Rebuild, while setting 3
                // or any negative value does nothing.
                int capacity = Math.Max(0, value);
                int increment = capacity - itemPool.Count;
                if (increment <= 0) return;
                Rebuild(capacity);
            }
        }

        /// <summary>
        /// 对象回收器
        /// </summary>
        public SpawnerRecycler Recycler { get; set; }

        /// <summary>
        /// 对象创建完毕时触发
        /// </summary>
        public event Action<T> Builded;

        /// <summary>
        /// 对象获取时触发
        /// </summary>
        public event Action<T> Spawned;

        /// <summary>
        /// 对象回收时触发
        /// </summary>
        public event Action<T> Recycled;

        /// <summary>
        /// 对象池销毁时触发
        /// </summary>
        public event Action<T> Destroying;

        /// <summary>
        /// 创建节点结束时触发
        /// </summary>
        public event Action Completed;

        /// <summary>
        /// 基本构建器
        /// </summary>
        protected static readonly Type UObjectType = typeof(UnityEngine.Object);

        /// <summary>
        /// Type constants used to pick a builder and to decide which items are Unity objects that
        /// need destroying.
        /// </summary>
        protected static readonly Type ComponentType = typeof(UnityEngine.Component);
        protected static readonly Type GameObjectType = typeof(UnityEngine.GameObject);
        protected static readonly Type PoolObjectType = typeof(IPoolObject);

        /// <summary>
        /// 原始的个数
        /// </summary>
        protected int originCount = -1;

        /// <summary>
        /// 循环回收器的回收序列
        /// </summary>
        protected int stopIndex = 0;

        /// <summary>
        /// 对象池
        /// </summary>
        protected List<PoolItem> itemPool = new List<PoolItem>();

        /// <summary>
        /// 自定义的对象构建器
        /// </summary>
        protected Func<T, T> builder = null;

        /// <summary>
        /// 对象池
        /// </summary>
        public ObjectSpawner()
        {
            builder = null;
            // New pools default to adding another originCount items whenever Spawn finds none
            // idle.
            IncreaseMode = (int)SpawnerIncreaseMode.Add;
            Template = default(T);
            UserData = null;
            // Pool objects receive this Recycler in OnBuilded, and it is handed RequestRecycle so
            // they can return themselves to this pool.
            Recycler = new SpawnerRecycler(RequestRecycle);
        }

        /// <summary>
        /// 范型构建器
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        private static T GenericBuilder(T template)
        {
            // 调用深克隆函数创建
            return ReflectHelper.Clone(template) as T;
        }

        /// <summary>
        /// 自定义构建器
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        private static T PoolObjectBuilder(T template)
        {
            // The interface is looked up by name on the runtime type, then the object's own Clone
            // provides the copy; null lets Instance try the next builder.
            Type type = template.GetType();
            if (type.GetInterface(PoolObjectType.Name) != null)
            {
                IPoolObject iTemplate = template as IPoolObject;
                return iTemplate.Clone() as T;
            }

            return default(T);
        }

        /// <summary>
        /// UObject构建器
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        private static T UObjectBuilder(T template)
        {
            Type type = template.GetType();
            // For a component the whole GameObject is instantiated and the component of the same
            // type is fetched from the copy, so the pool holds components whose objects are full
            // clones.
            if (ReflectHelper.IsAssignableTo(type, ComponentType))
            {
                UnityEngine.Component component = template as UnityEngine.Component;
                UnityEngine.GameObject newObject = UnityEngine.Object.Instantiate(component.gameObject);
                return newObject.GetComponent(type) as T;
            }
            
            if (type == GameObjectType)
            {
                return UnityEngine.Object.Instantiate(template as UnityEngine.GameObject) as T;
            }
            
            // Types that are neither components nor GameObjects return null here and fall through
            // to the reflective clone.
            return default(T);
        }

        /// <summary>
        /// 使用构建器创建新对象
        /// </summary>
        /// <param name="template">模板</param>
        /// <returns></returns>
        private T Instance(T template)
        {
            // A null template yields null without logging.
            if (template == null) return default(T);

            // Builders are tried in a fixed order, custom, IPoolObject, Unity instantiate,
            // reflective deep clone, and the first non-null result is kept.
            T instance = default(T);

            // 使用自定义构建器
            if (builder != null)
            {
                instance = builder(template);
            }

            // IPoolObject构建器
            if (instance == null)
            {
                instance = PoolObjectBuilder(template);
            }

            // UnityEngine.Object构建器
            if (instance == null)
            {
                instance = UObjectBuilder(template);
            }

            // 范型构建器
            if (instance == null)
            {
                instance = GenericBuilder(template);
            }

            if (instance == null)
            {
                // When every builder returns null the failure is logged and null is returned,
                // which Rebuild still wraps as a pool item.
                UnityEngine.Debug.LogException(new Exception(template.GetType().Name + " type can not support by pool."));
            }

            return instance;
        }

        public ObjectSpawner(Func<T, T> builder) : this()
        {
            // The custom builder is consulted before the built-in ones in Instance; this
            // constructor leaves the pool empty until a Build call.
            this.builder = builder;
        }

        public ObjectSpawner(T template, int count) : this()
        {
            Build(template, count);
        }

        public ObjectSpawner(T[] array) : this()
        {
            Build(array);
        }

        public ObjectSpawner(T template, T[] array) : this()
        {
            Build(template, array);
        }

        public ObjectSpawner(List<T> collection) : this()
        {
            Build(collection);
        }

        public ObjectSpawner(T template, List<T> collection): this()
        {
            Build(template, collection);
        }

        /// <summary>
        /// 根据模板创建节点
        /// </summary>
        /// <param name="template">模板</param>
        /// <param name="count">创建数量</param>
        /// <returns></returns>
        public bool Build(T template, int count)
        {
            // Rejects a null template or a non-positive count by logging and returning false,
            // leaving any existing pool untouched.
            if (template == null || count <= 0)
            {
                UnityEngine.Debug.LogException(
                    new ArgumentNullException("template or count"));
                return false;
            }

            Template = template;
            // originCount becomes the growth step for the Add mode in Spawn.
            originCount = count;
            // A new list replaces any earlier pool without destroying its items; the idle count and
            // the circular index start again with it.
            itemPool = new List<PoolItem>(originCount);
            ResidueCount = 0;
            stopIndex = 0;
            // Rebuild clones the template count times, each new item idle and passed through
            // OnBuilded and Builded, then fires Completed once.
            Rebuild(count);

            return true;
        }

        /// <summary>
        ///  根据数组的节点
        /// </summary>
        /// <param name="array">节点数组</param>
        /// <returns></returns>
        public bool Build(T[] array)
        {
            if (array == null || array.Length == 0) return false;
            // The first element is cloned to serve as the template for later growth; the elements
            // themselves, including the first, become the pooled items.
            T clone = Instance(array[0]);
            IPoolObject iTemplate = clone as IPoolObject;
            if (iTemplate != null)
            {
                // The template clone receives the same OnBuilded and Builded calls as a pooled
                // item although it is never spawned.
                iTemplate.OnBuilded(Recycler);
            }

            if (Builded != null)
            {
                Builded(clone);
            }
            return Build(clone, array);
        }

        /// <summary>
        /// 根据模板和数组创建节点
        /// </summary>
        /// <param name="template">模板</param>
        /// <param name="array">节点数组</param>
        /// <returns></returns>
        public bool Build(T template, T[] array)
        {
            if (template == null || array == null || array.Length == 0)
            {
                UnityEngine.Debug.LogException(
                    new ArgumentNullException("template or array"));
                return false;
            }

            Template = template;
            // originCount counts null entries too, so an array of 4 with one null yields 3 items
            // but grows by 4 in Add mode.
            originCount = array.Length;
            itemPool = new List<PoolItem>(originCount);
            ResidueCount = 0;
            stopIndex = 0;
            for (int i = 0; i < array.Length; i++)
            {
                // Null entries are skipped rather than stored.
                if (array[i] == null) continue;

                // Supplied objects are pooled as they are, not cloned, and start idle.
                PoolItem item = new PoolItem(array[i]);
                ResidueCount++;
                itemPool.Add(item);
                if (item.poolObject != null)
                {
                    item.poolObject.OnBuilded(Recycler);
                }

                if (Builded != null)
                {
                    Builded(item.itemObject);
                }
            }

            // Completed fires once after the whole array is added.
            if (Completed != null)
            {
                Completed();
            }
            return true;
        }

        /// <summary>
        /// 根据列表创建节点
        /// </summary>
        /// <param name="collection">列表</param>
        /// <returns></returns>
        public bool Build(List<T> collection)
        {
            if (collection == null || collection.Count == 0) return false;
            // Same scheme as the array overload: a clone of the first element becomes the template
            // and the list's own elements are pooled.
            T clone = Instance(collection[0]);
            IPoolObject iTemplate = clone as IPoolObject;
            if (iTemplate != null)
            {
                iTemplate.OnBuilded(Recycler);
            }

            if (Builded != null)
            {
                Builded(clone);
            }
            return Build(clone, collection);
        }

        /// <summary>
        /// 根据模板和列表创建节点
        /// </summary>
        /// <param name="template">模板</param>
        /// <param name="collection">节点列表</param>
        /// <returns></returns>
        public bool Build(T template, List<T> collection)
        {
            if (template == null || collection == null || collection.Count == 0)
            {
                UnityEngine.Debug.LogException(
                    new ArgumentNullException("template or collection"));
                return false;
            }

            Template = template;
            // As with arrays, originCount includes null entries that the loop below skips.
            originCount = collection.Count;
            itemPool = new List<PoolItem>(collection.Count);
            ResidueCount = 0;
            stopIndex = 0;
            for (int i = 0; i < collection.Count; i++)
            {
                if (collection[i] == null) continue;

                PoolItem item = new PoolItem(collection[i]);
                ResidueCount++;
                itemPool.Add(item);
                if (item.poolObject != null)
                {
                    item.poolObject.OnBuilded(Recycler);
                }

                if (Builded != null)
                {
                    Builded(item.itemObject);
                }
            }

            if (Completed != null)
            {
                Completed();
            }
            return true;
        }

        /// <summary>
        /// 获取节点
        /// </summary>
        /// <returns></returns>
        public T Spawn()
        {
            // Returns null before any successful Build, after DestroyAll, or when the pool holds
            // no items.
            if (Template == null || itemPool.Count == 0) return default(T);

            // Scans in list order and takes the first idle item, so early slots are reused first.
            for (int i = 0; i < itemPool.Count; ++i)
            {
                PoolItem item = itemPool[i];
                if (item.used == false)
                {
                    // The idle count drops and used flips before the hooks run, so handlers
                    // already see the item as taken.
                    ResidueCount--;
                    item.used = true;
                    if (item.poolObject != null)
                    {
                        item.poolObject.OnSpawned();
                    }

                    if (Spawned != null)
                    {
                        Spawned(item.itemObject);
                    }
                    return item.itemObject;
                }
            }

            // 已使用完毕
            if (IncreaseMode == (int)SpawnerIncreaseMode.Add)
            {
                // 动态增长
                Rebuild(Capacity + originCount);
            }
            else if (IncreaseMode == (int)SpawnerIncreaseMode.Multiple)
            {
                // 自动增长
                Rebuild(Capacity * 2);
            }
            else if (IncreaseMode == (int)SpawnerIncreaseMode.Recovery)
            {
                // 循环使用
                while (!Recycle(itemPool[stopIndex].itemObject))
                {
                    stopIndex++;
                    if (stopIndex >= itemPool.Count)
                    {
                        stopIndex = 0;
                    }
                }

                // After a forced recycle stopIndex moves one slot on, wrapping to 0, so successive
                // exhaustions reclaim slots in rotation: with 3 items the reclaimed slots are 0,
                // 1, 2, 0 and so on.
                stopIndex++;
                if (stopIndex >= itemPool.Count)
                {
                    stopIndex = 0;
                }
            }
            else
            {
                // 固定增长
                Rebuild(Capacity + IncreaseMode);
            }
            
            // Spawn then runs again over the enlarged or partly recycled pool. Growth examples
            // with 4 items: Add with originCount 2 rebuilds to 6, Multiple to 8, and a fixed value
            // of 3 to 7.
            return Spawn();
        }

        /// <summary>
        /// 回收节点
        /// </summary>
        /// <param name="instance">节点对象</param>
        public bool Recycle(T instance)
        {
            // Items are matched by reference, and only the first match is handled.
            for (var i = 0; i < itemPool.Count; i++)
            {
                PoolItem item = itemPool[i];
                if (item.itemObject == instance)
                {
                    // An item already idle still reports true but fires no hooks and leaves
                    // ResidueCount alone, so a double recycle cannot inflate the idle count.
                    if (item.used == false)
                        return true;

                    ResidueCount++;
                    item.used = false;
                    if (item.poolObject != null)
                    {
                        item.poolObject.OnRecycled();
                    }

                    if (Recycled != null)
                    {
                        Recycled(item.itemObject);
                    }
                    return true;
                }
            }

            // False means the instance does not belong to this pool.
            return false;
        }

        /// <summary>
        /// 所有节点会回收
        /// </summary>
        public void RecycleAll()
        {
            for (var i = 0; i < itemPool.Count; i++)
            {
                PoolItem item = itemPool[i];
                // Only items in use are touched, each getting the same bookkeeping and hooks as a
                // single Recycle.
                if (item.used == true)
                {
                    ResidueCount++;
                    item.used = false;
                    if (item.poolObject != null)
                    {
                        item.poolObject.OnRecycled();
                    }

                    if (Recycled != null)
                    {
                        Recycled(item.itemObject);
                    }
                }
            }
        }

        /// <summary>
        /// 销毁对象池和节点
        /// </summary>
        public void DestroyAll()
        {
            // An empty pool returns here, so its template, if any, is left as it is.
            if (itemPool.Count == 0) return;

            // 立刻把所有节点回收
            RecycleAll();
            // Items still in use were recycled above, so they get OnRecycled before OnDestroying
            // and the Destroying event.
            for (var i = 0; i < itemPool.Count; i++)
            {
                PoolItem item = itemPool[i];
                if (item.itemObject != null)
                {
                    if (item.poolObject != null)
                    {
                        item.poolObject.OnDestroying();
                    }

                    if (Destroying != null)
                    {
                        Destroying(item.itemObject);
                    }

                    // Only Unity objects are destroyed through UObjectHelper; plain objects are
                    // just dropped from the list.
                    if (item.itemObject != null && ReflectHelper.IsAssignableTo(item.itemObject.GetType(), UObjectType))
                    {
                        UObjectHelper.Destroy(item.itemObject as UnityEngine.Object);
                    }
                }
            }

            // 释放模板对象
            if (ReflectHelper.IsAssignableTo(Template.GetType(), UObjectType))
            {
                UObjectHelper.Destroy(Template as UnityEngine.Object);
            }

            if (itemPool != null)
            {
                itemPool.Clear();
                // Setting Capacity to 0 also releases the list's backing array.
                itemPool.Capacity = 0;
            }

            // With Template null, Spawn returns null and Capacity ignores writes until the next
            // Build.
            Template = null;
            ResidueCount = 0;
        }

        /// <summary>
        /// 遍历对象池
        /// </summary>
        /// <param name="functor">操作仿函数，返回true退出遍历</param>
        public void Foreach(Func<T, bool, bool> functor)
        {
            if (itemPool == null) return;
            
            for (var i = 0; i < itemPool.Count; i++)
            {
                PoolItem item = itemPool[i];
                // The callback receives each item and its in-use flag; returning true stops the
                // walk early.
                if (functor(item.itemObject, item.used))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 重建对象池
        /// </summary>
        /// <param name="count">重建池容量</param>
        private void Rebuild(int count)
        {
            // Starts at the current count, so Rebuild only adds and a target at or below the pool
            // size adds nothing; Completed still fires in that case.
            for (int i = itemPool.Count; i < count; i++)
            {
                // A failed clone still becomes a slot holding null, counted as idle.
                T clone = Instance(Template);
                PoolItem item = new PoolItem(clone);
                ResidueCount++;
                item.itemObject = clone;
                itemPool.Add(item);
                if (item.poolObject != null)
                {
                    item.poolObject.OnBuilded(Recycler);
                }

                if (Builded != null)
                {
                    Builded(item.itemObject);
                }
            }

            if (Completed != null)
            {
                Completed();
            }
        }

        /// <summary>
        /// 回收器请求回收目标
        /// </summary>
        /// <param name="poolObject">对象</param>
        /// <returns></returns>
        private bool RequestRecycle(IPoolObject poolObject)
        {
            // Objects that are not of type T arrive as null here after the as cast.
            return Recycle(poolObject as T);
        }
    }
}

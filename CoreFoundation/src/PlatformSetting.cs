/*
 * Per-platform runtime settings edited in the Unity inspector. Initialize builds the asset loader
 * named by loaderClass, the frame limiter, the argument map from the paired key and value lists, a
 * default platform name, and the setup objects mapped from ObjectMappers. It must run before
 * GetAppArg, SetAppArg and Update. Update then pushes the log level, loader concurrency and frame
 * rate on each call. A setting may point at another through SetAgent, which then supplies only the
 * platform name.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CoreFoundation.Assets;
using CoreFoundation.Helpers;
using UnityEngine;

namespace CoreFoundation
{
    /// <summary>
    /// 平台设置数据
    /// </summary>
    [Serializable]
    public class PlatformSetting
    {
        /// <summary>
        /// 平台名称
        /// </summary>
        public string PlatformName
        {
            get
            {
                // Reads the agent's field directly rather than its property, so an agent's own
                // agent is not consulted.
                if (agent != null)
                    return agent.platformName;

                return platformName;
            }
        }

        /// <summary>
        /// 是否覆盖父设置
        /// </summary>
        public bool Overridden
        {
            get { return overridden; }
        }

        /// <summary>
        /// 应用启动项列表
        /// </summary>
        public List<IAppSetup> AppSetupList
        {
            get { return setupList; }
        }

        /// <summary>
        /// 获取应用程序参数
        /// </summary>
        public string GetAppArg(string key)
        {
            // Before Initialize the map is null, so this logs and returns an empty string.
            if (appArgsMap == null)
            {
                Debug.LogException(new NullReferenceException("Please initialize, and then use the application arguments."));
                return string.Empty;
            }

            string val = string.Empty;
            // TryGetValue sets val to null on a missing key, so an unknown key returns null rather
            // than an empty string.
            appArgsMap.TryGetValue(key, out val);
            return val;
        }

        /// <summary>
        /// 设置应用程序参数
        /// </summary>
        internal void SetAppArg(string key, string val)
        {
            // Adds or overwrites the key, and needs Initialize to have built appArgsMap first.
            if (!appArgsMap.ContainsKey(key))
            {
                appArgsMap.Add(key, val);
            }
            else
            {
                appArgsMap[key] = val;
            }
        }

        /// <summary>
        /// 初始化应用程序
        /// </summary>
        internal AssetLoader Initialize()
        {
            // 设置全局日志过滤级别
            Debug.logger.filterLogType = debugLevel;

            // 创建自定义资源加载器
            Type loaderType = ReflectHelper.GetType(loaderClass);
            // If the loader class cannot be created or is not an AssetLoader, initialization stops
            // here, before the frame limiter, argument map, platform name and setup list are
            // built.
            var loader = ReflectHelper.Create(loaderType) as AssetLoader;
            if (loader == null)
            {
                Debug.LogException(new Exception("Loader class is not exist or incorrect."));
                return null;
            }

            //初始化锁定帧率
            lockFrame = new LockFrame();
            // Starts the limiter's clock so its first measured delta runs from initialization.
            lockFrame.Initialize();

            // 创建公共对象
            appArgsMap = CoreUtility.MakeDictionary(argsKey, argsVal);

            // With no agent and no saved name, the name falls back to the running platform in
            // lower case, e.g. RuntimePlatform.Android becomes "android".
            if (agent == null && string.IsNullOrEmpty(platformName))
            {
                platformName = Application.platform.ToString().ToLower();
            }

            setupList = new List<IAppSetup>();
            for (int i = 0; i < appSetupList.Count; i++)
            {
                ObjectMapper mapper = appSetupList[i];
                // Map() passes no GameObject, so setup classes derived from Component cannot be
                // created here; failed maps are skipped after Map's own log.
                if (!mapper.Map())
                    continue;

                if (mapper.Instance == null)
                {
                    Debug.LogWarning("App setup mapper instance failed: " + mapper.ClassName);
                    continue;
                }

                // Mapped objects that are not IAppSetup are dropped without a message.
                var setup = mapper.Instance as IAppSetup;
                if (setup != null)
                {
                    setupList.Add(setup);
                }
            }

            return loader;
        }

        /// <summary>
        /// 应用程序更新
        /// </summary>
        internal void Update()
        {
            // Re-applied on every call so inspector changes take effect while running.
            Debug.logger.filterLogType = debugLevel;
            AssetManager.LoadConcurrency = loadConcurrency;
            AssetManager.BatchConcurrency = batchConcurrency;
            AssetManager.CloneConcurrency = cloneConcurrency;

            //锁定应用运行要维持的帧率。基本思想是是适当系统休眠，让CPU适当休息
            if (frameRate > 0)
            {
                // Sets Unity's target and also runs the sleep-based limiter; a rate of 0 or less
                // hands control back with -1, Unity's platform default.
                Application.targetFrameRate = frameRate;
                lockFrame.Update(frameRate);
            }
            else
            {
                Application.targetFrameRate = -1;
            }
        }

        internal void SetAgent(PlatformSetting agent)
        {
            this.agent = agent;
        }

        [SerializeField]
        [HideInInspector]
        private bool overridden = false;

        [SerializeField]
        private string platformName = string.Empty;

        [Tooltip("The number of concurrent for load asset")]
        [Range(1, 20)]
        [SerializeField]
        private int loadConcurrency = 10;

        [Tooltip("The number of concurrent for batch load asset")]
        [Range(1, 10)]
        [SerializeField]
        private int batchConcurrency = 5;

        [Tooltip("The number of concurrent for clone object")]
        [Range(1, 10)]
        [SerializeField]
        private int cloneConcurrency = 5;

        [SerializeField]
        private string loaderClass = string.Empty;

        [SerializeField]
        private LogType debugLevel = LogType.Error;

        [SerializeField]
        internal int frameRate = 0;

        [SerializeField]
        private List<string> argsKey = new List<string>();

        [SerializeField]
        private List<string> argsVal = new List<string>();

        [SerializeField]
        [HideInInspector]
        [MapType(true, typeof(IAppSetup))]
        private List<ObjectMapper> appSetupList = new List<ObjectMapper>();

        private PlatformSetting agent = null;
        private Dictionary<string, string> appArgsMap = null;
        private List<IAppSetup> setupList = null;

        //仅用于锁定帧率
        private LockFrame lockFrame = null;
        private class LockFrame
        {
            /// <summary>
            /// Fraction of the average frame time to wait when frames already run slower than the
            /// target.
            /// </summary>
            public float reduceCpuPercentage = 0.1f;
            /// <summary>
            /// How many recent frame deltas are averaged.
            /// </summary>
            public int queueMaxCount = 20;
            public bool usingSleep = true;
            private float lastFrameTime = 0f;
            private List<float> frameDelays = new List<float>();
            public void Initialize()
            {
                lastFrameTime = Time.realtimeSinceStartup;
            }

            public void Update(float lockFrameRate)
            {
                float frameSumDelta = 0f;
                for (int i = 0; i < frameDelays.Count; i++)
                {
                    frameSumDelta += frameDelays[i];
                }
                float averageFrameDelta = 0f;
                if (frameDelays.Count != 0)
                {
                    averageFrameDelta = frameSumDelta / frameDelays.Count;
                }

                //如果averageFrameDelta超出正常值，那么可能卡机或者不正常。
                if (averageFrameDelta > 0.1f)
                {
                    // An average above 0.1 s is treated as a stall: the history is dropped and the
                    // average clamped to 0.1 s.
                    frameDelays.Clear();
                    averageFrameDelta = 0.1f;
                }
                else if(averageFrameDelta<0f)
                    averageFrameDelta = 0f;

                // Rates below 10 are treated as 10. At rate 30, timePerFrame is about 0.0333 s: an
                // average delta of 0.020 s gives a wait of about 0.0133 s, while 0.050 s gives a
                // negative wait, replaced by 0.050 × 0.1 = 0.005 s.
                float timePerFrame = 1f / Mathf.Max(lockFrameRate, 10f);
                float waitTime = timePerFrame - averageFrameDelta;
                if (waitTime < 0)
                {
                    //给一个缓冲的每帧的等待时间。防止一直调用Thread.Sleep导致和https://docs.unity3d.com/Manual/BestPracticeUnderstandingPerformanceInUnity4-1.html 说的一样，从而导致性能相反降低。
                    waitTime = averageFrameDelta * reduceCpuPercentage;
                }


                // The delta is taken before waiting, so it records the time since the previous
                // wait ended, not the full frame including the wait.
                float deltaTime = Time.realtimeSinceStartup - lastFrameTime;
                float waitStartTime = Time.realtimeSinceStartup;

                while (true)
                {
                    // Spins until waitTime passes; Thread.Sleep(0) gives up the rest of the time
                    // slice on each pass, and with usingSleep off the loop is a pure busy wait.
                    float usedWaitTime = Time.realtimeSinceStartup - waitStartTime;
                    if (usedWaitTime >= waitTime)
                    {
                        break;
                    }

                    //一定时间后，进行适当休眠。在非垂直刷新的FPS到最大值时，Thread.Sleep(0)可以释放CPU时间片，达到减CPU的目的。
                    if (usingSleep)
                        Thread.Sleep(0);
                }

                // Keeps at most queueMaxCount deltas by dropping the oldest.
                while (frameDelays.Count >= queueMaxCount)
                {
                    frameDelays.RemoveAt(0);
                }
                frameDelays.Add(deltaTime);
                // Marks the end of the wait as the start of the next measured interval.
                lastFrameTime = Time.realtimeSinceStartup;
            }
        }
    }
}

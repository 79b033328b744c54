/*
 * Boots the application from a scene component. Awake picks the platform setting and installs its
 * asset loader. Start then runs a coroutine chain that prepares and initializes the setup steps,
 * the asset manager and an App created by reflection from a class name. The static canSetAppArg
 * flag allows SetAppArg only while setup steps run. Once the app exists, Unity's update, pause and
 * quit callbacks are forwarded to it, and OnShutdown tears down assets and setup steps and stops
 * any launch coroutine still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreFoundation.Assets;
using CoreFoundation.Helpers;
using UnityEngine;

namespace CoreFoundation
{
	/// <summary>
	/// Support to manage system. 
	/// </summary>
	[AddComponentMenu("MelvaLio/Launcher")]
	public sealed class Launcher : SingletonComponent<Launcher>
	{
		/// <summary>
		/// Platform settings.
		/// </summary>
		public static PlatformSetting Platform
		{
			get
			{
				return Instance.platformSetting;
			}
		}

		/// <summary>
		/// Set the application argument in <see cref="IAppSetup.Initialize"/> and <see cref="IAppSetup.Prepare"/> derived method.
		/// </summary>
		/// <param name="key">Argument key name.</param>
		/// <param name="val">Target string value.</param>
		public static void SetAppArg(string key, string val)
		{
			// canSetAppArg is true only while the setup steps' Prepare or Initialize coroutines
			// are being stepped; calls at any other time are logged and dropped.
			if (!canSetAppArg)
			{
				Debug.LogErrorFormat("Set the application argument can only be used in {0}", "IAppSetup.Prepare and  IAppSetup.Initialize derived method.");
				return;
			}

			Platform.SetAppArg(key, val);
		}

		/// <summary>
		/// Called when the launcher is in preparing.
		/// </summary>
		public static event Action<Launcher> Preparing;

		/// <summary>
		/// Called when the launcher is prepared.
		/// </summary>
		public static event Action<Launcher> Prepared;

		/// <summary>
		/// Called when the launcher is initialized.
		/// </summary>
		public static event Action<Launcher> Initialized;

		/// <summary>
		/// The application entry class.
		/// </summary>
		[SerializeField] private string entryClass = string.Empty;

		/// <summary>
		/// Platform list.
		/// </summary>
		[SerializeField] private List<RuntimePlatform> platformList = new List<RuntimePlatform>();

		/// <summary>
		/// Platform settings list.
		/// </summary>
		[SerializeField] private List<PlatformSetting> settingList = new List<PlatformSetting>();

		/// <summary>
		/// If no platform matches this value would be used as default configuration.
		/// </summary>
		[SerializeField] private PlatformSetting defaultSetting = null;

		private PlatformSetting platformSetting;
		private App app = null;
		private static bool canSetAppArg = false;

		protected override void Awake()
		{
			base.Awake();

			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			// The default is kept when the current platform is not listed.
			platformSetting = defaultSetting;

			// platformList and settingList are parallel by index: with [Android, IPhonePlayer] on
			// an iPhone, index 1 selects settingList[1].
			int index = platformList.IndexOf(Application.platform);
			if (index != -1)
			{
				PlatformSetting setting = settingList[index];
				if (setting.Overridden)
				{
					platformSetting = setting;
				}
				else
				{
					// A non-overriding match leaves the default setting active and hands it the
					// matched setting through SetAgent.
					platformSetting.SetAgent(setting);
				}
			}


			// The loader must be set in Awake, because Start checks it before launching.
			AssetLoader loader = platformSetting.Initialize();
			AssetManager.SetLoader(loader);
		}

		protected override void OnDestroy()
		{
			if (app != null)
			{
				app.DestroySingleton();
			}

			base.OnDestroy();
		}

		private void Start()
		{
			// Without a loader the launch coroutines never start, so app stays null and every
			// forwarding callback does nothing.
			if (AssetManager.Loader == null)
			{
				return;
			}

			App.StartCoroutine(PreparingAsyncImpl());
		}

		private void Update()
		{
			// The platform setting and asset manager are ticked before the app, so the app sees
			// their state for the current frame.
			platformSetting.Update();

			AssetManager.Update();

			if (app != null)
			{
				app.Update();
			}
		}

		private void LateUpdate()
		{
			if (app != null)
			{
				app.LateUpdate();
			}
		}

		private void FixedUpdate()
		{
			if (app != null)
			{
				app.FixedUpdate();
			}
		}

		private void OnApplicationPause(bool paused)
		{
			if (app != null)
			{
				app.Pause(paused);
			}
		}

		private void OnApplicationQuit()
		{
			if (app != null)
			{
				app.Shutdown();
			}
		}

		private IEnumerator PreparingAsyncImpl()
		{
			if (Preparing != null)
			{
				Preparing(this);
			}

			// Setup Prepare steps run one after another; each one's yields are passed through
			// before the next begins.
			canSetAppArg = true;

			var setupList = platformSetting.AppSetupList;

			for (int i = 0; i < setupList.Count; ++i)
			{
				var setupIter = App.BreakCoroutine(setupList[i].Prepare(), CoroutineState.Skipped);
				while (setupIter.MoveNext())
				{
					yield return setupIter.Current;
				}
			}

			// Closed before asset and app preparation, so SetAppArg is rejected from this point
			// on.
			canSetAppArg = false;

			{
				var iter = AssetManager.Initialize();
				while (iter.MoveNext())
				{
					yield return iter.Current;
				}

				// entryClass is a serialized type name and must resolve to a type whose instance
				// is an App.
				var entryClassType = ReflectHelper.GetType(entryClass);
				if (entryClassType == null)
				{
					Debug.LogErrorFormat("Entry class is not exist: {0}", entryClass);
					// App.StartCoroutine's wrapper ends this coroutine at the Failed it yields.
					yield return CoroutineState.Failed;
				}

				app = ReflectHelper.Create(entryClassType) as App;
				if (app == null)
				{
					Debug.LogErrorFormat("Entry class is not incorrect: {0}", entryClass);
					yield return CoroutineState.Failed;
				}
				iter = app.Prepare();
				while (iter.MoveNext())
				{
					yield return iter.Current;
				}
			}

			if (Prepared != null)
			{
				Prepared(this);
			}

			// Initialization runs as a separate coroutine, started only after preparation and the
			// Prepared event finish.
			App.StartCoroutine(InitializeAsyncImpl());
		}

		private IEnumerator InitializeAsyncImpl()
		{
			canSetAppArg = true;

			var setupList = platformSetting.AppSetupList;

			for (int i = 0; i < setupList.Count; ++i)
			{
				var setupIter = App.BreakCoroutine(setupList[i].Initialize(), CoroutineState.Skipped);
				while (setupIter.MoveNext())
				{
					yield return setupIter.Current;
				}
			}

			canSetAppArg = false;

			{
				var iter = app.Initialize();
				while (iter.MoveNext())
				{
					yield return iter.Current;
				}
			}

			// OnInitialized runs synchronously for each setup step, and only after the app's own
			// Initialize completes.
			for (int i = 0; i < setupList.Count; ++i)
			{
				setupList[i].OnInitialized();
			}

			if (Initialized != null)
			{
				Initialized(this);
			}
		}

		/// <summary>
		/// Assets shut down before the setup steps' OnShutdown hooks run.
		/// </summary>
		internal void OnShutdown()
		{
			AssetManager.Shutdown();

			var list = platformSetting.AppSetupList;
			for (int i = 0; i < list.Count; ++i)
			{
				list[i].OnShutdown();
			}

			// 停止启动流程
			StopAllCoroutines();
		}

		#region DEBUG

		[ContextMenu("Refresh Assets", false)]
		private void RefreshAssetsByNormalMode()
		{
			AssetManager.RefreshAsync(false);
		}

		/// <summary>
		/// These validation methods enable the refresh menu items only in play mode.
		/// </summary>
		[ContextMenu("Refresh Assets", true)]
		private bool RefreshAssetsByNormalModeValidation()
		{
			return Application.isPlaying;
		}

		[ContextMenu("Refresh Assets [Deep Mode]", false)]
		private void RefreshAssetsByDeepMode()
		{
			AssetManager.RefreshAsync(true);
		}

		[ContextMenu("Refresh Assets [Deep Mode]", true)]
		private bool RefreshAssetsByDeepModeValidation()
		{
			return Application.isPlaying;
		}
		#endregion
	}
}

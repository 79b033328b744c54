// Stand-in for the Unity engine (not the real engine): scenes; the only scene is the one the start builds, no scene files exist
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal int handle;
		public string name => handle == 1 ? "Main" : null;
		public string path => handle == 1 ? "Main" : null;
		public int buildIndex => handle == 1 ? 0 : -1;
		public bool isLoaded => handle == 1;
		public bool IsValid() => handle == 1;
	}

	public static class SceneManager
	{
		static readonly Scene main = new Scene { handle = 1 };
		public static Scene GetSceneByName(string name) => name == main.name ? main : default(Scene);
		public static Scene GetSceneByPath(string scenePath) => scenePath == main.path ? main : default(Scene);

		/// <summary>
		/// Every name, "Main" included, only logs this error. Unity would load the scene, and would
		/// reload the active one when asked for it by name.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Missing(sceneName);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { Missing(sceneName); return null; }
		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			if (!scene.IsValid()) { Debug.LogError("Scene to unload is invalid"); return null; }
			Debug.LogError("Unloading the last loaded scene Main is not supported.");
			return null;
		}

		static void Missing(string sceneName) =>
			Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
	}
}

using UnityEngine;

namespace CoreFoundation.Managers
{
	/// <summary>
	/// Put on the main camera's object; the app needs it by the end of its initialization.
	/// </summary>
	public class CameraManager : MonoBehaviour
	{
		public static Camera Main { get; private set; }

		private void Awake()
		{
			Main = GetComponent<Camera>();
		}
	}
}

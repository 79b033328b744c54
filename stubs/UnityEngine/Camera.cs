// Stand-in for the Unity engine (not the real engine): Camera (Camera.main is the first enabled camera tagged MainCamera)
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Object o in Engine.FindInScene(typeof(Camera), false))
					if (((Camera)o).enabled && ((Camera)o).tag == "MainCamera") return (Camera)o;
				return null;
			}
		}
	}
}

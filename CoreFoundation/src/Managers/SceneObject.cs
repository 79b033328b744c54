namespace CoreFoundation.Managers
{
	/// <summary>
	/// Content added to or removed from a scene.
	/// </summary>
	public class SceneObject
	{
	}
}

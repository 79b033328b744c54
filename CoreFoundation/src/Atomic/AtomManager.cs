namespace CoreFoundation.Atomic
{
	/// <summary>
	/// Atomic tasks, updated each frame before input and game code; no part registers an atom.
	/// </summary>
	public static class AtomManager
	{
		public static void Update()
		{
		}
	}
}

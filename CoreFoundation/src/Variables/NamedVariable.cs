namespace CoreFoundation.Variables
{
	/// <summary>
	/// A variable of a named database.
	/// </summary>
	public class NamedVariable
	{
	}
}

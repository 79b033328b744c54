namespace CoreFoundation.Variables
{
	/// <summary>
	/// 数据库遍历处理函数
	/// </summary>
	public delegate bool NamedDatabaseForeachHandler(NamedVariable variable);
}

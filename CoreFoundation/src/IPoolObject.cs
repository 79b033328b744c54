/*
 * Pooling types: a recycler callback handed to pooled objects when built, growth modes with
 * negative special values, and lifecycle hooks for pooled objects.
 */
namespace CoreFoundation
{
	/// <summary>
	/// 对象池回收函数
	/// </summary>
	public delegate bool SpawnerRecycler(IPoolObject poolObject);
	
	/// <summary>
	/// 对象池增长模式
	/// </summary>
	public enum SpawnerIncreaseMode
	{
		Recovery = -2,
		Multiple = -1,
		Add = 0,
	}
	
	/// <summary>
	/// 池对象接口
	/// </summary>
	public interface IPoolObject
	{
		IPoolObject Clone();
		void OnBuilded(SpawnerRecycler recycler);
		void OnSpawned();
		void OnUsed(params object[] arguments);
		void OnRecycled();
		bool OnDestroying();
	}
}

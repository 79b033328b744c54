namespace GameWorld.UI.Elements
{
    /// <summary>
    /// 座位
    /// </summary>
	public enum SeatEnum
	{
        /// <summary>
        /// 左座
        /// </summary>
		Left,

        /// <summary>
        /// 右座
        /// </summary>
		Right,

        /// <summary>
        /// 底部
        /// </summary>
		Bottom,

        /// <summary>
        /// 顶部
        /// </summary>
		Top,
	}
}

namespace GameCommon.Common
{
	///<summary>组合牌类型</summary>
	public enum ComboCardType
	{
		///<summary>未知</summary>
		Unknown = 0,
		///<summary>对子</summary>
		Pair = 1,
		///<summary>两对</summary>
		TwoPair = 2,
		///<summary>三条</summary>
		Three = 3,
		///<summary>顺子</summary>
		Straight = 4,
		///<summary>同花</summary>
		Flush = 5,
		///<summary>葫芦</summary>
		FullHouse = 6,
		///<summary>四条</summary>
		Quads = 7,
		///<summary>同花顺</summary>
		StraightFlush = 8,
		///<summary>五条</summary>
		FiveOfKind = 9,
	}
}

namespace GameCommon.Common
{
	///<summary>整手牌类型</summary>
	public enum FullCardType
	{
		///<summary>未知</summary>
		Unknown = 0,
		///<summary>三同花</summary>
		AllFlush = 1,
		///<summary>三顺子</summary>
		AllStraight = 2,
		///<summary>六对半</summary>
		AllPair = 3,
		///<summary>四套三条</summary>
		AllThree = 4,
		///<summary>三套四条</summary>
		AllQuads = 5,
		///<summary>三同花顺</summary>
		AllStraightFlush = 6,
		///<summary>一条龙</summary>
		RoyalStraight = 7,
		///<summary>同花十三水</summary>
		RoyalFlush = 8,
	}
}

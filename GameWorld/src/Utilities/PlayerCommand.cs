namespace GameWorld.Utilities
{
    /// <summary>
    /// 通用音效（AudioManager.commonAudio 的下标）
    /// </summary>
    public enum PlayerCommand
    {
        //翻牌
        FLIPPAI = 6,
        //房卡
        HOUSE_CARD = 7,
    }
}

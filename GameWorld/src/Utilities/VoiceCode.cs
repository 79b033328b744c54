namespace GameWorld.Utilities
{
    /// <summary>
    /// 声音播放暂停
    /// </summary>
    public enum VoiceCode
    {
        //登录成功
        LoginSuccess = 0,
        //录制失败
        RecordFail = 1,
        //识别失败
        DiscernFail = 2,
        //播放失败
        PlayFail = 3,
        //播放完成
        PlayComplete = 4,
        //文本转音频失败
        TextFail = 5,
        //开始播放
        PlayStart = 6,

        /// <summary>
        /// Unlike the 0-6 sequence, this is a separate code kept apart from the playback states.
        /// </summary>
        CanNotDiscern = 23301,
    }
}

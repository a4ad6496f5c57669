namespace DorlaNo.Parsers.Photo
{
    /// <summary>
    /// 假定如下时间范围
    /// 深夜：23-2
    /// 黎明：3-5
    /// 日出：6-7
    /// 上午：8-10
    /// 中午：11-12
    /// 下午：13-18
    /// 傍晚：19-21
    /// 晚上：22-2
    /// </summary>
    public enum PhotoTimeTableEnum
    {
        /// <summary>
        /// None is 0 and stands for no period, so LateNight starts at 1.
        /// </summary>
        None,
        LateNight,
        Dawn,
        Sunrise,
        Morning,
        Noon,
        Afternoon,
        Evening,
        Night
    }
}

namespace DorlaNo.Parsers.Photo
{
    //区间类型有：
    //最早的记忆（从当前点往程序中找，找到最小时间戳的照片数据）[选中的时间点]
    //照片最多（统计所有数据，返回总量最大值所在年月及各类数量）[年月（2021年12月） / 照片数量 / 视频数量 / 共享数量 ]
    //视频最多（同上）
    //共享最多（同上）

    public enum PhotoTimelineTypeEnum
    {
        /// <summary>
        /// Earliest is 0, so an unset timeline type selects the earliest-memory range.
        /// </summary>
        Earliest,
        MostPhoto,
        MostMovie,
        MostShare

    }
}

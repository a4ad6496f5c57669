namespace GarviVo.CommonEnum
{
    /// <summary>
    /// 导出方式
    /// </summary>
    public enum ExportTypeEnum
    {
        /// <summary>
        /// Numbering starts at 1, so an unassigned field holds 0, which matches no named export
        /// mode and can be told apart from a real choice.
        /// </summary>
        Tracks = 1,
        SinglePlaylist = 2,
        Rebuild = 3

    }
    /// <summary>
    /// 设备导出到电脑类型
    /// </summary>
    public enum ToPcTypeEnum
    {
        /// <summary>
        /// ExportMedia is 0, so it is the value of any field or array element of this type that was
        /// never set.
        /// </summary>
        ExportMedia = 0,
        ExportApp = 1,
        ExportiTunes = 2
    }

    /// <summary>
    /// 弹出窗按钮模式
    /// </summary>
    public enum ConfirmButtonType
    {
        /// <summary>
        /// OkCancel is 0, so a dialog whose button mode is left unset shows both buttons.
        /// </summary>
        OkCancel = 0,
        Ok = 1,
        None = 2,
    }
    /// <summary>
    /// 各种功能
    /// </summary>
    public enum FunctionEnum
    {
        /// <summary>
        /// 应用程序
        /// </summary>
        SupportApp = 1,
        /// <summary>
        /// 文件系统
        /// </summary>
        SupportFileSystem = 2,
        /// <summary>
        /// ios
        /// </summary>
        SupportIOS = 4,
        /// <summary>
        /// ipod
        /// </summary>
        SupportIPod = 8,
        /// <summary>
        /// 媒体
        /// </summary>
        SupportMedia = 16,
        /// <summary>
        /// Wifi
        /// </summary>
        SupportWifi = 32,
        /// <summary>
        /// 支持多设备
        /// </summary>
        SupportMultiDevice = 64,
        /// <summary>
        /// 支持copyitunes_library
        /// </summary>
        SupportiTunesLib = 128,
        /// <summary>
        /// 支持容量显示
        /// </summary>
        SupportStorage = 256,
        /// <summary>
        /// ATH通道
        /// </summary>
        SupportAth = 512,
        /// <summary>
        /// 需要注册
        /// </summary>
        NeedRegister = 1024
    }
}

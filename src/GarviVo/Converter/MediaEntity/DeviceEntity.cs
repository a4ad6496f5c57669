/*
 * Builds a capability profile for one Apple device family: home-screen icon counts, a
 * latest-system-version string, and the codec, bitrate and resolution limits for media conversion.
 * The constructor that takes a family stores it and runs Init, whose first switch fills the three
 * home-screen fields and whose second switch fills the fifteen media fields. The two switches
 * write disjoint sets of fields, so their order does not change the result. Two computed flags
 * test the stored family on every read. The parameterless constructor runs no Init, leaving every
 * field at its type default, with LatestVersion null.
 */
namespace GarviVo.Converter.MediaEntity
{
    /// <summary>
    /// A mutable holder whose media fields have public setters, so any value Init chose can be
    /// overwritten later by callers. For example, new DeviceEntity(IPodFamily.iPhone_12) ends with
    /// _deviceScreenAppCount 24, _deviceHomeAppCount 0, LatestVersion null, 2532x1170 screen and
    /// video limits, and both computed flags true.
    /// </summary>
    public class DeviceEntity
    {
        /// <summary>
        /// Both computed flags read this on each get, so reassigning it after construction changes
        /// those flags at once. The fields Init filled keep the values chosen for the family given
        /// to the constructor, because Init is private and called only from there.
        /// </summary>
        public IPodFamily IPodFamilyType { get; set; }
        /// <summary>
        /// In every case of Init's second switch that sets this true, MPEG4VideoMaxBitrate is
        /// 2500000 and MPEG4AudioMaxBitrate is 160000. Cases that set it false zero both bitrates
        /// and set MPEG4AudioFormat to Unknown.
        /// </summary>
        public bool IsSupportMPEG4 { get; set; }
        public long MPEG4VideoMaxBitrate { get; set; }
        public MediaFormatEnum MPEG4AudioFormat { get; set; }
        public long MPEG4AudioMaxBitrate { get; set; }
        /// <summary>
        /// H.264 support is set separately from MPEG-4 support. iPod_Nano_Gen3 has MPEG-4 on and
        /// H.264 off, so a caller must check each flag on its own.
        /// </summary>
        public bool IsSupportH264 { get; set; }
        public long H264VideoMaxBitrate { get; set; }
        public MediaFormatEnum H264AudioFormat { get; set; }
        public long H264AudioMaxBitrate { get; set; }
        /// <summary>
        /// In every case that sets a nonzero screen size, the width is the larger side, for example
        /// 1136x640 or 2048x1536. Families without video support get 0x0.
        /// </summary>
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        /// <summary>
        /// These limits are separate from the screen size and bound it in neither direction. For
        /// the 1136x640 group they are larger, at 1920x1280. For the 2048x1536 iPad group they are
        /// smaller, also at 1920x1280. For the iPhone 12 cases they are equal to the screen size.
        /// </summary>
        public int VideoMaxWidth { get; set; }
        public int VideoMaxHeight { get; set; }
        /// <summary>
        /// Every case of the second switch sets MP3 support true. AAC is false only for
        /// iPod_Gen1_Gen2, iPod_Gen3 and iPod_Shuffle_Gen1.
        /// </summary>
        public bool IsSupportMP3 { get; set; }
        public bool IsSupportAAC { get; set; }
        /// <summary>
        /// Every case of the second switch sets 320000, in the same unit as the other bitrate
        /// fields. Families with no case there keep 0.
        /// </summary>
        public long AudioMaxBitrate { get; set; }

        /// <summary>
        /// 不需要生成CDB文件
        /// </summary>
        public bool IsNoSaveCDB
        {
            // Recomputed on each read with no caching; true for exactly the eleven listed
            // families. It shares nine families with IsLiuHai. Only this flag includes
            // iPhone_SE_GEN2, and only IsLiuHai includes iPhone_X.
            get
            {
                return IPodFamilyType == IPodFamily.iPhone_XR ||
                        IPodFamilyType == IPodFamily.iPhone_XS ||
                        IPodFamilyType == IPodFamily.iPhone_XS_Max ||
                        IPodFamilyType == IPodFamily.iPhone_11 ||
                        IPodFamilyType == IPodFamily.iPhone_11_Pro ||
                        IPodFamilyType == IPodFamily.iPhone_11_Pro_Max ||
                        IPodFamilyType == IPodFamily.iPhone_SE_GEN2 ||
                        IPodFamilyType == IPodFamily.iPhone_12_Mini ||
                        IPodFamilyType == IPodFamily.iPhone_12 ||
                        IPodFamilyType == IPodFamily.iPhone_12_Pro ||
                        IPodFamilyType == IPodFamily.iPhone_12_Pro_Max;
            }
        }
        /// <summary>
        /// 是否是刘海屏
        /// </summary>
        public bool IsLiuHai
        {
            // Also recomputed on each read from IPodFamilyType, so on a parameterless instance the
            // result depends only on the enum's default value. It covers eleven families, from
            // iPhone_X through the four iPhone 12 models.
            get
            {
                return IPodFamilyType == IPodFamily.iPhone_X ||
                        IPodFamilyType == IPodFamily.iPhone_XS ||
                        IPodFamilyType == IPodFamily.iPhone_XR ||
                        IPodFamilyType == IPodFamily.iPhone_XS_Max ||
                        IPodFamilyType == IPodFamily.iPhone_11 ||
                        IPodFamilyType == IPodFamily.iPhone_11_Pro ||
                        IPodFamilyType == IPodFamily.iPhone_11_Pro_Max ||
                        IPodFamilyType == IPodFamily.iPhone_12 ||
                        IPodFamilyType == IPodFamily.iPhone_12_Mini ||
                        IPodFamilyType == IPodFamily.iPhone_12_Pro ||
                        IPodFamilyType == IPodFamily.iPhone_12_Pro_Max;
            }
        }
        /// <summary>
        /// 设备屏幕App图标数量（用于查阅SpringBoardIconModifications的值，不包括Dock栏）
        /// </summary>
        public int _deviceScreenAppCount { get; private set; }
        /// <summary>
        /// 设备支持最新的系统版本
        /// </summary>
        public string LatestVersion { get; private set; }
        /// <summary>
        /// 设备Main层的App数量（Dock栏的应用数量）
        /// </summary>
        public int _deviceHomeAppCount { get; private set; }

        /// <summary>
        /// 机器类型构造函数
        /// </summary>
        /// <param name="iPodFamily"></param>
        public DeviceEntity(IPodFamily iPodFamily)
        {
            // The family is stored first so that the computed flags match the profile Init builds.
            // Init receives the same value as a parameter and does not read the property.
            this.IPodFamilyType = iPodFamily;
            // This is the only call to Init. The three privately set home-screen properties can
            // change nowhere else, so after this line they are fixed for the life of the instance.
            // Example: iPad_1 gives screen count 24, home count 6, version "5.1.1", then 1024x768
            // with H.264 at 31192000.
            Init(this.IPodFamilyType);
        }
        /// <summary>
        /// 空参数构造函数，用于设备未检测到时获取一个空的DeviceEntity(主要防止未找到设备时，生成NullReferenceException异常)
        /// </summary>
        public DeviceEntity() { }

        /// <summary>
        /// 设备显示比例 width:height & width:high
        /// </summary>
        private void Init(IPodFamily iPodFamily)
        {
            // The first switch fills only _deviceScreenAppCount, _deviceHomeAppCount and
            // LatestVersion. Each case ends in break, so control always continues to the second
            // switch. A family with no case here, such as iPhone_5S or iPod_Touch_6, keeps 0, 0
            // and null.
            switch (iPodFamily)
            {
                // The first four iPod touch models get 16 screen icons and a version string. They
                // set no home count, so _deviceHomeAppCount stays 0.
                case IPodFamily.iPod_Touch_1:
                    this._deviceScreenAppCount = 16;
                    // LatestVersion is a dotted string, and ordinal string order differs from
                    // version order: "10.3.3" sorts before "9.3.5". Any comparison has to split
                    // the string into its numeric parts.
                    this.LatestVersion = "3.1.3";
                    break;
                case IPodFamily.iPod_Touch_2:
                    this._deviceScreenAppCount = 16;
                    this.LatestVersion = "4.2.1";
                    break;
                case IPodFamily.iPod_Touch_3:
                    this._deviceScreenAppCount = 16;
                    this.LatestVersion = "5.1.1";
                    break;
                case IPodFamily.iPod_Touch_4:
                    this._deviceScreenAppCount = 16;
                    this.LatestVersion = "6.1.6";
                    break;
                // iPod_Touch_5 sets only the version string, so its screen count stays 0, unlike
                // the older touches above.
                case IPodFamily.iPod_Touch_5:
                    this.LatestVersion = "9.3.5";
                    break;
                // The first iPhone through iPhone_4S get 16 screen icons with a version string.
                // Within the iPhone_4 case the assignment order is reversed, which has no effect
                // on the result.
                case IPodFamily.iPhone:
                    this._deviceScreenAppCount = 16;
                    this.LatestVersion = "3.1.3";
                    break;
                case IPodFamily.iPhone_3G:
                    this._deviceScreenAppCount = 16;
                    this.LatestVersion = "4.2.1";
                    break;
                case IPodFamily.iPhone_3GS:
                    this._deviceScreenAppCount = 16;
                    this.LatestVersion = "6.1.6";
                    break;
                case IPodFamily.iPhone_4:
                    this.LatestVersion = "7.1.2";
                    this._deviceScreenAppCount = 16;
                    break;
                case IPodFamily.iPhone_4S:
                    this._deviceScreenAppCount = 16;
                    this.LatestVersion = "9.3.5";
                    break;
                // iPhone_5 and iPhone_5C set only LatestVersion, leaving both icon counts at 0.
                case IPodFamily.iPhone_5:
                    this.LatestVersion = "10.3.3";
                    break;
                case IPodFamily.iPhone_5C:
                    this.LatestVersion = "10.3.3";
                    break;
                // From here through iPhone_12_Pro_Max each case sets only 24 screen icons.
                // LatestVersion stays null and the home count stays 0, so a caller must handle a
                // null version.
                case IPodFamily.iPhone_6_Plus:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_6:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_6S:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_6S_Plus:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_7:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_7_Plus:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_8:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_8_Plus:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_X:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_XR:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_XS:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_XS_Max:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_11:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_11_Pro:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_11_Pro_Max:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_SE_GEN2:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_12_Mini:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_12:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_12_Pro:
                    this._deviceScreenAppCount = 24;
                    break;
                case IPodFamily.iPhone_12_Pro_Max:
                    this._deviceScreenAppCount = 24;
                    break;
                // iPad_1 is the only iPad case that also sets a screen icon count; it sets all
                // three fields.
                case IPodFamily.iPad_1:
                    this._deviceScreenAppCount = 24;
                    this._deviceHomeAppCount = 6;
                    this.LatestVersion = "5.1.1";
                    break;
                // These iPad cases set the home count to 6 plus a version string, but leave the
                // screen count at 0.
                case IPodFamily.iPad_2:
                    this._deviceHomeAppCount = 6;
                    this.LatestVersion = "9.3.5";
                    break;
                case IPodFamily.iPad_3:
                    this._deviceHomeAppCount = 6;
                    this.LatestVersion = "9.3.5";
                    break;
                case IPodFamily.iPad_4:
                    this._deviceHomeAppCount = 6;
                    this.LatestVersion = "10.3.3";
                    break;
                // The remaining iPad cases set only the home count to 6. Both the screen count and
                // LatestVersion stay at 0 and null.
                case IPodFamily.iPad_Air:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_Air2:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_5:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_mini:
                    this._deviceHomeAppCount = 6;
                    this.LatestVersion = "9.3.5";
                    break;
                case IPodFamily.iPad_mini_2:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_mini_3:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_mini_4:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_Pro_9_7_GEN1:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_Pro_12_9_GEN1:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_Pro_12_9_GEN2:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_Pro_10_5_GEN2:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_Pro_11_GEN1:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_Pro_12_9_GEN3:
                    this._deviceHomeAppCount = 6;
                    break;
                // Stacked labels share one body, so both listed families get the same value.
                case IPodFamily.iPad_Pro_11_GEN2:
                case IPodFamily.iPad_Pro_11_GEN3:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_Pro_12_9_GEN4:
                case IPodFamily.iPad_Pro_12_9_GEN5:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_mini_5:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_Air3:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_6:
                    this._deviceHomeAppCount = 6;
                    break;
                case IPodFamily.iPad_7:
                    this._deviceHomeAppCount = 6;
                    break;
                // iPad_Air4 and iPad_8 have cases with no assignments. They end with the same 0, 0
                // and null as a family that has no case at all.
                case IPodFamily.iPad_Air4:
                    break;
                case IPodFamily.iPad_8:
                    break;
            }
            // The second switch fills the media fields. Each case assigns all fifteen and returns,
            // so no later code in Init runs after a match. A family with no case here keeps false,
            // 0 and the enum default for every media field.
            switch (iPodFamily)
            {
                // Audio-only profile: MP3 support, no AAC, every video field zeroed, and both
                // audio formats set to Unknown.
                case IPodFamily.iPod_Gen1_Gen2:
                case IPodFamily.iPod_Gen3:
                    this.IsSupportMPEG4 = false;
                    this.MPEG4VideoMaxBitrate = 0L;
                    this.MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    this.MPEG4AudioMaxBitrate = 0L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.Unknown;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 0;
                    this.ScreenHeight = 0;
                    this.VideoMaxWidth = 0;
                    this.VideoMaxHeight = 0;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = false;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // Same audio-only profile as the case above, except that AAC is supported.
                case IPodFamily.iPod_Mini:
                case IPodFamily.iPod_Gen4:
                case IPodFamily.iPod_Gen4_2:
                case IPodFamily.iPod_Nano_Gen1:
                case IPodFamily.iPod_Nano_Gen2:
                    this.IsSupportMPEG4 = false;
                    this.MPEG4VideoMaxBitrate = 0L;
                    this.MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    this.MPEG4AudioMaxBitrate = 0L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.Unknown;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 0;
                    this.ScreenHeight = 0;
                    this.VideoMaxWidth = 0;
                    this.VideoMaxHeight = 0;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // The first profile with video. Its H.264 limit of 768000 is lower than its MPEG-4
                // limit of 2500000, so the codec chosen changes the allowed rate. Screen 320x240,
                // video up to 800x600.
                case IPodFamily.iPod_Gen5:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 768000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 320;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 800;
                    this.VideoMaxHeight = 600;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // Same as iPod_Gen5 except the H.264 limit, which is 1500000 instead of 768000.
                case IPodFamily.iPod_Classic:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 1500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 320;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 800;
                    this.VideoMaxHeight = 600;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // Both codecs share the 2500000 video limit here. Screen and video sizes match the
                // two cases above.
                case IPodFamily.iPod_Nano_Gen4:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 320;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 800;
                    this.VideoMaxHeight = 600;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // MPEG-4 only: H.264 is off, its bitrates are 0 and its format is Unknown. Screen
                // and video sizes match iPod_Nano_Gen4.
                case IPodFamily.iPod_Nano_Gen3:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.Unknown;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 320;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 800;
                    this.VideoMaxHeight = 600;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // A wider 376x240 screen. The video limit of 768x576 replaces the 800x600 used by
                // the earlier video iPods.
                case IPodFamily.iPod_Nano_Gen5:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 376;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 768;
                    this.VideoMaxHeight = 576;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // A 432x240 screen with a 720x576 video limit. The codec values match
                // iPod_Nano_Gen5.
                case IPodFamily.iPod_Nano_Gen7:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 2500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 432;
                    this.ScreenHeight = 240;
                    this.VideoMaxWidth = 720;
                    this.VideoMaxHeight = 576;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // These four families share the audio-only profile with AAC, identical to the
                // iPod_Mini group above.
                case IPodFamily.iPod_Nano_Gen6:
                case IPodFamily.iPod_Shuffle_Gen2:
                case IPodFamily.iPod_Shuffle_Gen3:
                case IPodFamily.iPod_Shuffle_Gen4:
                    this.IsSupportMPEG4 = false;
                    this.MPEG4VideoMaxBitrate = 0L;
                    this.MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    this.MPEG4AudioMaxBitrate = 0L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.Unknown;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 0;
                    this.ScreenHeight = 0;
                    this.VideoMaxWidth = 0;
                    this.VideoMaxHeight = 0;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // Same audio-only profile without AAC as iPod_Gen1_Gen2 and iPod_Gen3, kept as a
                // separate case.
                case IPodFamily.iPod_Shuffle_Gen1:
                    this.IsSupportMPEG4 = false;
                    this.MPEG4VideoMaxBitrate = 0L;
                    this.MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    this.MPEG4AudioMaxBitrate = 0L;
                    this.IsSupportH264 = false;
                    this.H264VideoMaxBitrate = 0L;
                    this.H264AudioFormat = MediaFormatEnum.Unknown;
                    this.H264AudioMaxBitrate = 0L;
                    this.ScreenWidth = 0;
                    this.ScreenHeight = 0;
                    this.VideoMaxWidth = 0;
                    this.VideoMaxHeight = 0;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = false;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // H.264 as on the original iPhone below. MPEG4VideoMaxBitrate is assigned last
                // in this case, after the H.264 fields.
                case IPodFamily.iPod_Touch_1:
                case IPodFamily.iPod_Touch_2:
                case IPodFamily.iPod_Touch_3:
                case IPodFamily.iPhone_3G:
                case IPodFamily.iPhone_3GS:
                    // The fifteen values assigned here equal those of the IPodFamily.iPhone case
                    // field for field. Because the two cases are separate, editing one leaves the
                    // other unchanged.
                    this.IsSupportMPEG4 = true;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 1500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.ScreenWidth = 480;
                    this.ScreenHeight = 320;
                    this.VideoMaxWidth = 640;
                    this.VideoMaxHeight = 480;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // Screen 480x320 with a 640x480 video limit. H.264 is capped at 1500000, below the
                // 2500000 MPEG-4 limit.
                case IPodFamily.iPhone:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 1500000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 480;
                    this.ScreenHeight = 320;
                    this.VideoMaxWidth = 640;
                    this.VideoMaxHeight = 480;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // Screen 960x640 with a 1920x1080 video limit. The H.264 limit jumps to 31192000,
                // the value every later video case uses.
                case IPodFamily.iPod_Touch_4:
                case IPodFamily.iPhone_4:
                case IPodFamily.iPhone_4S:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 31192000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 960;
                    this.ScreenHeight = 640;
                    this.VideoMaxWidth = 1920;
                    this.VideoMaxHeight = 1080;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // One profile for twenty-three families, from iPod_Touch_5 through the iPhone 11
                // models. All of them get the same 1136x640 screen and a 1920x1280 video limit,
                // whatever their actual model.
                case IPodFamily.iPod_Touch_5:
                case IPodFamily.iPod_Touch_6:
                case IPodFamily.iPod_Touch_7:
                case IPodFamily.iPhone_5:
                case IPodFamily.iPhone_5C:
                case IPodFamily.iPhone_5S:
                case IPodFamily.iPhone_6:
                case IPodFamily.iPhone_6_Plus:
                case IPodFamily.iPhone_6S:
                case IPodFamily.iPhone_6S_Plus:
                case IPodFamily.iPhone_SE:
                case IPodFamily.iPhone_7:
                case IPodFamily.iPhone_7_Plus:
                case IPodFamily.iPhone_8:
                case IPodFamily.iPhone_8_Plus:
                case IPodFamily.iPhone_SE_GEN2:
                case IPodFamily.iPhone_X:
                case IPodFamily.iPhone_XR:
                case IPodFamily.iPhone_XS:
                case IPodFamily.iPhone_XS_Max:
                case IPodFamily.iPhone_11:
                case IPodFamily.iPhone_11_Pro:
                case IPodFamily.iPhone_11_Pro_Max:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 31192000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 1136;
                    this.ScreenHeight = 640;
                    this.VideoMaxWidth = 1920;
                    this.VideoMaxHeight = 1280;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // The first case whose video limit equals its screen size, at 2340x1080. The codec
                // values match the group above.
                case IPodFamily.iPhone_12_Mini:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 31192000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 2340;
                    this.ScreenHeight = 1080;
                    this.VideoMaxWidth = 2340;
                    this.VideoMaxHeight = 1080;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // iPhone_12 and iPhone_12_Pro share 2532x1170 for both the screen and the video
                // limit.
                case IPodFamily.iPhone_12:
                case IPodFamily.iPhone_12_Pro:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 31192000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 2532;
                    this.ScreenHeight = 1170;
                    this.VideoMaxWidth = 2532;
                    this.VideoMaxHeight = 1170;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // 2778x1284 for both the screen and the video limit; otherwise the same as the
                // other iPhone 12 cases.
                case IPodFamily.iPhone_12_Pro_Max:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 31192000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 2778;
                    this.ScreenHeight = 1284;
                    this.VideoMaxWidth = 2778;
                    this.VideoMaxHeight = 1284;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // The first iPad and the mini models share a 1024x768 screen and a 1920x1280 video
                // limit.
                case IPodFamily.iPad_1:
                case IPodFamily.iPad_2:
                case IPodFamily.iPad_mini:
                case IPodFamily.iPad_mini_2:
                case IPodFamily.iPad_mini_3:
                case IPodFamily.iPad_mini_4:
                case IPodFamily.iPad_mini_5:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 31192000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 1024;
                    this.ScreenHeight = 768;
                    this.VideoMaxWidth = 1920;
                    this.VideoMaxHeight = 1280;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
                // All other listed iPads get a 2048x1536 screen. Their video limit of 1920x1280 is
                // smaller than the screen on both axes, so a caller cannot take the screen size as
                // a video bound.
                case IPodFamily.iPad_3:
                case IPodFamily.iPad_4:
                case IPodFamily.iPad_Air:
                case IPodFamily.iPad_Air2:
                case IPodFamily.iPad_Air3:
                case IPodFamily.iPad_Air4:
                case IPodFamily.iPad_5:
                case IPodFamily.iPad_6:
                case IPodFamily.iPad_7:
                case IPodFamily.iPad_8:
                case IPodFamily.iPad_Pro_12_9_GEN1:
                case IPodFamily.iPad_Pro_9_7_GEN1:
                case IPodFamily.iPad_Pro_11_GEN1:
                case IPodFamily.iPad_Pro_12_9_GEN2:
                case IPodFamily.iPad_Pro_10_5_GEN2:
                case IPodFamily.iPad_Pro_11_GEN2:
                case IPodFamily.iPad_Pro_12_9_GEN3:
                case IPodFamily.iPad_Pro_11_GEN3:
                case IPodFamily.iPad_Pro_12_9_GEN4:
                case IPodFamily.iPad_Pro_12_9_GEN5:
                    this.IsSupportMPEG4 = true;
                    this.MPEG4VideoMaxBitrate = 2500000L;
                    this.MPEG4AudioFormat = MediaFormatEnum.AAC;
                    this.MPEG4AudioMaxBitrate = 160000L;
                    this.IsSupportH264 = true;
                    this.H264VideoMaxBitrate = 31192000L;
                    this.H264AudioFormat = MediaFormatEnum.AAC;
                    this.H264AudioMaxBitrate = 160000L;
                    this.ScreenWidth = 2048;
                    this.ScreenHeight = 1536;
                    this.VideoMaxWidth = 1920;
                    this.VideoMaxHeight = 1280;
                    this.IsSupportMP3 = true;
                    this.IsSupportAAC = true;
                    this.AudioMaxBitrate = 320000L;
                    return;
            }
        }
    }
}

/*
 * Defines the enums for reading media information: a bit set of detectable stream kinds, stream
 * kind indexes, file options, info kinds and info options.
 */
using System;

namespace GarviVo.Converter.MediaInfo
{
    #region -- 这个枚举概括了, 所有能检测的流类型;  说明该影片中，可检测到的那些流的类型 --
    public enum MediaTypes
    {
     None=0,
     Audio=1,//很多电影不只一个音轨（不同语言）
     Video=2,//电影有时不止一个视音轨，比如正片加花絮
     /// <summary>
     /// AudioAndVideo is 1 | 2 = 3; the other non-zero members are single bits, so combinations can
     /// be tested with &amp;.
     /// </summary>
     AudioAndVideo=Audio|Video,
     Photo=4,//目前没见到个照片作为显示用途，是做背景
     Text=8,//在影片中看到字幕之类的，应该是这个类型
     Chapters=16, //对提取的电影来讲，没发现带章节信息过
     MenuCount=32 //我看到的全是0
    }
    #endregion
    #region -- 定义有哪些流类型，应该与上面的枚举声明对应 --
    /// <summary>
    /// StreamKind uses plain ordinals (Video 1, Audio 2), which do not match the MediaTypes bit
    /// values (Audio 1, Video 2).
    /// </summary>
    public enum StreamKind
    {
        General,
        Video,
        Audio,
        Text,
        Chapters,
        Image,
    }
    #endregion

    #region --此枚举包含---
    public enum InfoFileOptions
    {
        /// <summary>
        /// Apart from Nothing, the options are distinct bits 1, 2 and 4.
        /// </summary>
        FileOption_Nothing = 0,
        FileOption_NoRecursive=1,
        //Do not analyze recursively (if a directory)
        FileOption_CloseAll=2,
        //Close the files not used
        FileOption_Max=4
    };
   #endregion

   #region -- 这个枚举包含的都是字符串参数 --
    public enum InfoKind
    {
        Name=0,
        Text=1,
        Measure=2,
        Options=3,
        NameText=4,
        MeasureText=5,
        Info=6,
        HowTo=7
    };

   #endregion

   #region --Format/Info = Full info about format (DEFAULT) Format/Info/Version--
   public enum InfoOptions
   {
       ShowInInform=0,
       Support=1,
       ShowInSupported = 2,
       TypeOfValue = 3
    };
  #endregion
}

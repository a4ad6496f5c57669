/*
 * Ringtone lengths of 25 or 40, with -1 for the rest.
 */
namespace GarviVo.Converter.DeviceConfig
{
    /// <summary>
    /// 可以设置多个铃声的固件
    /// </summary>
    public enum RingtoneSizeEnum
    {
        SecRest = -1,
        Sec25 = 25,
        Sec40 = 40
    }



}

/*
 * Lists device families, with unknown as 0.
 */
namespace GarviVo.IPodDevice.FileSystems
{
    public enum DeviceTypeEnum
    {
        unknown,
        iPhone,
        iPhonex,
        iPodTouch,
        iPod,
        iPad,
        Android,
        iPhone14Pro
    }
}

/*
 * Device families numbered by position, so default(DeviceType) is iPad, value 0.
 */
using GarviVo.Transfer;
using GarviVo.Parsers.Backup;

namespace GarviVo.Transfer.Util.Photo
{
    public enum DeviceType { iPad, iPhone, iPod };
}

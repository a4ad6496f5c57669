/*
 * Defines index enums for device hardware facts: raw system configuration fields, other device
 * info, camera serials and battery readings.
 */
using GarviVo.Transfer.Util;

namespace GarviVo.Parsers.DeviceTools
{
    /// <summary>
    ///  定义原始数据字段枚举
    /// </summary>
    public enum SyscfgEnum
    {
        DeviceModelType=0,//设备型号类别
        TotalDiskCapacityType=1,//总的存储容量
        ModelNumberType=2,//产品批次
        RegulatoryModelNumberType=3,
        RegionInfoType=4,
        BatteryNumberType=5,//电池批次
        BluetoothAddressType=6, //蓝牙地址
        EthernetAddressType=7,////以太网地址（有线连线，对laptop）ipad手机都没用
        WifiAddressType=8,  //无线
        MLBSerialNumberType=9, //在paper上的打印的序列号，IPhone4有，其是4不同
        FrontCameCaptityraModuleSerialNumStringType=10, //手机前置摄像头
        BackCameraModuleSerialNumStringType=11,////手机摄像头，ipad 3的摄像头也在这个
        SerialNumberType=12, //机身那的编号
        AppleMesaNumber=13,//TouchID
    }

    /// <summary>
    /// DevOtherInfoEnum repeats SyscfgEnum's values 0 to 13 member for member and adds DeviceColor
    /// at 14, so the two index spaces line up.
    /// </summary>
    public enum DevOtherInfoEnum
    {
        DeviceModelType=0,
        TotalDiskCapacity=1,
        ModelNumber=2,
        RegulatoryModelNumber=3,
        RegionInfo=4,
        BatteryNumberType=5,
        BluetoothAddress=6,
        EthernetAddress=7,
        WifiAddress=8,
        MLBSerialNumber=9,
        FrontCameCaptityraModuleSerialNumString=10,
        BackCameraModuleSerialNumString=11,
        SerialNumber=12,
        AppleMesaNumber=13,
        DeviceColor=14,
    }

    /// <summary>
    /// The camera indexes run back-then-front, the reverse of SyscfgEnum, where front is 10 and
    /// back is 11.
    /// </summary>
    public enum CameraInfoEnum
    {
        BackCameraModuleSerialNumString=0,
        FrontCameraModuleSerialNumString=1,
    }

    /// <summary>
    /// Battery reading indexes run from 0 to 9 with no gaps.
    /// </summary>
    public enum PowerInfoEnum
    {
        Serial=0,
        BootVoltage=1,
        Voltage=2,
        CycleCount=3,
        DesignCapacity=4,
        InstantAmperage=5,
        Temperature=6,
        NominalChargeCapacity=7,
        AppleRawCurrentCapacity=8,
        UsageRate=9,
    }
}

/*
 * Reads hardware and configuration details from a connected phone and serves them through typed
 * lookups. LoadDeviceInfo drives the sequence: it opens a diagnostics session, fetches IORegistry
 * replies for power, camera and the AppleMesa entry, closes the session, then parses the raw
 * syscfg blob by scanning for four-byte tags. Results land in four dictionaries held as fields,
 * which the GetDeviceProp overloads read and convert, falling back to a caller-supplied default.
 * Two date helpers turn characters of a serial string into a week-aligned date, with GetDateWeek
 * snapping each year or half-year start to a Sunday.
 */
using IPhoneConnector;
using iPodConnectUtilities.PodPublic.Models.InfoModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ToolsHelper.SysLog;

namespace GarviVo.Parsers.DeviceTools
{
    /// <summary>
    /// LoadDeviceInfo must run before the GetDeviceProp overloads return anything but their
    /// defaults, because every dictionary they read is filled only there.
    /// </summary>
    public class DeviceInfoTools
    {

        #region Base Property
        /// <summary>
        /// Held so StartDiagnostics can fall back to its file system provider, and so model name
        /// and family can be read from its DeviceInfo.
        /// </summary>
        private IPod _ipod;
        /// <summary>
        /// Starts as the pod's iPhoneObject; StartDiagnostics replaces it when that is null, and
        /// later calls reuse the replacement.
        /// </summary>
        private IPhone _iphone;
        /// <summary>
        /// Raw IORegistry reply for the power source entry; values sit under its Diagnostics,
        /// IORegistry path and are read through GetDiagnosticsProperty.
        /// </summary>
        private Dictionary<string, object> _powerInfoDict;
        /// <summary>
        /// Reply from the first camera entry class that answered with a Diagnostics key, or the
        /// last reply tried when none did.
        /// </summary>
        private Dictionary<string, object> _cameraInfoDict;
        /// <summary>
        /// Values parsed from the syscfg blob, keyed by SyscfgEnum names; stays null when no blob
        /// was returned, so SyscfgEnum lookups give their defaults.
        /// </summary>
        private Dictionary<string, object> _syscfgDataDict; // syscfgData
        /// <summary>
        /// Keyed by DevOtherInfoEnum names plus every key the device info call returns; recreated
        /// at the start of each LoadDeviceInfo.
        /// </summary>
        private Dictionary<string, object> _syscfgDataReadDict; // syscfgData

        #endregion

        /// <summary>
        /// DeviceInfoTools .ctor
        /// </summary>
        /// <param name="pod"></param>
        public DeviceInfoTools(IPod pod)
        {
            _ipod = pod;
            // The pod is dereferenced here, so a null pod throws in the constructor before the
            // null check in StartDiagnostics can apply.
            _iphone = _ipod.iPhoneObject;
        }

        /// <summary>
        /// 获取前需先启动
        /// </summary>
        public bool StartDiagnostics()
        {
            if (_ipod == null)
            {
                return false;
            }

            // The provider found here is stored in the field, so CloseDiagnostics and the syscfg
            // read use the same phone object.
            if (_iphone == null)
            {
                _iphone = _ipod.FileSystem.GetProvider() as IPhone;
            }

            // A disconnected phone returns false without trying to start a session.
            if (_iphone == null || !_iphone.IsConnected)
            {
                return false;
            }

            if (_iphone.StartDiagnostics())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取后需关闭
        /// </summary>
        public void CloseDiagnostics()
        {
            // Safe to call after a failed start: it does nothing when there is no phone or it is
            // disconnected.
            if (_iphone != null && _iphone.IsConnected)
            {
                _iphone.CloseDiagnostics();
            }
        }

        /// <summary>
        /// 装载获设备信息
        /// </summary>
        public void LoadDeviceInfo()
        {
            // Fresh dictionary on every load, so values from an earlier load are not mixed into
            // this one; the power and camera fields are not reset and keep their earlier values
            // when the session fails to start.
            _syscfgDataReadDict = new Dictionary<string, object>();
            // The three IORegistry reads rely on StartDiagnostics having set a connected _iphone,
            // since none of them checks it for null.
            if (StartDiagnostics())
            {
                // PowerInfo
                LoadPowerInfo();

                LoadCameraInfo();
                LoadAppleMesa();
            }

            // Called whether or not the start succeeded.
            CloseDiagnostics();

            // The config blob is read after the diagnostics session has been closed. If it is
            // null, or there is no phone, AnalyzeSyscfgData leaves _syscfgDataDict unset and the
            // SyscfgEnum lookups return their defaults.
            byte[] syscfgData = _iphone?.GetSyscfgData();
            AnalyzeSyscfgData(syscfgData);

            // Get ReleaseDate
            string serialNumber = GetDeviceProp(CameraInfoEnum.BackCameraModuleSerialNumString, "");
            // Each part serial is passed with a type number that appears only in the error log
            // when parsing fails.
            if (!string.IsNullOrEmpty(serialNumber))
            {
                GetHardwareReleaseDate(serialNumber, 4);
            }

            serialNumber = GetDeviceProp(CameraInfoEnum.FrontCameraModuleSerialNumString, "");
            if (!string.IsNullOrEmpty(serialNumber))
            {
                GetHardwareReleaseDate(serialNumber, 3);
            }

            serialNumber = GetDeviceProp(PowerInfoEnum.Serial, "");
            if (!string.IsNullOrEmpty(serialNumber))
            {
                GetHardwareReleaseDate(serialNumber, 2);
            }

            // The week found in the serial is written back through this ref argument.
            int week = 0;
            GetDeviceReleaseDate(_iphone?.SerialNumber, ref week);

            // tool info
            LoadDevOtherInfo();
        }

        /// <summary>
        /// 装载PowerInfo
        /// </summary>
        void LoadPowerInfo()
        {
            // Both keys are needed: Request selects the IORegistry query and EntryClass picks the
            // registry entry whose properties come back.
            var dict = new Dictionary<string, object>();
            dict.Add("Request", "IORegistry");
            dict.Add("EntryClass", "IOPMPowerSource");
            _powerInfoDict = _iphone.GetDeviceInfo(dict) as Dictionary<string, object>;
        }

        /// <summary>
        /// 装载CameraInfo
        /// </summary>
        void LoadCameraInfo()
        {
            var dict = new Dictionary<string, object>();
            dict.Add("Request", "IORegistry");
            dict.Add("EntryClass", "AppleH10CamIn");
            var cameraInfo = _iphone.GetDeviceInfo(dict) as Dictionary<string, object>;
            // The same request dictionary is reused with EntryClass swapped, walking from
            // AppleH10CamIn down to AppleH6CamIn until a reply has a Diagnostics key.
            if (cameraInfo == null || !cameraInfo.ContainsKey("Diagnostics"))
            {
                dict["EntryClass"] = "AppleH9CamIn";
                cameraInfo = _iphone.GetDeviceInfo(dict) as Dictionary<string, object>;
            }
            if (cameraInfo == null || !cameraInfo.ContainsKey("Diagnostics"))
            {
                dict["EntryClass"] = "AppleH8CamIn";
                cameraInfo = _iphone.GetDeviceInfo(dict) as Dictionary<string, object>;
            }
            if (cameraInfo == null || !cameraInfo.ContainsKey("Diagnostics"))
            {
                dict["EntryClass"] = "AppleH7CamIn";
                cameraInfo = _iphone.GetDeviceInfo(dict) as Dictionary<string, object>;
            }
            if (cameraInfo == null || !cameraInfo.ContainsKey("Diagnostics"))
            {
                dict["EntryClass"] = "AppleH6CamIn";
                cameraInfo = _iphone.GetDeviceInfo(dict) as Dictionary<string, object>;
            }
            // If no class answered with Diagnostics, whatever the last call returned is kept, and
            // camera lookups then return defaults because GetDiagnosticsProperty finds no
            // Diagnostics key.
            _cameraInfoDict = cameraInfo;
        }

        /// <summary>
        /// Stores the AppleMesa serial as uppercase hex under DevOtherInfoEnum.AppleMesaNumber;
        /// nothing is stored when the reply or its SerialNumber bytes are missing.
        /// </summary>
        void LoadAppleMesa()
        {
            var dict = new Dictionary<string, object>();
            dict.Add("Request", "IORegistry");
            dict.Add("EntryClass", "AppleMesa");
            var cameraInfo = _iphone.GetDeviceInfo(dict) as Dictionary<string, object>;
            if (cameraInfo != null)
            {
                // The value is only used when it comes back as a byte array; any other type is
                // ignored.
                var serialBytes = GetDiagnosticsProperty(cameraInfo, "SerialNumber") as byte[];
                if (serialBytes != null)
                {
                    // Each byte becomes two hex digits, so a 16-byte serial yields a 32-character
                    // string.
                    var mesaNumber = FormatBytesToHex(serialBytes);
                    _syscfgDataReadDict.Clear();
                    _syscfgDataReadDict.Add(DevOtherInfoEnum.AppleMesaNumber.ToString(), mesaNumber);
                }
            }
            else
            {
                LogMessager.Write($"LoadAppleMesa is NULL", LogMessager.LogMessageType.Info);
            }
        }

        /// <summary>
        /// 装载其它Info信息
        /// </summary>
        void LoadDevOtherInfo()
        {
            // Every add below is guarded by ContainsKey, so the first writer of a key wins: a Mesa
            // number from LoadAppleMesa and the phone's SerialNumber take precedence over
            // same-named keys in the device info reply.
            if (_iphone != null)
            {
                string typeStr = DevOtherInfoEnum.SerialNumber.ToString();
                if (!_syscfgDataReadDict.ContainsKey(typeStr))
                {
                    _syscfgDataReadDict.Add(typeStr, _iphone.SerialNumber);
                }

                // Copies the whole device info reply into the read dictionary, skipping keys
                // already present.
                var deviceValues = _iphone.GetDeviceInfo();
                if (deviceValues != null)
                {
                    foreach (var item in deviceValues)
                    {
                        if (!_syscfgDataReadDict.ContainsKey(item.Key))
                        {
                            _syscfgDataReadDict.Add(item.Key, item.Value);
                        }
                    }
                }

                // The friendly name is stored under DeviceModelType only when no earlier step
                // supplied that key.
                if (_ipod != null && _ipod.DeviceInfo != null)
                {
                    typeStr = DevOtherInfoEnum.DeviceModelType.ToString();
                    if (!_syscfgDataReadDict.ContainsKey(typeStr))
                    {
                        _syscfgDataReadDict.Add(typeStr, _ipod.DeviceInfo.FriendlyName);
                    }
                }
            }

            //PowerInfo
            string batterySerial = GetDeviceProp(PowerInfoEnum.Serial, "");
            // The battery and camera serials come from the power and camera replies, so they are
            // present only when those reads succeeded.
            if (!string.IsNullOrEmpty(batterySerial))
            {
                string typeStr = DevOtherInfoEnum.BatteryNumberType.ToString();
                if (!_syscfgDataReadDict.ContainsKey(typeStr))
                {
                    _syscfgDataReadDict.Add(typeStr, batterySerial);
                }
            }

            // CameraInfo
            string backCameraSerial = GetDeviceProp(CameraInfoEnum.BackCameraModuleSerialNumString, "");
            if (!string.IsNullOrEmpty(backCameraSerial))
            {
                string typeStr = DevOtherInfoEnum.BackCameraModuleSerialNumString.ToString();
                if (!_syscfgDataReadDict.ContainsKey(typeStr))
                {
                    _syscfgDataReadDict.Add(typeStr, backCameraSerial);
                }
            }

            string frontCameraSerial = GetDeviceProp(CameraInfoEnum.FrontCameraModuleSerialNumString, "");
            if (!string.IsNullOrEmpty(frontCameraSerial))
            {
                // The key name is taken from DevOtherInfoEnum as written, so lookups must use that
                // same enum member.
                string typeStr = DevOtherInfoEnum.FrontCameCaptityraModuleSerialNumString.ToString();
                if (!_syscfgDataReadDict.ContainsKey(typeStr))
                {
                    _syscfgDataReadDict.Add(typeStr, frontCameraSerial);
                }
            }
        }

        /// <summary>
        /// 装载SyscfgData
        /// </summary>
        /// <param name="syscfgData"></param>
        void AnalyzeSyscfgData(byte[] syscfgData)
        {
            // With no blob, _syscfgDataDict stays null and LoadSyscfgOther is skipped as well.
            if (syscfgData == null) return;

            // note info
            byte[] noteMrSn = Encoding.UTF8.GetBytes("mNrS");
            byte[] noteBLM = Encoding.UTF8.GetBytes("#BLM");
            byte[] noteMod = Encoding.UTF8.GetBytes("#doM");
            byte[] noteRegionInfo = Encoding.UTF8.GetBytes("ngeR");
            byte[] noteModNum = Encoding.UTF8.GetBytes("#dMR");
            byte[] noteBlAdd = Encoding.UTF8.GetBytes("caMB");
            byte[] noteEtAdd = Encoding.UTF8.GetBytes("caME");
            byte[] noteWiAdd = Encoding.UTF8.GetBytes("caMW");
            byte[] noteBatSn = Encoding.UTF8.GetBytes("ttaB");
            byte[] noteBabSn = Encoding.UTF8.GetBytes("SMCB");
            byte[] noteFabSn = Encoding.UTF8.GetBytes("SMCF");
            byte[] noteSn = Encoding.UTF8.GetBytes("NrSN");

            // The dictionary is created only once a blob exists, which is what lets SyscfgEnum
            // lookups tell "never parsed" from "parsed but missing".
            _syscfgDataDict = new Dictionary<string, object>();

            // Each byte is compared with the first byte of every tag; only a first-byte hit pays
            // for the full tag comparison in GetSyscfgValue.
            for (int i = 0; i < syscfgData.Length; i++)
            {
                byte dataItem = syscfgData[i];
                // dataItem is captured before any call, so when a match advances i, the remaining
                // checks in this same pass test bytes at the new position.
                if (noteMrSn[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.SerialNumberType, syscfgData, noteMrSn, 12, ref i);
                }

                if (noteBLM[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.MLBSerialNumberType, syscfgData, noteBLM, 16, ref i);
                }

                if (noteMod[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.ModelNumberType, syscfgData, noteMod, 5, ref i);
                }

                if (noteRegionInfo[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.RegionInfoType, syscfgData, noteRegionInfo, 4, ref i);
                }

                if (noteModNum[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.RegulatoryModelNumberType, syscfgData, noteModNum, 5, ref i);
                }

                // The three tags read with type 1 share a first byte, so each is tried in turn and
                // only the one whose four bytes match stores a value.
                if (noteBlAdd[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.BluetoothAddressType, syscfgData, noteBlAdd, 6, ref i, 1);
                }

                if (noteEtAdd[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.EthernetAddressType, syscfgData, noteEtAdd, 6, ref i, 1);
                }

                if (noteWiAdd[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.WifiAddressType, syscfgData, noteWiAdd, 6, ref i, 1);
                }

                if (noteBatSn[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.BatteryNumberType, syscfgData, noteBatSn, 4, ref i, 2);
                }

                if (noteBabSn[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.BackCameraModuleSerialNumStringType, syscfgData, noteBabSn, 4, ref i, 2);
                }

                if (noteFabSn[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.FrontCameCaptityraModuleSerialNumStringType, syscfgData, noteFabSn, 4, ref i, 2);
                }

                // Type 3 resolves the value through a pointer inside the blob instead of reading
                // bytes right after the tag.
                if (noteSn[0] == dataItem)
                {
                    GetSyscfgValue(SyscfgEnum.AppleMesaNumber, syscfgData, noteSn, 5, ref i, 3);
                }
            }

            // Runs after the scan so values parsed from the blob are not overwritten by the
            // fallbacks there.
            LoadSyscfgOther();
        }

        /// <summary>
        /// 装载Syscfg的其它信息
        /// </summary>
        void LoadSyscfgOther()
        {
            // Iphone Info
            var info = _iphone._dic;
            // Both fallbacks write only when the scan left the key absent.
            if (info != null)
            {
                // 容量
                if (!_syscfgDataDict.ContainsKey(SyscfgEnum.TotalDiskCapacityType.ToString()))
                {
                    if (info.ContainsKey("TotalDiskCapacity"))
                    {
                        _syscfgDataDict[SyscfgEnum.TotalDiskCapacityType.ToString()] = info["TotalDiskCapacity"];
                    }
                }
            }

            if (!_syscfgDataDict.ContainsKey(SyscfgEnum.DeviceModelType.ToString()))
            {
                if (_ipod != null && _ipod.DeviceInfo != null)
                {
                    _syscfgDataDict[SyscfgEnum.DeviceModelType.ToString()] = _ipod.DeviceInfo.Family;
                }
            }
        }

        /// <summary>
        /// 获取长度
        /// </summary>
        int GetBytesLen(byte[] bytes)
        {
            // BitConverter reads four bytes in the host's byte order; a null or short array
            // throws, and the catch turns that into 0.
            try
            {
                return BitConverter.ToInt32(bytes, 0);
            }
            catch (Exception)
            {
            }

            return 0;
        }

        /// <summary>
        /// 获取syscfg的值
        /// </summary>
        /// <param name="type">取值方式 0表示UTF8 1表示 16进制mac地址 2偏移 3数组反转</param>
        string GetSyscfgValue(SyscfgEnum syscfgEnum, byte[] syscfgData, byte[] noteBytes, int valLen, ref int cfgIdx, int type = 0)
        {
            string val = "";
            // Every tag is four bytes, so tagLength is 4 and a value starts four bytes after the
            // tag's first byte.
            int tagLength = noteBytes.Length;
            // Null when fewer than four bytes remain, which CompareBytes treats as a mismatch.
            var foundTag = GetNextBytes(syscfgData, cfgIdx, tagLength);
            if (CompareBytes(foundTag, noteBytes))
            {
                // Only types 0 and 1 move cfgIdx past the value; types 2 and 3 leave it, so the
                // scan continues one byte after the tag start.
                if (type == 0 || type == 1)
                {
                    val = GetUTF8Or16Value(syscfgData, tagLength, valLen, ref cfgIdx, type);
                }
                else if (type == 2)
                {
                    val = GetOffsetValue(syscfgData, tagLength, valLen, ref cfgIdx);
                }
                else if (type == 3)
                {
                    val = GetAppleMesaNumber(syscfgData, tagLength, valLen, ref cfgIdx);
                }
            }

            // The first non-empty value for a key is kept; later occurrences of the same tag are
            // read but not stored.
            if (!string.IsNullOrEmpty(val) && !_syscfgDataDict.ContainsKey(syscfgEnum.ToString()))
            {
                _syscfgDataDict.Add(syscfgEnum.ToString(), val);
            }

            return val;
        }

        /// <summary>
        /// 获取下一个长度
        /// </summary>
        byte[] GetNextBytes(byte[] bytes, int startIdx, int len)
        {
            // With len zero the loop copies nothing and an empty, non-null array is returned.
            byte[] nbytes = new byte[len];
            int j = 0;
            // Copies at most len bytes starting at startIdx.
            for (int i = startIdx; i < bytes.Length; i++)
            {
                if (j >= len)
                {
                    break;
                }

                nbytes[j] = bytes[i];
                j++;
            }

            // A short read returns null rather than a partial array, so callers can tell the blob
            // ran out.
            if (j != len)
            {
                nbytes = null;
            }

            return nbytes;
        }

        /// <summary>
        /// 获取偏移的值
        /// </summary>
        string GetOffsetValue(byte[] syscfgData, int len, int valLen, ref int cfgIdx)
        {
            string val = "";
            // After the tag come two four-byte integers, a length and then an absolute offset into
            // the blob; valLen is 4 for every caller here.
            byte[] lengthBytes = GetNextBytes(syscfgData, cfgIdx + len, valLen);
            byte[] offsetBytes = GetNextBytes(syscfgData, cfgIdx + len + valLen, valLen);
            // Example: a length of 12 and an offset of 300 make the next call read bytes 300 to
            // 311 and decode them as UTF-8.
            int valueLength = GetBytesLen(lengthBytes);
            int valueOffset = GetBytesLen(offsetBytes);
            // If either integer could not be read, GetBytesLen gives 0, so this returns an empty
            // array and the value decodes to an empty string.
            byte[] valueBytes = GetNextBytes(syscfgData, valueOffset, valueLength);
            if (valueBytes != null)
            {
                val = Encoding.UTF8.GetString(valueBytes);
            }

            return val;
        }

        /// <summary>
        /// GetUTF8或16Value
        /// </summary>
        string GetUTF8Or16Value(byte[] syscfgData, int len, int valLen, ref int cfgIdx, int type)
        {
            string val = "";
            // The value sits right after the four-byte tag.
            byte[] valueBytes = GetNextBytes(syscfgData, cfgIdx + len, valLen);
            if (valueBytes != null && valueBytes.Length == valLen)
            {
                if (type == 0)
                {
                    val = Encoding.UTF8.GetString(valueBytes);
                }
                else if (type == 1)
                {
                    val = FormatBytesTo16Str(valueBytes);
                }

                if (!string.IsNullOrEmpty(val))
                {
                    // Points cfgIdx at the value's last byte so the loop's i++ lands just past it;
                    // for a tag at 100 with a 12-byte value, cfgIdx becomes 115 and scanning
                    // resumes at 116.
                    cfgIdx = cfgIdx + (len + valLen - 1);
                }
            }

            return val;
        }

        /// <summary>
        /// 获取AppleMesaNumber的值
        /// </summary>
        string GetAppleMesaNumber(byte[] syscfgData, int len, int valLen, ref int cfgIdx)
        {
            // Four bytes after the tag are skipped; the next four bytes hold the pointer.
            int offsetPosition = cfgIdx + len + 4; // 4个8
            byte[] offsetBytes = GetNextBytes(syscfgData, offsetPosition, 4);
            // The stored pointer is shifted by four more bytes before the serial is read.
            int serialOffset = GetBytesLen(offsetBytes) + 4;
            // The serial is read as four four-byte words, each reversed before hex formatting; a
            // word past the end of the blob is null and adds nothing to the string.
            var part1 = ByteInvert(GetNextBytes(syscfgData, serialOffset, 4));
            var part2 = ByteInvert(GetNextBytes(syscfgData, serialOffset + 4, 4));
            var part3 = ByteInvert(GetNextBytes(syscfgData, serialOffset + 8, 4));
            var part4 = ByteInvert(GetNextBytes(syscfgData, serialOffset + 12, 4));
            return FormatBytesToHex(part1) + FormatBytesToHex(part2) + FormatBytesToHex(part3) + FormatBytesToHex(part4);
        }

        /// <summary>
        /// 格式化bytes
        /// </summary>
        string FormatBytesTo16Str(byte[] bytes)
        {
            // Uses "X" without padding, so bytes 0A and 1B format as "A:1B".
            string str = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // The last byte gets no trailing colon.
                    if (i == bytes.Length - 1)
                    {
                        str += bytes[i].ToString("X");
                    }
                    else
                    {
                        str += bytes[i].ToString("X") + ":";
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// 格式化bytes，每字节两位
        /// </summary>
        string FormatBytesToHex(byte[] bytes)
        {
            string str = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "X2" pads each byte to two digits, unlike FormatBytesTo16Str.
                    str += bytes[i].ToString("X2");

                }
            }

            return str;
        }

        /// <summary>
        /// 比较Bytes
        /// </summary>
        bool CompareBytes(byte[] b1, byte[] b2)
        {
            bool ret = false;
            // Reference equality covers two nulls and the same array passed twice.
            if (b1 == b2)
            {
                // 两个都是NULL吗？
                ret = true;
            }
            else if (b1 != null && b2 != null && b1.Length == b2.Length)
            {
                // ret starts false, so two empty arrays come out false; any differing byte stops
                // the loop with false.
                for (int i = 0; i < b1.Length; i++)
                {
                    if (b1[i] == b2[i])
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 字节转换
        /// </summary>
        byte[] ByteInvert(byte[] bytes)
        {
            // Null and empty arrays are returned unchanged; otherwise a new reversed copy is
            // returned, leaving the input intact.
            if (bytes != null && bytes.Length > 0)
            {
                byte[] invert = new byte[bytes.Length];
                int l = 0;
                for (int i = bytes.Length - 1; i > -1; i--)
                {
                    invert[l] = bytes[i];
                    l++;
                }

                bytes = invert;
            }

            return bytes;
        }

        /// <summary>
        /// 获取设备相关的值
        /// </summary>
        public T GetDeviceProp<T>(DevOtherInfoEnum type, T def = default(T))
        {
            // Reads the dictionary filled by LoadAppleMesa and LoadDevOtherInfo; before any load
            // it is null and def comes back.
            object val = null;
            if (_syscfgDataReadDict != null)
            {
                string key = type.ToString();
                if (_syscfgDataReadDict.ContainsKey(key))
                {
                    val = _syscfgDataReadDict[key];
                }
            }

            if (val != null)
            {
                try
                {
                    // Any value Convert.ChangeType cannot turn into T yields def instead of
                    // throwing.
                    return (T)Convert.ChangeType(val, typeof(T));
                }
                catch
                {
                    return def;
                }
            }

            return def;
        }

        /// <summary>
        /// 获取PowerInfo相关的值
        /// </summary>
        public T GetDeviceProp<T>(PowerInfoEnum type, T def = default(T))
        {
            object val = null;
            // UsageRate is computed rather than read: NominalChargeCapacity divided by
            // DesignCapacity, so 2800 over 3000 gives about 0.933.
            if (type == PowerInfoEnum.UsageRate)
            {
                try
                {
                    val = Convert.ToDouble(GetDiagnosticsProperty(_powerInfoDict, PowerInfoEnum.NominalChargeCapacity.ToString())) / Convert.ToDouble(GetDiagnosticsProperty(_powerInfoDict, PowerInfoEnum.DesignCapacity.ToString()));
                }
                catch (Exception)
                {
                }
            }
            else
            {
                val = GetDiagnosticsProperty(_powerInfoDict, type.ToString());
            }

            if (val != null)
            {
                try
                {
                    return (T)Convert.ChangeType(val, typeof(T));
                }
                catch
                {
                    return def;
                }
            }

            return def;
        }

        /// <summary>
        /// 获取CameraInfo相关的值
        /// </summary>
        public T GetDeviceProp<T>(CameraInfoEnum type, T def = default(T))
        {
            // Reads the same Diagnostics, IORegistry path as the power lookups, from whichever
            // camera class reply was kept.
            object val = GetDiagnosticsProperty(_cameraInfoDict, type.ToString());
            if (val != null)
            {
                try
                {
                    return (T)Convert.ChangeType(val, typeof(T));
                }
                catch
                {
                    return def;
                }
            }

            return def;
        }

        /// <summary>
        /// 获取Syscfg相关的值
        /// </summary>
        public T GetDeviceProp<T>(SyscfgEnum type, T def = default(T))
        {
            // A null dictionary here means no syscfg blob was parsed.
            object val = null;
            if (_syscfgDataDict != null)
            {
                string key = type.ToString();
                if (_syscfgDataDict.ContainsKey(key))
                {
                    val = _syscfgDataDict[key];
                }
            }

            if (val != null)
            {
                try
                {
                    return (T)Convert.ChangeType(val, typeof(T));
                }
                catch
                {
                    return def;
                }
            }

            return def;
        }

        /// <summary>
        /// 获取diag里面已经装载好的信息
        /// </summary>
        object GetDiagnosticsProperty(Dictionary<string, object> infoDict, string type)
        {
            object val = null;
            // Each level is checked for presence and type, so a malformed reply yields null
            // instead of throwing.
            if (infoDict != null && infoDict.ContainsKey("Diagnostics"))
            {
                var diagnostics = infoDict["Diagnostics"] as Dictionary<string, object>;
                if (diagnostics != null && diagnostics.ContainsKey("IORegistry"))
                {
                    var ioRegistry = diagnostics["IORegistry"] as Dictionary<string, object>;
                    if (ioRegistry != null)
                    {
                        var key = type.ToString();
                        if (ioRegistry.ContainsKey(key))
                        {
                            val = ioRegistry[key];
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// 获取设备的生产日期
        /// </summary>
        /// <param name="serialNumber">11位</param>
        /// <returns>具体年份+具体周/空</returns>
        public DateTime? GetDeviceReleaseDate(string serialNumber, ref int week)
        {
            DateTime? releaseTime = null;
            // Uses only the fourth and fifth characters, so any string longer than five passes
            // this check.
            if (!string.IsNullOrEmpty(serialNumber) && serialNumber.Length > 5)
            {
                int year = 0;
                bool isEarly = false;
                // The fourth character picks a letter pair; its index adds to 2010, and the second
                // letter of a pair marks the second half of that year, e.g. 'F' is 2011 from
                // January and 'G' is 2011 from July.
                var yearCh = serialNumber[3];
                char[][] yearList = new char[10][] { new char[] {'C','D' },
                                                         new char[]{'F','G'},
                                                         new char[]{'H','J' } ,
                                                         new char[]{'K','L' },
                                                         new char[]{'M','N' },
                                                         new char[]{'P','Q' },
                                                         new char[]{'R','S' },
                                                         new char[]{'T','V' },
                                                         new char[]{'W','X' },
                                                         new char[]{'Y','Z' },};
                // An unmatched character leaves year at 0, which skips the date and only logs.
                for (int i = 0; i < yearList.Length; i++)
                {
                    char firstHalfYear = yearList[i][0];
                    char secHalfYear = yearList[i][1];



                    if (yearCh == firstHalfYear)
                    {
                        year = 2010 + i;
                        isEarly = false;
                        break;
                    }

                    if (yearCh == secHalfYear)
                    {
                        year = 2010 + i;
                        isEarly = true;
                        break;
                    }
                }

                week = 0;
                // The fifth character maps to a one-based week through its position in weekList,
                // so '1' is week 1 and 'C' is week 10; an unmatched character leaves week at 0 and
                // no weeks are added.
                var weekCh = serialNumber[4];
                var weekList = new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', 'C', 'D', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'T', 'V', 'W', 'X', 'Y' };
                for (int k = 0; k < weekList.Length; k++)
                {
                    if (weekCh == weekList[k])
                    {
                        week = k + 1; // 从第一周开始算,索引从0开始
                        break;
                    }
                }

                // week has already been written back to the caller even when no year was found.
                if (year > 0)
                {
                    var calendar = CultureInfo.InvariantCulture.Calendar;
                    // 年的开始时间
                    var yearStart = GetDateWeek(year, 1, 1);
                    // A second-letter match starts from July 1 instead of January 1, both snapped
                    // to the following Sunday.
                    if (isEarly)
                    {
                        yearStart = GetDateWeek(year, 7, 1);
                    }

                    // Example: 'F' with week '3' starts at Sunday 2 January 2011 and adds two
                    // weeks, giving 16 January 2011.
                    if (week > 1)
                    {
                        yearStart = calendar.AddWeeks(yearStart, week - 1);
                    }

                    releaseTime = yearStart;
                }
                else
                {
                    LogMessager.WriteInfo($"GetDeviceReleaseDate SN:{serialNumber}--Year:{year}");
                }
            }

            return releaseTime;
        }

        /// <summary>
        /// 获取硬件部件生产日期
        /// </summary>
        /// <param name="serialNumber">12位</param>
        public DateTime? GetHardwareReleaseDate(string serialNumber, int type)
        {
            DateTime? releaseTime = null;
            // Reads the fourth to seventh characters: one year digit, a two-digit week and a day
            // digit.
            if (!string.IsNullOrEmpty(serialNumber) && serialNumber.Length > 6)
            {
                try
                {
                    int year = 0; // 年
                    int week = 0; // 周
                    int day = 0; // 天
                    int baseYear = 2010;
                    var yearCh = serialNumber[3]; // 年
                    // A non-digit in any of these positions throws inside the try, which logs and
                    // returns null.
                    year = baseYear + Convert.ToInt32(yearCh.ToString());
                    week = Convert.ToInt32(serialNumber.Substring(4, 2));
                    day = Convert.ToInt32(serialNumber[6].ToString());
                    // A year digit of 0 gives 2010, which fails this check and returns null.
                    if (year > baseYear)
                    {
                        // 年的开始时间
                        var calendar = CultureInfo.InvariantCulture.Calendar;
                        var yearStart = GetDateWeek(year, 1, 1);
                        // When the year's first Sunday is after the 1st, one week is taken off;
                        // e.g. year digit 5, week 23, day 1 starts at Sunday 4 January 2015,
                        // becomes week 22, adds 21 weeks to 31 May, then one day to 1 June 2015.
                        if (yearStart.Day > 1 && week > 1)
                        {
                            // 年初第一周不是从1日开始时周数减1
                            week--;
                        }

                        if (week > 1)
                        {
                            yearStart = calendar.AddWeeks(yearStart, week - 1);
                        }

                        // 非第一天
                        if (day > 0 && day < 7)
                        {
                            // Only days 1 to 6 are added; 0, 7 and above leave the Sunday as is.
                            yearStart = yearStart.AddDays(day);
                        }

                        releaseTime = yearStart;
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteError($"GetBatteryReleaseDate SN:{serialNumber}--Type:{type}\nException:{ex.ToString()}");
                }
            }

            return releaseTime;
        }

        /// <summary>
        /// 修正星期几
        /// </summary>
        DateTime GetDateWeek(int year, int month, int day)
        {
            // Moves the date forward to the next Sunday, or keeps it if it is one; e.g. Wednesday
            // 1 July 2015 becomes 5 July.
            var dt = new DateTime(year, month, day, new GregorianCalendar());
            // Adding up to six days stays inside the month only because every caller passes day 1.
            switch (dt.DayOfWeek)
            {
                // 修正到周日
                case DayOfWeek.Monday:
                    dt = new DateTime(year, month, day + 6, new GregorianCalendar());
                    break;
                case DayOfWeek.Tuesday:
                    dt = new DateTime(year, month, day + 5, new GregorianCalendar());
                    break;
                case DayOfWeek.Wednesday:
                    dt = new DateTime(year, month, day + 4, new GregorianCalendar());
                    break;
                case DayOfWeek.Thursday:
                    dt = new DateTime(year, month, day + 3, new GregorianCalendar());
                    break;
                case DayOfWeek.Friday:
                    dt = new DateTime(year, month, day + 2, new GregorianCalendar());
                    break;
                case DayOfWeek.Saturday:
                    dt = new DateTime(year, month, day + 1, new GregorianCalendar());
                    break;
                case DayOfWeek.Sunday:
                    break;
            }

            return dt;
        }
    }
}

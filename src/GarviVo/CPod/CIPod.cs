/*
 * CIPod wraps one IPod object and passes most device work straight through to it: refreshing,
 * locking, saving, syncing, ejecting, and reading tracks, photos, playlists and device info. It
 * also adds a few operations of its own. Wi-Fi control and Wi-Fi state go through the file
 * system's provider, cast to IPhone. The recording database check logs failures. Tracks are
 * removed by matching their database id. Installed applications are read through a new
 * ApplicationManager on each call. Besides the wrapped pod, it keeps a UI display flag and a
 * rebind list value that callers can read and set.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Management;
using System.Security.Permissions;

using GarviVo.IPodDevice.Lock;
using GarviVo.IPodDevice.FileSystems;
using GarviVo.Parsers.Artwork;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Parsers.Photo;

using IPhoneConnector;
using GarviVo.Parsers.Recordings;
using ToolsHelper.SysLog;
using GarviVo.Applications;

namespace GarviVo.CPod
{
    public class CIPod
    {
        /// <summary>
        /// Internal, so other code in the same assembly can reach the wrapped device directly as
        /// well as through the iPod property.
        /// </summary>
        internal IPod _iPod;

        private bool _uiDisplay = false;
        
        //设置同步到iPhone的列表值
        private uint _reBindListValue = (uint)ReBindValueTypes.AllTypes;
    


        /// <summary>
        /// Every forwarding member dereferences the stored pod, so it must be non-null before any
        /// of them is called.
        /// </summary>
        public CIPod(IPod pod)
        {
            _iPod = pod;
        }

        public void Refresh()
        {
            _iPod.Refresh();
        }

        public void RefreshDeviceInfo()
        {
            _iPod.RefreshDeviceInfo();
        }

        public void RefreshArtWork()
        {
            _iPod.RefreshArtWork();
        }

        public void WaitForMusicDBReady()
        {
            _iPod.WaitForMusicDBReady();
        }

        public void RefreshMusic()
        {
            _iPod.RefreshMusic();
        }

        public void AcquireLock()
        {
            _iPod.AcquireLock();
        }

        public void ReleaseLock()
        {
            _iPod.ReleaseLock();
        }

        public void SaveChanges()
        {
            _iPod.SaveChanges();
        }

        public bool IsWritable
        {
            get
            {
                return _iPod.IsWritable;
            }
        }

        public void AssertIsWritable()
        {
            _iPod.AssertIsWritable();
        }

        public bool NeedsSaving
        {
            get
            {
                return _iPod.NeedsSaving;
            }
        }

        public void Eject()
        {
            _iPod.Eject();
        }

        public void StartSync()
        {
            _iPod.StartSync();
        }

        public void EndSync()
        {
            _iPod.EndSync();
        }

        public Image GetDevicePicture()
        {
            return null;
        }

        public List<PhotoAlbum> GetPhotoAlbumList()
        {
            return _iPod.GetPhotoAlbumList();
        }


        //拷贝文件到设备
        public void CopyFileToDevice(string source, string destination)
        {
            // FileSystem is read from the pod on each access, so the copy uses whatever file
            // system the pod holds at call time.
            FileSystem.CopyFileToDevice(source, destination);
        }

        //拷贝文件到指定位置
        public void CopyFileFromDevice(string source, string destination)
        {
            FileSystem.CopyFileFromDevice(source, destination);
        }

        //打开或关闭WIFI功能.
        public void EnableWifi(bool state)
        {
            // Does nothing when there is no provider or when the provider reports no Wi-Fi
            // support. If the provider is not an IPhone, the cast throws InvalidCastException.
            if (FileSystem.GetProvider() != null)
            {
                IPhone ip = (IPhone)FileSystem.GetProvider();
                if (ip.SupportWifi)
                {
                    ip.EnableWifi(state);
                }
            }
        }

        public IPod iPod
        {
            get { return _iPod; }
        }

        public TrackList Tracks
        {
            get
            {
                return _iPod.Tracks;
            }
        }

        public ImageAlbumList Photos
        {
            get
            {
                return _iPod.Photos;
            }
        }

        public PlaylistList Playlists
        {
            get
            {
                return _iPod.Playlists;
            }
        }

        public int DatabaseVersion
        {
            get
            {
                return _iPod.DatabaseVersion;
            }
        }

        public IDeviceInfo DeviceInfo
        {
            get
            {
                return _iPod.DeviceInfo;
            }
        }

        public DeviceFileSystem FileSystem
        {
            get
            {
                return _iPod.FileSystem;
            }
        }

        public string TempFilesPath
        {
            get
            {
                // Comes from the pod's session. The application methods below use the same folder
                // as their PC-side staging location.
                return _iPod.Session.TempFilesPath;
            }
        }

        public bool UIDisplay
        {
            get { return _uiDisplay; }
            set { _uiDisplay = value; }
        }

        /// <summary>
        /// -1:不支持wifi
        /// 0:不可用
        /// 1:可用
        /// </summary>
        public int WifiState
        {
            get
            {
                // Stays -1 unless a provider exists and supports Wi-Fi. For example, a provider
                // with SupportWifi true and WifiState false yields 0, while a missing provider
                // yields -1.
                int result = -1;
                if (FileSystem.GetProvider() != null)
                {
                    IPhone ip = (IPhone)FileSystem.GetProvider();
                    if (ip.SupportWifi)
                    {
                        result = ip.WifiState ? 1 : 0;
                    }
                }
                return result;
            }

        }


        /// <summary>
        /// 返回录音清单.
        /// </summary>
        public List<RecordingEntry> GetRecordingList(IPhone PhoneObj) 
        {
            return _iPod.RecordingList(PhoneObj);
        }

        /// <summary>
        /// 查看Recordings分区下是否存在名字为:Recordings.db的文件
        /// </summary>
        public bool IsExistRecordDB(object DeviceObj)
        {
            bool result = false;

            try
            {
                // The cast sits inside the try. If the object is not an IPhone, the
                // InvalidCastException is caught and logged, and the method returns false, as it
                // does for any exception from the pod.
                IPhone phone = (IPhone)DeviceObj;
                result = _iPod.IsExistRecordDB(phone);
            }
            catch (Exception err)
            {
                LogMessager.Init();
                // Logs the stack trace first and then the message, at ERROR level. The caller sees
                // only false, with no difference between a failure and a missing file.
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", err.StackTrace, err.Message), LogMessager.LogMessageType.ERROR);
                result = false;
            }

            return result;

        }

        /// <summary>
        /// 删除Recording表的一条记录.   
        /// </summary>
        /// <param name="Dic_Z_PK">可以支持一次性删除多条记录</param>
        public int DeleteRecordingItem(IPhone PhoneObj, Dictionary<int, string> Dic_Z_PK)
        {
            return _iPod.DeleteRecord(PhoneObj,Dic_Z_PK);
        }

        
        /// <summary>
        /// 本实现是为了让主程序方便操作.
        /// </summary>
        /// <param name="TrackItem">待删除的Track对象.</param>
        public bool TracksRemove(Track TrackItem)
        {
            // Looks the track up by DBId, so a Track object that is not the instance in the pod's
            // list still resolves to the list's own entry before removal.
            Track sourceTrackItem = _iPod.Tracks.FindByDBId(TrackItem.DBId);

            // An id with no match in the pod's tracks returns false without calling Remove. A
            // match returns whatever the list's Remove reports.
            if (sourceTrackItem == null) return false;

            return _iPod.Tracks.Remove(sourceTrackItem);
        }



        /// <summary>
        /// 返回当前设备上安装的应用程序的XML清单.
        /// </summary>
        public List<ApplicationEntry> GetXmlKeyList(IPhone phone)
        {
            // A new manager is built on each call. The temp path is handed over so the manager has
            // a local folder for the files it reads.
            ApplicationManager manager = new ApplicationManager(phone);
            string tempPath = _iPod.Session.TempFilesPath;   //PC临时文件路径
            return manager.GetXmlKeyList(tempPath);
        }

        /// <summary>
        /// 读取应用程序信息
        /// </summary>
        public IPhoneFileInfo GetApplicationInfo(IPhone phone,string Appkey)
        {
            ApplicationManager manager = new ApplicationManager(phone);
            string tempPath = _iPod.Session.TempFilesPath;   //PC临时文件路径
            return manager.ReadApplication(Appkey, tempPath);
        }

        /// <summary>
        /// 获取应用程序目录。
        /// </summary>
        public List<IPhoneFileInfo> GetAppDirectory(IPhone iphone, string keyName, string path)
        {
            // Unlike the two methods above, this one passes no temp path, only the key name and
            // the device path.
            ApplicationManager manager = new ApplicationManager(iphone);
            return manager.GetAppDirectory(keyName, path);
        }

        /// <summary>
        /// 设置同步到iPhone的列表值
        /// </summary>
        public uint ReBindListValue
        {
            get
            {
                return _reBindListValue;
            }
            set
            {
                // Stored as given, with no check against the ReBindValueTypes flags.
                _reBindListValue = value;
            }
        }
    }
}

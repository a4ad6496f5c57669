/*
 * Holds the inputs for one change to a device's photo library and gets the device ready before
 * that change runs. Each constructor except the parameterless one stores the device and takes its
 * serial number as SourceIdentify. It also keeps one kind of request: paths to import,
 * album-to-image lists, an album name to create, album renames, photo keys to delete, photos to
 * add to an album, or album-to-photo-key removals. It then resets ResultList, and every one of
 * them except the path-list constructor also sets TransType to Import. BeforeProgress lets the run
 * go ahead only when a device is present and CheckShareImporterInfo passes, and DoProgress does
 * nothing in this class.
 */
using System;
using System.Collections.Generic;
using GarviVo.Parsers.Photo;

namespace GarviVo.Transfer.MediaTrans
{
    public class PhotoImporter : AbstractProgress
    {
        /// <summary>
        /// Photo keys to delete, set together with AlbumKey by the constructor that takes both;
        /// stays null unless that constructor or the setter assigns it.
        /// </summary>
        private List<int> _deletePhotos;
        private string[] _importPhotos;
        /// <summary>
        /// PhotoList and AlbumItem are filled together by the add-to-album constructor and stay
        /// null otherwise unless assigned directly.
        /// </summary>
        public List<Photo> PhotoList = null;
        public PhotoAlbum AlbumItem = null;
        public List<int> DeletePhotos
        {
            get { return _deletePhotos; }
            set { _deletePhotos = value; }
        }
        /// <summary>
        /// Stays 0 unless one of the two constructors that take an album key sets it.
        /// </summary>
        public int AlbumKey = 0;
        public string[] ImportPhotos
        {
            get { return _importPhotos; }
            set { _importPhotos = value; }
        }
        public string CreateAlbumName = "";
        /// <summary>
        /// The three dictionaries start empty, so readers see an empty map rather than null until a
        /// constructor replaces one with the value it was given.
        /// </summary>
        public Dictionary<string, List<string>> ImportAlbumImage = new Dictionary<string, List<string>>();
        public Dictionary<int, List<int>> RemoveAlbums = new Dictionary<int, List<int>>();
        public Dictionary<string, string> RenameAlbumDics = new Dictionary<string, string>();

        /// <summary>
        /// 添加照片
        /// </summary>
        public PhotoImporter()
        { 
        }
        /// <summary>
        /// Like every constructor below, this one reads ipod.DeviceInfo at once, so ipod must not
        /// be null.
        /// </summary>
        public PhotoImporter(IPod ipod,string[] ImportPhotos)
        {
            this.pod = ipod;
            this.SourceIdentify = ipod.DeviceInfo.SerialNumber;
            this._importPhotos = ImportPhotos;
            this.ResultList.ReInit();
        }
        /// <summary>
        /// 添加相册
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="importAlbumImage"></param>
        public PhotoImporter(IPod ipod, Dictionary<string, List<string>> importAlbumImage)
        {
            this.pod = ipod;
            this.SourceIdentify = ipod.DeviceInfo.SerialNumber;
            this.TransType = TransTypeEnum.Import;
            this.ImportAlbumImage = importAlbumImage;
            this.ResultList.ReInit();
        }

        /// <summary>
        /// 添加相册
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="createAlbum"></param>
        public PhotoImporter(IPod ipod, string createAlbum)
        {
            this.pod = ipod;
            this.TransType = TransTypeEnum.Import;
            this.SourceIdentify = ipod.DeviceInfo.SerialNumber;
            this.CreateAlbumName = createAlbum;
            this.ResultList.ReInit();
        }
        /// <summary>
        /// 重命名创建相册
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="renameAlbumDics"></param>
        public PhotoImporter(IPod ipod,Dictionary<string,string> renameAlbumDics)
        {
            this.pod = ipod;
            this.TransType = TransTypeEnum.Import;
            this.SourceIdentify = ipod.DeviceInfo.SerialNumber;
            this.RenameAlbumDics = renameAlbumDics;
            this.ResultList.ReInit();
        }
        /// <summary>
        /// 重命名原生的相册中的相册
        /// </summary>
        /// <param name="ipod">iPod</param>
        /// <param name="renameAlbumDics">原相册名与新相册名</param>
        /// <param name="albumKey">相册标识键</param>
        public PhotoImporter(IPod ipod, Dictionary<string,string> renameAlbumDics, int albumKey)
        {
            this.pod = ipod;
            this.TransType = TransTypeEnum.Import;
            this.SourceIdentify = ipod.DeviceInfo.SerialNumber;
            this.RenameAlbumDics = renameAlbumDics;
            this.AlbumKey = albumKey;
            this.ResultList.ReInit();
        }
        /// <summary>
        /// 删除相册图片
        /// </summary>
        /// <param name="ipod">iPod</param>
        /// <param name="PhotokeyList">照片标识键</param>
        /// <param name="albumKey">相册标识键</param>
        public PhotoImporter(IPod ipod, List<int> PhotokeyList,int albumKey)
        {
            this.pod = ipod;
            this.TransType = TransTypeEnum.Import;
            this.SourceIdentify = ipod.DeviceInfo.SerialNumber;
            this.DeletePhotos = PhotokeyList;
            this.AlbumKey = albumKey;
            this.ResultList.ReInit();
        }
        /// <summary>
        /// 添加照片到相册中
        /// </summary>
        /// <param name="ipod">iPod设备对象</param>
        /// <param name="AddPhotoList">要添加照片的照片</param>
        /// <param name="AddToAlbumItem">要添加到什么相册中</param>
        public PhotoImporter(IPod ipod, List<Photo> AddPhotoList, PhotoAlbum AddToAlbumItem)
        {
            this.pod = ipod;
            this.TransType = TransTypeEnum.Import;
            this.SourceIdentify = ipod.DeviceInfo.SerialNumber;
            this.PhotoList = AddPhotoList;
            this.AlbumItem = AddToAlbumItem;
            this.ResultList.ReInit();
        }

        /// <summary>
        /// 删除照片
        /// </summary>
        public PhotoImporter(IPod ipod, Dictionary<int, List<int>> AlbumsDictionary)
        {
            this.pod = ipod;
            this.TransType = TransTypeEnum.Import;
            this.SourceIdentify = ipod.DeviceInfo.SerialNumber;
            this.RemoveAlbums = AlbumsDictionary;
            this.ResultList.ReInit();
        }


        /// <summary>
        /// 进度条开始之前执行
        /// </summary>
        /// <returns></returns>
        protected override bool BeforeProgress()
        {
            // Returns false without touching the device when there is none or when
            // CheckShareImporterInfo refuses; the sync starts only after both checks pass.
            if (pod != null)
            {
                if (CheckShareImporterInfo())
                {
                    this.pod.StartSync();

                    // The runtime type name is tested, not this class, so a subclass whose name
                    // ends in AirSyncImporter keeps its detailed-progress setting and gets no
                    // SyncCancelled handler. Every other type, this one included, turns detailed
                    // progress off and listens for cancellation raised by the device file system.
                    if (!this.GetType().ToString().EndsWith("AirSyncImporter"))
                    {
                        this.IsDetailedProgress = false;

                        this.pod.FileSystem.SyncCancelled += new EventHandler(this.OnSyncCancelled);
                    }
                    return true;
                }
                return false;

            }
            return false;
        }
        /// <summary>
        /// Empty here, so running this class on its own performs only the setup done in
        /// BeforeProgress.
        /// </summary>
        protected override void DoProgress()
        {
        }
    }
}

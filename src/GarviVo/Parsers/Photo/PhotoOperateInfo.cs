/*
 * Keeps the state of one photo sync or delete pass in a single shared instance. That state covers
 * photos queued for sync (grouped by album key and name), photo ids recorded as removed (grouped
 * by album key), a pending album rename, and album keys cached per device serial number. Callers
 * get the object through getInstence, fill it while working, read it back afterwards, and call
 * ReleaseData to reset the delete and rename flags and clear the removal record. ReleaseData
 * leaves the sync list, album dictionary, cached album keys and the stored rename key and name
 * untouched.
 */
using System.Linq;
using System.Collections.Generic;
using GarviVo.Parsers.iTunesCDB.Sync;

namespace GarviVo.Parsers.Photo
{
    public class PhotoOperateInfo
    {
        /// <summary>
        /// Cached album keys, written by SetDefAlbumKey and read by GetDefAlbumKey using the device
        /// serial number as the key.
        /// </summary>
        private Dictionary<string, int> _defAddAlbumKeyDic = new Dictionary<string, int>();

        private bool _isCreateAlbums = false;
        private bool _isDelAlbum;
        private int _albumKey;
        private static PhotoOperateInfo _instence;
        private string _albumName = "";
        private List<PhotoSyncModel> _syncPhotoList = new List<PhotoSyncModel>();
        private Dictionary<string, string[]> _albumDictionary = new Dictionary<string, string[]>();
        /// <summary>
        /// Removed photo ids per album key; each list grows in call order and keeps duplicates.
        /// </summary>
        private Dictionary<int, List<int>> removePhotos = new Dictionary<int, List<int>>();
        private int _renameAlbumKey;
        private string _albumNewName = "";

        public bool IsCreateAlbums
        {
            get
            {
                return _isCreateAlbums;
            }
            set
            {
                _isCreateAlbums = value;
            }
        }
        public bool IsUseCurrentAlbum { get; set; }
        public bool IsDelAlbum
        {
            get
            {
                return _isDelAlbum;
            }
            set
            {
                _isDelAlbum = value;
            }
        }
        public int AlbumKey
        {
            get
            {
                return _albumKey;
            }
            set
            {
                _albumKey = value;
            }
        }
        public string AlbumName
        {
            get
            {
                return _albumName;
            }
            set
            {
                _albumName = value;
            }
        }
        public List<PhotoSyncModel> SyncPhotoList
        {
            get
            {
                return _syncPhotoList;
            }
            set
            {
                _syncPhotoList = value;
            }
        }

        public Dictionary<string, string[]> AlbumDictionary
        {
            get
            {
                return _albumDictionary;
            }
            set
            {
                _albumDictionary = value;
            }
        }


        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards, so data
        /// added in one step stays visible to later steps until it is reset.
        /// </summary>
        public static PhotoOperateInfo getInstence()
        {
            if (_instence == null)
            {
                _instence = new PhotoOperateInfo();
                return _instence;
            }
            return _instence;
        }

        /// <summary>
        /// 添加同步的照片
        /// </summary>
        /// <param name="albumKey"></param>
        /// <param name="albumName"></param>
        /// <param name="photoItem"></param>
        public void AddSyncPhotos(int albumKey, string albumName, PhotoModel photoItem)
        {
            // An album entry matches only when both key and name are equal, so the same key with a
            // different name gets its own entry.
            var photoAlbum = SyncPhotoList.Find(s => (s.AlbumKey == albumKey && s.AlbumName == albumName));
            if (photoAlbum == null)
            {
                PhotoSyncModel album = new PhotoSyncModel();
                album.AlbumKey = albumKey;
                album.AlbumName = albumName;
                album.PhotoLists.Add(photoItem);
                SyncPhotoList.Add(album);
            }
            else
            {
                photoAlbum.PhotoLists.Add(photoItem);
            }
        }

        /// <summary>
        /// 获取相册照片
        /// </summary>
        /// <param name="AssetID"></param>
        /// <returns></returns>
        public PhotoModel GetPhotoItem(string AssetID)
        {
            PhotoModel photoItem = null;
            // Searches albums in list order and returns the first photo whose AssetId matches, or
            // null when none match or the list is empty.
            foreach (var photoAlbum in SyncPhotoList)
            {
                photoItem = photoAlbum.PhotoLists.Find(p => (p.AssetId == AssetID));
                if (photoItem != null)
                {
                    break;
                }
            }
            return photoItem;
        }

        /// <summary>
        /// 删除照片成功的Id集合
        /// </summary>
        /// <param name="PhotoId"></param>
        /// <param name="AlbumKey"></param>
        public void AddRemovePhotos(int PhotoId, int AlbumKey)
        {
            // The first id recorded for an album creates that album's list.
            if (removePhotos.ContainsKey(AlbumKey))
            {
                removePhotos[AlbumKey].Add(PhotoId);
            }
            else
            {
                List<int> photos = new List<int>();
                photos.Add(PhotoId);
                removePhotos.Add(AlbumKey, photos);
            }
        }
        /// <summary>
        /// 删除照片成功的Id集合
        /// </summary>
        /// <param name="Photos"></param>
        /// <param name="AlbumKey"></param>
        public void AddRemovePhotos(List<int> Photos, int AlbumKey)
        {
            // The ids are copied into a list owned here, so later changes to the caller's list do
            // not alter what was recorded.
            if (removePhotos.ContainsKey(AlbumKey))
            {
                removePhotos[AlbumKey].AddRange(Photos);
            }
            else
            {
                List<int> photos = new List<int>();
                photos.AddRange(Photos);
                removePhotos.Add(AlbumKey, photos);
            }
        }

        /// <summary>
        /// 获取删除成功的相册集合
        /// </summary>
        /// <returns></returns>
        public List<int> GetRemoveAlbums()
        {
            if (removePhotos == null)
            {
                return null;
            }
            // Includes every album key passed to AddRemovePhotos, even one added with an empty
            // list.
            return removePhotos.Keys.ToList();
        }

        /// <summary>
        /// 获取成功删除的照片集合
        /// </summary>
        /// <returns></returns>
        public List<int> GetRemovePhotoList()
        {
            // Flattens the ids of all albums into a new list, so a caller can change the result
            // without affecting the stored data; duplicates are kept.
            List<int> result = new List<int>();
            foreach (var pair in removePhotos)
            {
                result.AddRange(pair.Value);
            }
            return result;
        }

        /// <summary>
        /// 根据相册Key获取被删除照片的集合
        /// </summary>
        /// <param name="AlbumKey"></param>
        /// <returns></returns>
        public List<int> GetAlbumRemovePhotos(int AlbumKey)
        {
            // Returns the stored list itself, so any change the caller makes also changes the
            // recorded removals; returns null for an album with no entry.
            if (removePhotos.ContainsKey(AlbumKey))
            {
                return removePhotos[AlbumKey];
            }
            return null;
        }

        /// <summary>
        /// 释放缓存的数据
        /// </summary>
        public void ReleaseData()
        {
            // Clears only the per-operation flags and removals; the sync list, cached album keys
            // and rename key and name stay as they are.
            IsDelAlbum = false;
            AlbumKey = 0;
            if (removePhotos != null)
            {
                removePhotos.Clear();
            }
            IsRenameAlbum = false;
        }

        //缓存一次添加相簿的Key
        public void SetDefAlbumKey(string key, int value)
        {
            // A null key is stored as "DefKey"; an existing key is overwritten, so the last value
            // set wins.
            key = key == null ? "DefKey" : key;
            if (_defAddAlbumKeyDic.ContainsKey(key))
            {
                _defAddAlbumKeyDic[key] = value;
            }
            else
            {
                _defAddAlbumKeyDic.Add(key, value);
            }
        }


        public int GetDefAlbumKey(IPod _currentIpod)
        {
            // -1000 is returned when there is no device, no device info, an empty serial, or no
            // cached key for that serial; for example, after SetDefAlbumKey("A1", 7), a device
            // with serial "A1" gets 7.
            var result = -1000;
            var serialNumber = _currentIpod == null || _currentIpod.DeviceInfo == null ? "" : _currentIpod.DeviceInfo.SerialNumber;
            if (!string.IsNullOrEmpty(serialNumber) && _defAddAlbumKeyDic.ContainsKey(serialNumber))
                result = _defAddAlbumKeyDic[serialNumber];
            return result;
        }


        /// <summary>
        /// Set separately from SetRenameAlbum, which does not change this flag; ReleaseData clears
        /// it.
        /// </summary>
        public bool IsRenameAlbum { get; set; }

        public int RenameAlbumKey
        {
            get { return _renameAlbumKey; }
        }
        public string AlbumNewName
        {
            get { return _albumNewName; }
        }

        /// <summary>
        /// Only stores the target key and new name; they keep these values until the next call,
        /// even after ReleaseData.
        /// </summary>
        public void SetRenameAlbum(int albumKey, string newName)
        {
            _renameAlbumKey = albumKey;
            _albumNewName = newName;
        }
    }
}

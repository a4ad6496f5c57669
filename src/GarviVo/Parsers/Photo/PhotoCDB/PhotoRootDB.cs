/*
 * Reads and edits the device's photo database for album and photo operations. ReadPhotoDBRoot
 * builds a fresh PhotoDB from the IPod and parses it, and the other methods work through that
 * instance held in _photoDB. Most operations that change data wrap their work in StartSync/EndSync
 * on the device and save before ending the sync. New album ids are one more than the highest id
 * already in the album list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GarviVo.Parsers.Artwork;
using System.Drawing;

namespace GarviVo.Parsers.Photo.PhotoCDB
{
    /// <summary>
    /// iPod
    /// </summary>
    public class PhotoRootDB
    {
        IPod _ipod;
        /// <summary>
        /// Null until ReadPhotoDBRoot runs with a device, or until it is set through the internal
        /// PhotoDB property.
        /// </summary>
        PhotoDB _photoDB;

        internal PhotoDB PhotoDB
        {
            get { return _photoDB; }
            set { _photoDB = value; }
        }

        public PhotoRootDB(IPod ipod)
        {
            this._ipod = ipod;
        }

        /// <summary>
        /// 读取iPod 照片数据
        /// </summary>
        public void ReadPhotoDBRoot()
        {
            // Without a device nothing is read and any earlier PhotoDB is kept, so it may still be
            // null.
            if (this._ipod != null)
            {
                // Each call replaces the previous PhotoDB with a newly parsed one, and
                // RefreshPhotos relies on this to reload.
                this._photoDB = new PhotoDB(_ipod);
                this._photoDB.Parse();
            }
        }

        /// <summary>
        /// 根据指定的文件路径将照片导入到指定的相簿
        /// </summary>
        /// <param name="filename">照片绝对路径</param>
        /// <param name="ImageAlbum">相簿</param>
        public void SetPhotoArtwork(String filename, ImageAlbum ImageAlbum)
        {
            // The image is disposed after the save so the file on disk is not kept locked, also
            // when SetPhotoArtwork throws.
            using (Image image = Image.FromFile(filename))
            {
                // Uses PhotoDB as it is; this method does not call ReadPhotoDBRoot, so the
                // database must already be loaded.
                this.PhotoDB.SetPhotoArtwork(ImageAlbum, image, filename, 0);
            }
        }

        /// <summary>
        /// 根据路径列表将照片导入到指定的相簿
        /// </summary>
        /// <param name="filePath">照片绝对路径集合</param>
        /// <param name="ImageAlbum">相簿</param>
        public void ImportPhoto(string[] filePath, ImageAlbum ImageAlbum)
        {
            // A null or empty array does nothing, and no sync is started.
            if (filePath != null && filePath.Length > 0)
            {
                // StartSync and EndSync wrap the whole batch so the database is saved only once,
                // after every file has been added. EndSync runs also when a file fails to load.
                this._ipod.StartSync();
                try
                {
                    // If one file throws, the remaining files are skipped and the save below does
                    // not happen, but the finally block still ends the sync.
                    foreach (string modelpath in filePath)
                    {
                        SetPhotoArtwork(modelpath, ImageAlbum);
                    }

                    // Saves through the device's PrDB rather than through this class's SavePhoto.
                    this._ipod.PrDB.SavePhoto();
                }
                finally
                {
                    this._ipod.EndSync();
                }
            }
        }

        /// <summary>
        /// 根据照片绝对路径，导入到指定的相簿
        /// </summary>
        /// <param name="filepath">照片绝对路径</param>
        /// <param name="ImageAlbum">相簿</param>
        public void ImportPhoto(String filepath, ImageAlbum ImageAlbum)
        {
            if (!String.IsNullOrEmpty(filepath))
            {
                // The single-file import starts no sync and does not save; the photo stays only in
                // the in-memory PhotoDB until some later save.
                SetPhotoArtwork(filepath, ImageAlbum);
            }
        }

        /// <summary>
        /// 创建相簿（并且返回相簿类）
        /// </summary>
        public ImageAlbum CreateAlbumAtRetrun(string AlbumName)
        {
            // Loads the album list lazily when nothing has been read yet.
            if (this.PhotoDB == null || this.PhotoDB._albumList == null)
            {
                this.ReadPhotoDBRoot();  // 初始化读取相簿列表数据
            }

            // The new id is the highest existing id plus one, e.g. albums with ids 3 and 7 give 8;
            // a null or empty list gives 1.
            int maxId = 0;
            if (this.PhotoDB._albumList.Albums != null && this.PhotoDB._albumList.Albums.Count > 0)
            {
                maxId = PhotoDB._albumList.Albums.Max(a => a.Id);
            }
            maxId++;

            // Unlike CreateAlbum, this neither starts a sync nor saves, so the caller decides when
            // the new album is written.
            ImageAlbum imageAlbum = this.PhotoDB._albumList.CreateImageAlum(this._ipod, AlbumName, maxId);
            return imageAlbum;
        }

        /// <summary>
        /// 创建相簿（不返回相簿类）
        /// </summary>
        public string CreateAlbum(string AlbumName)
        {
            // Reports the problem as a returned message instead of throwing, and "success"
            // otherwise.
            if (string.IsNullOrEmpty(AlbumName))
            {
                return "Album Name Is Null";
            }

            if (this.PhotoDB == null || this.PhotoDB._albumList == null)
            {
                this.ReadPhotoDBRoot();  // 初始化读取相簿列表数据
            }

            // The sync starts only after the album list is known to be loaded.
            this._ipod.StartSync();

            int maxId = 0;
            if (this.PhotoDB._albumList.Albums != null && this.PhotoDB._albumList.Albums.Count > 0)
            {
                maxId = PhotoDB._albumList.Albums.Max(a => a.Id);
            }
            maxId++;

            this.PhotoDB._albumList.CreateImageAlum(this._ipod, AlbumName, maxId);

            this.SavePhoto();

            this._ipod.EndSync();

            return "success";
        }

        /// <summary>
        /// 重命名相簿名称
        /// </summary>
        public void RenameAlbum(ImageAlbum imageAlbum, string RenameName)
        {
            // A null album is ignored without starting a sync.
            if (imageAlbum != null)
            {
                this._ipod.StartSync();

                imageAlbum.RenameAlbum(RenameName);

                this.SavePhoto();

                this._ipod.EndSync();
            }
        }

        /// <summary>
        /// 删除相簿
        /// </summary>
        public bool DeleteAlbum(ImageAlbum ImageAlbum)
        {
            bool result = false;
            try
            {
                if (ImageAlbum != null)
                {
                    // The album's photos are removed first, then the album itself; an empty album
                    // skips straight to removal.
                    if (ImageAlbum.ImageCount > 0)
                    {
                        this.PhotoDB.RemovePhotoArtwork(ImageAlbum.PhotoAlbumImage, ImageAlbum);
                    }
                    this.PhotoDB._albumList.RemoveAlbum(ImageAlbum);

                    this.SavePhoto();

                    result = true;
                }
            }
            catch (Exception)
            {
                // Any exception from removing or saving is reported only as false; no sync is
                // started here.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 删除相簿内的图片
        /// </summary>
        public void DeletePhotos(List<ImageAlbumItem> ImgAlbumList, ImageAlbum ImageAlbum)
        {
            // A null or empty list does nothing.
            if (ImgAlbumList != null && ImgAlbumList.Count > 0)
            {
                this._ipod.StartSync();

                this.PhotoDB.RemovePhotoArtwork(ImgAlbumList, ImageAlbum);

                this.SavePhoto();

                this._ipod.EndSync();
            }
        }

        /// <summary>
        /// 执行保存动作
        /// </summary>
        public void SavePhoto()
        {
            // Writes the in-memory PhotoDB; the calling methods place this call inside their
            // StartSync/EndSync.
            this.PhotoDB.Save();
        }

        public void RefreshPhotos()
        {
            this.ReadPhotoDBRoot();
        }
    }
}

/*
 * Reads the photo library SQLite database of a device reporting a 5.x or 6.x version and turns its
 * asset, album and link-table rows into PhotoAlbum and Photo objects. Most public methods open the
 * inherited _photoLibraryConnection with connectionDB, call private query helpers, and close it
 * with closeDB. Those helpers assume the connection is open and _ipod is set.
 * RefreshPhotoLibraryInfo, RefreshCameraRollOtherAlbum and RefreshPhotoStreamAlbum instead run on
 * a connection that is already open. QueryAlumData builds the full list: photo stream, camera roll
 * and user albums, an All album of assets not linked to the camera roll or photo stream, and a
 * video album filtered from the camera roll. GetMaxZ_PKUUID stores the newest asset's key and UUID
 * on the device, and ReadImportPhoto and QueryMaxIDAlbum use that stored state to find assets
 * added later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SysLog = ToolsHelper.SysLog;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using GarviVo.Transfer;
using GarviVo.Transfer.SysMsg;

namespace GarviVo.Parsers.Photo
{
    /// <summary>
    /// Only the link-table names change between 5.x and 6.x. The asset and album tables
    /// ZGENERICASSET, ZADDITIONALASSETATTRIBUTES and ZGENERICALBUM are queried the same way for
    /// both, and every asset detail row is mapped by AssignPhotoData.
    /// </summary>
    internal class Ios6PhotoSqliteDB:AbstractPhotoSqliteDB
    { 
        private string _photoSyncplist="/Photos/Sync/PhotoLibrary.plist.lastsynced";

        /// <summary>
        /// The path is handed unchanged to the base constructor; this class adds no setup of its
        /// own.
        /// </summary>
        public Ios6PhotoSqliteDB(string dbPath)
            : base(dbPath)
        {

        }

        /// <summary>
        /// Does nothing. Each query in this class is written inside the method that runs it.
        /// </summary>
        public override void CreateQueryAlbumSql()
        {
        }


        /// <summary>
        /// 查询相册数据
        /// </summary>
        /// <returns></returns>
        public override List<PhotoAlbum> QueryAlbumPhotos()
        {
            SysLog.LogMessager.WriteInfo("Begin Query AlbumPhoto.");
            // Delegates to QueryAlumData, which opens and closes the connection itself. It reads
            // _ipod, which this method does not set, so a device must already be held.
            return QueryAlumData();
        }


        /// <summary>
        /// 刷新相册内容
        /// </summary>
        /// <param name="PhotoAlbum"></param>
        /// <param name="ipod"></param>
        /// <returns></returns>
        public override PhotoAlbum RefreshPhotos(PhotoAlbum photoAlbum,IPod ipod)
        {
            // A null device returns null rather than the album, and nothing is queried.
            if (ipod == null)
            {
                return null;
            }
            // Stored so that RefreshPhotoLibraryInfo and QueryPhotoLibraryInfo, which read _ipod
            // rather than the argument, see this device.
            _ipod = ipod;

            // If the connection cannot be opened, the album comes back unchanged.
            if (connectionDB())
            {
                
                // Ordinary albums are rebuilt from the album-to-asset link table. The All album is
                // rebuilt by RefreshPhotoLibraryInfo instead.
                if (photoAlbum.Type != PhotoAlbumType.All)
                {
                    StringBuilder sqlCommand = new StringBuilder();
                    string albumKeyName = "";
                    string assetsKeyName = "";
                    // Link-table and column names depend on the device version. 6.x uses Z_8ASSETS
                    // with Z_8ALBUMS and Z_14ASSETS; 5.x uses Z_6ASSETS with Z_6ALBUMS and
                    // Z_11ASSETS. Only these two prefixes get a table name here.
                    if (ipod.DeviceInfo.Version.StartsWith("6."))
                    {
                        sqlCommand.Append("SELECT Z_8ALBUMS,Z_14ASSETS FROM Z_8ASSETS WHERE Z_8ALBUMS=");
                        albumKeyName = "Z_8ALBUMS";
                        assetsKeyName = "Z_14ASSETS";
                    }
                    else if (ipod.DeviceInfo.Version.StartsWith("5."))
                    {
                        sqlCommand.Append("SELECT Z_6ALBUMS,Z_11ASSETS FROM Z_6ASSETS WHERE Z_6ALBUMS=");
                        albumKeyName = "Z_6ALBUMS";
                        assetsKeyName = "Z_11ASSETS";
                    }
                    // Example: on a 6.x device with album key 7, the query becomes SELECT
                    // Z_8ALBUMS,Z_14ASSETS FROM Z_8ASSETS WHERE Z_8ALBUMS=7.
                    sqlCommand.Append(photoAlbum.Key);
                    string SelectPhotoKeysql = sqlCommand.ToString();
                    // The first pass only collects asset keys. Details are read afterwards with
                    // one query per key, because the reader for this query is still open while
                    // rows are being read.
                    List<Photo> photolist = new List<Photo>();
                    using (SQLiteCommand cmd = new SQLiteCommand(SelectPhotoKeysql, _photoLibraryConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    Photo photo = new Photo();
                                     if (reader[albumKeyName] != DBNull.Value)
                                    {
                                        Convert.ToInt32(reader[albumKeyName]);//相册Key
                                    }
                                    // A NULL asset key becomes 0, which then selects no asset row
                                    // in the detail query.
                                    photo.Z_key = reader[assetsKeyName] != DBNull.Value ? Convert.ToInt32(reader[assetsKeyName]) : 0;    //照片key
                                    photolist.Add(photo);
                                }
                            }
                        }
                    }
                    // The album is cleared first, so an album whose links are all gone ends up
                    // empty.
                    photoAlbum.AllPhotoList.Clear();
                    if (photolist != null && photolist.Count() > 0)
                    {
                        // The builder is reused for the detail prefix. Each photo's key is
                        // appended to a fresh string on each iteration, so the prefix itself never
                        // changes.
                        sqlCommand.Clear();

                        sqlCommand.Append("SELECT a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
                        sqlCommand.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
                        sqlCommand.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,a.ZTITLE,");
                        sqlCommand.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH ");
                        sqlCommand.Append("FROM ZGENERICASSET a LEFT OUTER JOIN ZADDITIONALASSETATTRIBUTES b ");
                        sqlCommand.Append("WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK AND a.Z_PK=");
                        string SelectZGENERICASSETSql;
                        foreach (Photo photo in photolist)
                        {
                            // Example: asset key 42 yields the prefix ending in "AND a.Z_PK=42", a
                            // single-row lookup passed to ReadPhotoData.
                            SelectZGENERICASSETSql = sqlCommand.ToString() + photo.Z_key;
                            ReadPhotoData(photo, SelectZGENERICASSETSql);
                            photoAlbum.AllPhotoList.Add(photo);
                        }
                    }
                }
                else
                {
                    // The All album is refilled from the whole library minus the assets linked to
                    // the camera roll and photo stream; see QueryPhotoLibraryInfo.
                    RefreshPhotoLibraryInfo(photoAlbum);
                }
                // Closed after both branches, because all of the helpers above use the open
                // connection.
                closeDB();
            }

            // Returns the same instance that was passed in, now refilled in place.
            return photoAlbum;
        }


        /// <summary>
        /// 刷新所有照片相册
        /// </summary>
        /// <param name="photoAlbum"></param>
        public override void RefreshPhotoLibraryInfo(PhotoAlbum photoAlbum)
        {
            //获取 PhotoStream Album 链接的key
            StringBuilder SelectPhotoStreamkeySql = new StringBuilder();
            // Finds the photo stream album through its entity number: the subquery looks up Z_ENT
            // in Z_PRIMARYKEY where Z_NAME is PhotoStreamAlbum.
            SelectPhotoStreamkeySql.Append("SELECT Z_PK FROM ZGENERICALBUM WHERE Z_ENT=(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME ='PhotoStreamAlbum')");
            int photoStreamkey = -1 ;
            using (SQLiteCommand cmd = new SQLiteCommand(SelectPhotoStreamkeySql.ToString(), _photoLibraryConnection))
            {
                object obj = cmd.ExecuteScalar();
                // ExecuteScalar yields the first column of the first row, or null when no row
                // matches. No match leaves the key at 0.
                photoStreamkey = obj != null ? Convert.ToInt32(obj) : 0;
            }
            //获取 CameraRoll Album 链接的key
            StringBuilder SelectCameraRollkeySql = new StringBuilder();
            // The camera roll album is the one with ZKIND 1000. This is the same kind that
            // QueryCameraRollOrOthersAlbum maps to CameraRoll.
            SelectCameraRollkeySql.Append("SELECT Z_PK FROM ZGENERICALBUM WHERE ZKIND=1000");
            int cameraRollkey = -1 ;
            using (SQLiteCommand cmd = new SQLiteCommand(SelectCameraRollkeySql.ToString(), _photoLibraryConnection))
            {
                object obj = cmd.ExecuteScalar();
                cameraRollkey = obj != null ? Convert.ToInt32(obj) : 0;
            }

            // Keys of 0 are passed on as well. QueryPhotoLibraryInfo applies a key as a filter
            // only when it is above 0.
            if (cameraRollkey != -1 || photoStreamkey != -1)
            {
                List<Photo> photoList = QueryPhotoLibraryInfo(cameraRollkey, photoStreamkey);
                // The list is replaced rather than merged, so photos from the previous list are
                // dropped.
                photoAlbum.AllPhotoList = photoList;
            }
        }


        /// <summary>
        /// 刷新CameraRoll和Others相册
        /// </summary>
        /// <param name="PhotoAlbum"></param>
        public override void RefreshCameraRollOtherAlbum(List<PhotoAlbum> PhotoAlbum)
        {
            // Appends camera roll and user albums to the given list without clearing it, using the
            // open connection and the current _ipod. Albums already in the list are also given
            // photo keys, because the helper's second pass walks the whole list.
            QueryCameraRollOrOthersAlbum(PhotoAlbum, true);
        }


        /// <summary>
        /// 刷新PhotoStreamAlbum相簿
        /// </summary>
        /// <returns></returns>
        public override void RefreshPhotoStreamAlbum(PhotoAlbum PhotoStreamAlbum)
        {
            // A null album is ignored. Otherwise its photo list is replaced with one freshly read
            // over the open connection.
            if (PhotoStreamAlbum != null)
            {
                PhotoAlbum albumdata = QueryPhotoStreamAlbum();
                if (albumdata != null)
                {
                    if (PhotoStreamAlbum.AllPhotoList != null)
                    {
                        // The old list object is cleared before the new one is assigned, so any
                        // other holder of that list also sees it empty.
                        PhotoStreamAlbum.AllPhotoList.Clear();
                    }
                    PhotoStreamAlbum.AllPhotoList = albumdata.AllPhotoList;
                }
            }
        }


        /// <summary>
        /// Photo Library预留方法
        /// </summary>
        /// <returns></returns>
        public List<PhotoAlbum> AssistQuery()
        {
            // Gives the same result as QueryAlbumPhotos, without the start log line.
            return QueryAlumData();
        }

        private List<PhotoAlbum> QueryAlumData()
        {
            // Returned empty when the connection cannot be opened.
            List<PhotoAlbum> albumlist = new List<PhotoAlbum>();
            // Steps run in this order: record the newest asset key and UUID on the device, read
            // the photo stream, read camera roll and user albums, and build the library album from
            // their keys. Then the connection is closed, and the video album and sync plist check
            // follow.
            if (connectionDB())
            {
                //取最新Photo的Z_PK记录
                GetMaxZ_PKUUID();

                //查询图库照片流相册
                SysLog.LogMessager.WriteInfo("Query Photo Stream Album Content");
                // The photo stream album is always built. Its key is 0, and it has no photos, when
                // the database has no such album.
                PhotoAlbum PhotoStreamAlbum = QueryPhotoStreamAlbum();
                int photoStreamZ_PK = 0;
                if (PhotoStreamAlbum != null)
                {
                    photoStreamZ_PK = PhotoStreamAlbum.Key;
                }
          
                //查询相机相簿和其它用户相簿
                SysLog.LogMessager.WriteInfo("Query CameraRoll And Others Album Content");
                // Fills albumlist with camera roll and user albums, including their photos. If
                // none are found, it holds one placeholder camera roll album with key 0.
                QueryCameraRollOrOthersAlbum(albumlist, true);
                int cameraRollIndex = -1;
                PhotoAlbum CameraRollAlbum = null;
                int CameraRoll_Z_PK = 0;
                if (albumlist != null && albumlist.Count > 0)
                {
                    // Both the index and the album are kept. The index decides where the built-in
                    // albums are inserted; the album supplies its key and its photos for the video
                    // album.
                    cameraRollIndex = albumlist.FindIndex(a => a.Type == PhotoAlbumType.CameraRoll);
                    CameraRollAlbum = albumlist.Find(a => a.Type == PhotoAlbumType.CameraRoll);
                    var otherAlbumList= albumlist.FindAll(a => a.Type != PhotoAlbumType.CameraRoll);
                    if (CameraRollAlbum != null)
                    {
                        CameraRoll_Z_PK = CameraRollAlbum.Key;
                    }
                }

                //查询图库相册
                SysLog.LogMessager.WriteInfo("Query PhotoLibrary Content");
                // Keys of 0 mean absent and are not used as filters in the library query.
                PhotoAlbum PhotoLibraryAlbum = CreatePhotoLibraryAlbum(CameraRoll_Z_PK, photoStreamZ_PK);
                // Example: [CameraRoll, Trip, Family] becomes [CameraRoll, All, PhotoStream, Trip,
                // Family]. If the camera roll is not first, PhotoStream and then All are appended
                // at the end.
                if (cameraRollIndex == 0)
                {
                    albumlist.Insert(1, PhotoLibraryAlbum);
                    albumlist.Insert(2, PhotoStreamAlbum);
                }
                else
                {
                    albumlist.Add(PhotoStreamAlbum);
                    albumlist.Add(PhotoLibraryAlbum);
                }
                // Closed before the in-memory steps below; the video album is built only from
                // photos already read.
                closeDB();

                //创建视频相簿
                List<Photo> photolist;
                // Without a camera roll album, no video album is added. The placeholder camera
                // roll also matches, so in that case an empty video album is still added.
                if (CameraRollAlbum != null)
                {
                    photolist = CameraRollAlbum.AllPhotoList;
                    albumlist.Add(CreateVideoAlbum(photolist));
                }

                //创建Sync plist空白的相簿
                SysLog.LogMessager.WriteInfo("Read Sync Plist Null Album.");
                // Receives the device and the finished list, after the built-in and video albums
                // are in place.
                global::GarviVo.Transfer.Util.Photo.ReadPlistNullAlbum nullAlbum = new global::GarviVo.Transfer.Util.Photo.ReadPlistNullAlbum(_ipod);
                nullAlbum.CheckLastsyncedPlist(albumlist);
                SysLog.LogMessager.WriteInfo("Sync Plist Null Album End.");
            }
            return albumlist;
        }


        /// <summary>
        /// 创建视频相簿
        /// </summary>
        /// <param name="CameraRollPhotos"></param>
        /// <returns></returns>
        private PhotoAlbum CreateVideoAlbum(List<Photo> CameraRollPhotos)
        {
            // A built-in album with fixed Key -2 and Kind 2, built here rather than read from
            // ZGENERICALBUM.
            PhotoAlbum album = new PhotoAlbum();
            album.Key = -2;
            album.Type = PhotoAlbumType.Video;
            album.Title = PhotoAlbumType.Video.ToString();
            album.Kind = 2;
            if (CameraRollPhotos != null && CameraRollPhotos.Count > 0)
            {
                // Only photos that AssignPhotoData marked as Video, meaning their type identifier
                // contains quicktime-movie, are taken. They also stay in the camera roll list.
                List<Photo> PhotoItemlist = CameraRollPhotos.FindAll(c => c.Type == Photo.PhotoType.Video);
                album.AllPhotoList.AddRange(PhotoItemlist);
            }
            return album;
        }


        /// <summary>
        /// 获取最大Key和最大Uuid
        /// </summary>
        private void GetMaxZ_PKUUID()
        {
            // Results are written onto _ipod, so _ipod must be set before this runs.
            // ReadImportPhoto later uses LastphotoKey as its lower bound.
            SysLog.LogMessager.WriteInfo("Get Photos Max Key");
            string SelectMaxZ_PKUUIDSql;
            //根据Z_PK字段查询出最大Key和最大UUID
            SelectMaxZ_PKUUIDSql = "SELECT Z_PK,ZUUID FROM ZGENERICASSET WHERE Z_PK = (SELECT MAX(Z_PK) FROM ZGENERICASSET)";
            // Reads the single asset row with the largest Z_PK. An empty table returns no row and
            // leaves LastphotoKey and LastphotoUUID unchanged.
            using (SQLiteCommand cmd = new SQLiteCommand(SelectMaxZ_PKUUIDSql, _photoLibraryConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        { 
                            // The key is checked against null, not DBNull. A row returned by a
                            // MAX subquery always has a Z_PK.
                            _ipod.LastphotoKey = reader["Z_PK"] != null ? Convert.ToInt32(reader["Z_PK"]) : 0;
                            SysLog.LogMessager.WriteInfo("Photos Max Key:" + _ipod.LastphotoKey);
                            object objUUID = reader["ZUUID"] != DBNull.Value ? reader["ZUUID"] : null;
                            if (objUUID != null)
                            {
                                byte[] byteData = objUUID as byte[];
                                // The UUID is hex-encoded, two digits a byte, before being split
                                // into dashed groups. The result can differ from the GUID form used
                                // for album UUIDs.
                                string StringUUID = bytesToHexString(byteData);
                                _ipod.LastphotoUUID = CreatePhotoUUID(StringUUID);
                                SysLog.LogMessager.WriteInfo("Last photo UUID:" + _ipod.LastphotoUUID);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 取图库照片流相簿
        /// </summary>
        private PhotoAlbum QueryPhotoStreamAlbum()
        {
            PhotoAlbum album = null;
            //获取 PhotoStream Album 链接的key
            StringBuilder SelectPhotoStreamkeySql = new StringBuilder();
            // Same lookup as in RefreshPhotoLibraryInfo. A missing photo stream gives key 0 and an
            // album with no photos.
            SelectPhotoStreamkeySql.Append("SELECT Z_PK FROM ZGENERICALBUM WHERE Z_ENT=(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME ='PhotoStreamAlbum')");
            int photoStreamkey = -1;
            using (SQLiteCommand cmd = new SQLiteCommand(SelectPhotoStreamkeySql.ToString(), _photoLibraryConnection))
            {
                object obj = cmd.ExecuteScalar();
                photoStreamkey = obj != null ? Convert.ToInt32(obj) : 0;
            }
            // An album object is created in every case, so this method returns an album rather
            // than null whenever it completes.
            album = new PhotoAlbum();
            album.Key = photoStreamkey;
            album.Type = PhotoAlbumType.PhotoStream;
            album.Title = PhotoAlbumType.PhotoStream.ToString();
            if (photoStreamkey > 0)
            {
                //获取相册Key的照片链接的KEY;
                StringBuilder sqlCommand = new StringBuilder();
                sqlCommand.Append("select a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
                sqlCommand.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
                sqlCommand.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,a.ZTITLE,");
                sqlCommand.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.Z_PK,a.ZUUID from ZGENERICASSET AS a,ZADDITIONALASSETATTRIBUTES as b WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK ");
                // All assets are selected in one query through a subquery on the link table,
                // rather than with one query per asset. Example on 6.x with key 5: ... AND a.Z_PK
                // IN (SELECT Z_14ASSETS FROM Z_8ASSETS WHERE Z_8ALBUMS=5).
                if (_ipod.DeviceInfo.Version.StartsWith("6."))
                {
                    sqlCommand.Append("AND a.Z_PK IN (SELECT Z_14ASSETS FROM Z_8ASSETS WHERE Z_8ALBUMS=");
                }
                else if (_ipod.DeviceInfo.Version.StartsWith("5."))
                {
                    sqlCommand.Append("AND a.Z_PK IN (SELECT Z_11ASSETS FROM Z_6ASSETS WHERE Z_6ALBUMS=");
                }
                sqlCommand.Append(photoStreamkey);
                sqlCommand.Append(")");
                using (SQLiteCommand cmd = new SQLiteCommand(sqlCommand.ToString(), _photoLibraryConnection))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                Photo photo = new Photo();  
                                //照片key
                                photo.Z_key = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                                // Photo stream and library photos get RotationOrientation 1.
                                // Photos of camera roll and user albums get 0 in
                                // QueryCameraRollOrOthersAlbum.
                                photo.RotationOrientation = 1;  
                                photo.PhotoAlbumType = PhotoAlbumType.PhotoStream;
                                photo.AlbumTitle = "Photo Stream";

                                // AssignPhotoData reads columns by index 2 and 3, so ZDATECREATED
                                // and ZMODIFICATIONDATE must stay third and fourth in every SELECT
                                // passed to it.
                                AssignPhotoData(photo, reader);
                                album.AddPhoto(photo);
                            }
                        }
                    }
                }
            }
            return album;
        }


        /// <summary>
        /// 取相机相簿
        /// </summary>
        /// <param name="albumlist"></param>
        private void QueryCameraRollOrOthersAlbum(List<PhotoAlbum> albumlist, bool IsCameraRoll)
        {
            //获取Kind为CameraRoll、Others相册
            StringBuilder sqlcommand = new StringBuilder();
            
            // When IsCameraRoll is true, the query includes ZKIND 1000 along with 1550 and 2; when
            // false, it reads only 1550 and 2, which is what ReadNewCreateAlbum passes. Rows come
            // in ascending Z_PK order, and that order decides the camera roll's position in
            // QueryAlumData.
            if (IsCameraRoll)
            {
                sqlcommand.Append("SELECT Z_PK,ZKIND,ZTITLE,ZUUID FROM ZGENERICALBUM WHERE  (ZKIND=1000 OR ZKIND=1550 OR ZKIND=2)   ORDER BY Z_PK ASC");
            }
            else
            {
                sqlcommand.Append("SELECT Z_PK,ZKIND,ZTITLE,ZUUID FROM ZGENERICALBUM WHERE  (ZKIND=1550 OR ZKIND=2)   ORDER BY Z_PK ASC");
            }
            using (SQLiteCommand cmd = new SQLiteCommand(sqlcommand.ToString(), _photoLibraryConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            PhotoAlbum album = new PhotoAlbum();
                            album.Key = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                            int kindValue = reader["ZKIND"] != DBNull.Value ? Convert.ToInt32(reader["ZKIND"]) : 0;
                            album.Kind = kindValue;
                            // Kind 1000 becomes CameraRoll, with the enum name as title when
                            // ZTITLE is NULL or empty. Every other kind read here becomes Others,
                            // with its title or an empty string.
                            if (kindValue == 1000)
                            {
                                album.Type = PhotoAlbumType.CameraRoll;
                                string title = reader["ZTITLE"] != DBNull.Value ? reader["ZTITLE"].ToString() : "";
                                if (string.IsNullOrEmpty(title))
                                {
                                    album.Title = PhotoAlbumType.CameraRoll.ToString();
                                }
                                else
                                {
                                    album.Title = title;
                                }
                            }
                            else
                            {
                                album.Type = PhotoAlbumType.Others;
                                album.Title = reader["ZTITLE"] != DBNull.Value ? reader["ZTITLE"].ToString() : "";
                            }
                            // An exception here, such as the Guid constructor rejecting a blob
                            // that is not 16 bytes, is logged. This album is then not added, and
                            // reading continues with the next row.
                            try
                            {
                                object objUUID = reader["ZUUID"] != DBNull.Value ? reader["ZUUID"] : null;
                                if (objUUID != null)
                                {
                                    byte[] byteData = objUUID as byte[];
                                    if (byteData != null && byteData.Length > 0)
                                    {
                                        // Guid(byte[]) reads the first three groups in
                                        // little-endian byte order, so this text is not the plain
                                        // hex order of the blob. It is then upper-cased.
                                        Guid g = new Guid(byteData);
                                        album.PhotoZUUID = g.ToString().ToUpper();
                                    }
                                }

                                albumlist.Add(album);
                            }
                            catch(Exception exception)
                            {
                                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), SysLog.LogMessager.LogMessageType.Error);
                            }
                        }
                    }
                }
            }

            //查询相册下的所有照片
            if (albumlist != null && albumlist.Count > 0)
            {
                //从ZGENERICASSET获取key
                List<PhotoAlbum> tempAlbumList = new List<PhotoAlbum>();
                // Second pass: for each album, read its asset keys from the link table, keeping
                // only assets whose ZHEIGHT and ZWIDTH are above 0.
                StringBuilder sqlCommand = new StringBuilder();
                string SelectZGENERICASSETkeySql;
                foreach (PhotoAlbum albumItem in albumlist)
                {
                    sqlCommand.Clear();
                    if (_ipod.DeviceInfo.Version.StartsWith("6."))
                    {
                        sqlCommand.Append("SELECT a.Z_8ALBUMS as albumkey,a.Z_14ASSETS as photokey FROM Z_8ASSETS a LEFT OUTER JOIN ZGENERICASSET b WHERE a.Z_8ALBUMS=");
                        // A negative album key ends the whole loop, so albums after it get no
                        // photos.
                        if (albumItem.Key < 0)
                            break;
                        // Example on 6.x with key 12: ... WHERE a.Z_8ALBUMS=12 AND
                        // a.Z_14ASSETS==b.Z_PK AND b.ZHEIGHT>0 AND b.ZWIDTH>0.
                        sqlCommand.Append(albumItem.Key);
                        sqlCommand.Append(" AND a.Z_14ASSETS==b.Z_PK AND b.ZHEIGHT>0 AND b.ZWIDTH>0");
                    }
                    else if (_ipod.DeviceInfo.Version.StartsWith("5."))
                    {
                        sqlCommand.Append("SELECT a.Z_6ALBUMS as albumkey,a.Z_11ASSETS as photokey FROM Z_6ASSETS a LEFT OUTER JOIN ZGENERICASSET b WHERE a.Z_6ALBUMS=");
                        if (albumItem.Key < 0)
                            break;
                        sqlCommand.Append(albumItem.Key);
                        sqlCommand.Append(" AND a.Z_11ASSETS==b.Z_PK AND b.ZHEIGHT>0 AND b.ZWIDTH>0");
                    }
                    try
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(sqlCommand.ToString(), _photoLibraryConnection))
                        {
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        //相册KEY和照片KEY
                                        Photo photo = new Photo();
                                        if (reader["albumkey"] != DBNull.Value)
                                        {
                                            Convert.ToInt32(reader["albumkey"]);//相册KEY
                                        }
                                        photo.Z_key = reader["photokey"] != DBNull.Value ? Convert.ToInt32(reader["photokey"]) : 0;//照片key
                                        // Each photo is tagged with its album's type and title so
                                        // the album it came from can be told apart later.
                                        photo.RotationOrientation = 0;
                                        photo.PhotoAlbumType = albumItem.Type;
                                        photo.AlbumTitle = albumItem.Title;
                                        albumItem.AddPhoto(photo);                                        
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), SysLog.LogMessager.LogMessageType.Error);
                        // Any failed key query empties the whole album list, dropping albums
                        // already read, and stops the loop. The placeholder step at the end may
                        // then add an empty camera roll.
                        tempAlbumList.Clear();
                        albumlist.Clear();
                        break;
                    }
                }
                StringBuilder SelectZGENERICASSETSql;
                // Third pass: read details for every collected key, one query each. A failure is
                // logged and affects only that photo.
                if (albumlist != null && albumlist.Count > 0)
                {
                    SelectZGENERICASSETSql = new StringBuilder();
                    SelectZGENERICASSETSql.Append("SELECT a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
                    SelectZGENERICASSETSql.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
                    SelectZGENERICASSETSql.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,a.ZTITLE,");
                    SelectZGENERICASSETSql.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.ZUUID ");
                    SelectZGENERICASSETSql.Append("FROM ZGENERICASSET as a,ZADDITIONALASSETATTRIBUTES as b ");
                    SelectZGENERICASSETSql.Append("WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK AND a.Z_PK=");
                    foreach (PhotoAlbum album in albumlist)
                    {
                        foreach (Photo photo in album.AllPhotoList)
                        {
                            try{
                                // Example: key 88 gives a query ending in "a.Z_PK=88" that returns
                                // at most one joined row.
                                SelectZGENERICASSETkeySql = SelectZGENERICASSETSql.ToString() + photo.Z_key;
                                ReadPhotoData(photo, SelectZGENERICASSETkeySql);
                            }catch (Exception exception)
                            {
                                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), SysLog.LogMessager.LogMessageType.Error);
                            }
                        }
                    }
                }
            }

            // Only the camera roll variant adds a placeholder. Its Key of 0 is passed on by
            // QueryAlumData, so the library query then uses no camera roll filter.
            if (IsCameraRoll)
            {
                //没有相机相簿，则创建空白的相簿
                if (albumlist == null || albumlist.Count == 0)
                {
                    PhotoAlbum cameraAlbum = new PhotoAlbum();
                    cameraAlbum.Key = 0;
                    cameraAlbum.Kind = 1000;
                    cameraAlbum.Type = PhotoAlbumType.CameraRoll;
                    cameraAlbum.Title = PhotoAlbumType.CameraRoll.ToString();
                    albumlist.Add(cameraAlbum);
                }
            }
            
        }

        
        /// <summary>
        /// 获取的索引
        /// </summary>
        /// <param name="SelectZGENERICASSETSql"></param>
        /// <param name="photo"></param>
        private void ReadPhotoData(Photo photo, string SelectZGENERICASSETSql)
        {
            // Runs a query built for one asset key and copies each returned row into the same
            // Photo. With several rows, the last one wins; with none, the photo keeps the values
            // it already had.
            using (SQLiteCommand innercmd = new SQLiteCommand(SelectZGENERICASSETSql, _photoLibraryConnection))
            {
                using (SQLiteDataReader innerreader = innercmd.ExecuteReader())
                {
                    if (innerreader.HasRows)
                    {
                        while (innerreader.Read())
                        {
                            AssignPhotoData(photo, innerreader);
                        }
                    }
                }
            }
        }


        #region 创建PhotoAlbum.All相册

        /// <summary>
        /// 创建图库相册
        /// </summary>
        /// <param name="CrKey"></param>
        /// <param name="PsKey"></param>
        /// <returns></returns>
        private PhotoAlbum CreatePhotoLibraryAlbum(int CrKey, int PsKey)
        {
            // A built-in All album with fixed Key -10, filled from QueryPhotoLibraryInfo.
            PhotoAlbum PhotoLibrary = new PhotoAlbum();
            PhotoLibrary.Key = -10;
            PhotoLibrary.Type = PhotoAlbumType.All;
            PhotoLibrary.Title = PhotoAlbumType.All.ToString();
            List<Photo> plKeyList = QueryPhotoLibraryInfo(CrKey,PsKey);
            if (plKeyList != null && plKeyList.Count > 0)
            {
                foreach (Photo photo in plKeyList)
                {
                    PhotoLibrary.AddPhoto(photo);
                }
            }
            return PhotoLibrary;
        }


        /// <summary>
        /// 查询图库照片信息
        /// </summary>
        /// <param name="CrKey">Camera Roll Album Key</param>
        /// <param name="PsKey">Photo StreamAlbum Key</param>
        /// <returns></returns>
        private List<Photo> QueryPhotoLibraryInfo(int CrKey,int PsKey)
        {
            // Selects every asset with a thumbnail index of 0 or more that is not linked to the
            // camera roll or photo stream album.
            StringBuilder sqlCommand = new StringBuilder();
            
            sqlCommand.Append("SELECT a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
            sqlCommand.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
            sqlCommand.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,a.ZTITLE,");
            sqlCommand.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.Z_PK,a.ZUUID ");
            sqlCommand.Append("FROM ZGENERICASSET a LEFT OUTER JOIN ZADDITIONALASSETATTRIBUTES b ");
            string wherestring="";
            if (_ipod.DeviceInfo.Version.StartsWith("6."))
            {
                sqlCommand.Append("WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK AND a.Z_PK NOT IN (SELECT Z_14ASSETS FROM Z_8ASSETS");
                wherestring = "Z_8ALBUMS=";
            }
            else if (_ipod.DeviceInfo.Version.StartsWith("5."))
            {
                sqlCommand.Append("WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK AND a.Z_PK NOT IN (SELECT Z_11ASSETS FROM Z_6ASSETS");
                wherestring = "Z_6ALBUMS=";
            }
            
            // A key counts only when it is above 0. Example on 6.x with CrKey 3 and PsKey 9: NOT
            // IN (SELECT Z_14ASSETS FROM Z_8ASSETS WHERE Z_8ALBUMS=3 OR Z_8ALBUMS=9). With both at
            // 0 or below, no inner WHERE is added, so every asset linked to any album is left out.
            if (CrKey > 0 || PsKey > 0)
            {
                sqlCommand.Append(" WHERE ");
                if (CrKey > 0)
                {
                    sqlCommand.Append(wherestring);
                    sqlCommand.Append(CrKey);
                    if (PsKey > 0)
                    {
                        sqlCommand.Append(" OR ");
                    }
                }
                if (PsKey > 0)
                {
                    sqlCommand.Append(wherestring);
                    sqlCommand.Append(PsKey);
                }
            }
            // Closes the subquery opened in the version branch. The thumbnail-index filter applies
            // to the outer query.
            sqlCommand.Append(") AND ZTHUMBNAILINDEX>=0");
            List<Photo> PhotoLibrarylist = new List<Photo>(); 
            using (SQLiteCommand cmd = new SQLiteCommand(sqlCommand.ToString(), _photoLibraryConnection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            Photo photo = new Photo();
                            photo.Z_key = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                            photo.RotationOrientation = 1;
                            // Library photos carry the All album type and a fixed "Photo Library"
                            // title.
                            photo.PhotoAlbumType = PhotoAlbumType.All;
                            photo.AlbumTitle = "Photo Library";
                            AssignPhotoData(photo, reader);
                            PhotoLibrarylist.Add(photo);
                        }
                    }
                }
            }
            return PhotoLibrarylist;            
        }

        #endregion


        #region 转换和拼装

        /// <summary>
        /// 获取日期
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private string GetDate(decimal date)
        {
            // Returns an empty string for 0, and also when AddSeconds or formatting throws; the
            // exception is logged.
            string dateString = "";
            if (date != 0)
            {
                try
                {
                    // Seconds are counted from 2001-01-01 08:00:00. Example: 86400 gives
                    // "2001-01-02 08:00:00".
                    DateTime time = new DateTime(2001, 1, 1, 8, 0, 0);

                    // The decimal is cast to double. Fractions of a second do not show in the
                    // output format.
                    dateString = time.AddSeconds((double)date).ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch (Exception exception)
                {
                    SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), SysLog.LogMessager.LogMessageType.Error);
                }
            }
            return dateString;
        }


        /// <summary>
        /// 赋值数据
        /// </summary>
        /// <param name="photo"></param>
        /// <param name="reader"></param>
        private void AssignPhotoData(Photo photo,SQLiteDataReader reader)
        {
            // There are two separate try blocks, so a failure in the date columns is logged and
            // the type, thumbnail, size, name and UUID columns are still read.
            try
            {
                photo.SaveDassetType = reader["ZSAVEDASSETTYPE"] != DBNull.Value ? Convert.ToInt32(reader["ZSAVEDASSETTYPE"]) : 0;
                photo.ThumbnailIndex = reader["ZTHUMBNAILINDEX"] != DBNull.Value ? Convert.ToInt32(reader["ZTHUMBNAILINDEX"]) : 0;
                decimal capturetime = reader.GetDecimal(2);
                photo.CaptureTimeString = GetDate(capturetime);
                //获取 CaptureTime
                decimal modificationTime = reader.GetDecimal(3);
                // CaptureTime holds the raw modification value as a double, while
                // CaptureTimeString holds the formatted creation date from column 2.
                photo.CaptureTime = Convert.ToDouble(modificationTime);
                string valuelength = modificationTime.ToString();
                // The length of the decimal's text, not its value, decides whether a folder name
                // is set. Example: 370000000.6 rounds to 370000001, and % 100 gives 1, formatted
                // as "01". A value such as 5 has text length 1 and leaves ThmbForderName unset.
                if (valuelength.Length > 2)
                {
                    //小数 转整数
                    photo.ThmbForderName = string.Format("{0:D2}", (int)Math.Round(modificationTime) % 100);
                }
                photo.RecordModDateString = GetDate(modificationTime);
            }
            catch (Exception exception)
            {
                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), SysLog.LogMessager.LogMessageType.Error);
            }
            try
            {
                // A type identifier containing quicktime-movie marks a video and sets IsZDB.
                // Anything else, including NULL or empty, is a photo.
                photo.UniFormTypeIdentifier = reader["ZUNIFORMTYPEIDENTIFIER"] != DBNull.Value ? reader["ZUNIFORMTYPEIDENTIFIER"].ToString() : "";
                //视频类型
                if (!string.IsNullOrEmpty(photo.UniFormTypeIdentifier))
                {
                    if (photo.UniFormTypeIdentifier.Contains("quicktime-movie"))
                    {
                        photo.Type = Photo.PhotoType.Video;
                        photo.IsZDB = true;
                    }
                    else
                    {
                        photo.Type = Photo.PhotoType.Photo;
                    }
                }
                else
                {
                    photo.Type = Photo.PhotoType.Photo;
                }
                photo.ThumnailHeight = reader["ZEMBEDDEDTHUMBNAILHEIGHT"] != DBNull.Value ? Convert.ToInt32(reader["ZEMBEDDEDTHUMBNAILHEIGHT"]) : 0;
                photo.ThumnailLength = reader["ZEMBEDDEDTHUMBNAILLENGTH"] != DBNull.Value ? Convert.ToInt32(reader["ZEMBEDDEDTHUMBNAILLENGTH"]) : 0;
                photo.ThumnailOffset = reader["ZEMBEDDEDTHUMBNAILOFFSET"] != DBNull.Value ? Convert.ToInt32(reader["ZEMBEDDEDTHUMBNAILOFFSET"]) : 0;
                photo.ThumnailWidth = reader["ZEMBEDDEDTHUMBNAILWIDTH"] != DBNull.Value ? Convert.ToInt32(reader["ZEMBEDDEDTHUMBNAILWIDTH"]) : 0;
                int orientation = reader["ZORIGINALORIENTATION"] != DBNull.Value ? Convert.ToInt32(reader["ZORIGINALORIENTATION"]) : 0;
                photo.setOrientation(orientation);
                photo.Directory = reader["ZDIRECTORY"] != DBNull.Value ? reader["ZDIRECTORY"].ToString() : "";
                photo.Filename = reader["ZFILENAME"] != DBNull.Value ? reader["ZFILENAME"].ToString() : "";
                photo.Title = reader["ZTITLE"] != DBNull.Value ? reader["ZTITLE"].ToString() : "";
                // The direct cast unboxes, so the column must come back as a long. Any other type
                // throws, and the catch below then skips the remaining fields.
                photo.FileSize = reader["ZORIGINALFILESIZE"] != DBNull.Value ? (long)reader["ZORIGINALFILESIZE"] : 0;

                photo.Height = reader["ZORIGINALHEIGHT"] != DBNull.Value ? Convert.ToInt32(reader["ZORIGINALHEIGHT"]) : 0;
                photo.Width = reader["ZORIGINALWIDTH"] != DBNull.Value ? Convert.ToInt32(reader["ZORIGINALWIDTH"]) : 0;
                // The UUID is built from upper-case hex through CreatePhotoUUID. A NULL blob, or a
                // value that is not a byte array, leaves PhotoUUID unset because bytesToHexString
                // returns null.
                object objUUID = reader["ZUUID"] != DBNull.Value ? reader["ZUUID"] : null;
                if (objUUID != null)
                {
                    byte[] byteData = objUUID as byte[];
                    string StringUUID = bytesToHexString(byteData);
                    if (!string.IsNullOrEmpty(StringUUID))
                    {
                        StringUUID = StringUUID.ToUpper();
                        photo.PhotoUUID = CreatePhotoUUID(StringUUID);
                    }
                } 
            }
            catch (Exception exception)
            {
                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), SysLog.LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Each byte becomes two digits of lowercase hex. Example: {0x0A, 0x00, 0xFF} gives
        /// "0a00ff". Returns null for null or empty input.
        /// </summary>
        public static string bytesToHexString(byte[] src)
        {
            StringBuilder stringBuilder = new StringBuilder("");
            if (src == null || src.Length <= 0)
            {
                return null;
            }
            for (int i = 0; i < src.Length; i++)
            {
                stringBuilder.Append(src[i].ToString("x2"));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 创建PhotoUUID
        /// </summary>
        /// <param name="UUIDValues"></param>
        /// <returns></returns>
        private string CreatePhotoUUID(string UUIDValues)
        {
            string value = "";
            // More than ten characters are split into groups of 8-4-4-4 and then the rest.
            // Example: "0123456789ABCDEF0123456789ABCDEF" gives
            // "01234567-89AB-CDEF-0123-456789ABCDEF".
            if (UUIDValues.Length > 10)
            {
                string one = UUIDValues.Substring(0, 8);
                string two = UUIDValues.Substring(8, 4);
                string three = UUIDValues.Substring(12, 4);
                string four = UUIDValues.Substring(16, 4);
                string five = UUIDValues.Substring(20, UUIDValues.Length - 20);
                value = string.Format("{0}-{1}-{2}-{3}-{4}", one, two, three, four, five);
            }
            else
            {
                // Ten characters or fewer are right-aligned into the dashed zero pattern: the
                // pattern is cut by the input's length and the input is appended. Example: "AB"
                // gives "00000000-0000-0000-0000-0000000000AB".
                value="00000000-0000-0000-0000-000000000000";
                value = value.Substring(0, value.Length - UUIDValues.Length);
                value += UUIDValues;
            }
            return value;
        }
        #endregion


        /// <summary>
        /// 读取新新添加的相簿和名称相同的相簿
        /// </summary>
        /// <returns></returns>
        public override List<PhotoAlbum> ReadNewCreateAlbum(IPod ipod)
        {
            // A null device returns null instead of a list.
            if (ipod == null)
            {
                return null;
            }
            _ipod = ipod;
            List<PhotoAlbum> albumlist = new List<PhotoAlbum>();
            if (connectionDB())
            {
                //添加Kind为CameraRoll、Others的相册
                QueryCameraRollOrOthersAlbum(albumlist,false);
                closeDB();
            }
            return albumlist;
        }

        private void RefreshAppointAlbum(string RefreshAlbumName)
        {
        }


        /// <summary>
        /// 仅用于导入照片操作
        /// </summary>
        /// <param name="AlbumKey"></param>
        public override List<Photo> ReadImportPhoto(int AlbumKey, IPod ipod)
        {
            // Returns assets added after the last recorded maximum key, then records the new
            // maximum. Two calls in a row therefore return, the second time, only assets added in
            // between.
            int photokey = 0;
            List<Photo> photolist = new List<Photo>();
            if (connectionDB())
            {
                // A device already held is kept; the argument is used only when none is set.
                if (_ipod == null)
                {
                    _ipod = ipod;
                }
                // LastphotoKey comes from an earlier GetMaxZ_PKUUID, for example through
                // QueryAlumData or ResetPhotoMaxKeyAndUUID.
                photokey = _ipod.LastphotoKey;
                StringBuilder sqlCommand = new StringBuilder();
                sqlCommand.Append("select a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
                sqlCommand.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
                sqlCommand.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,a.ZTITLE,");
                sqlCommand.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.Z_PK,a.ZUUID from ZGENERICASSET AS a,ZADDITIONALASSETATTRIBUTES as b WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK ");
                if (_ipod.DeviceInfo.Version.StartsWith("6."))
                {
                    // Example on 6.x with LastphotoKey 120: ... IN (SELECT Z_14ASSETS FROM
                    // Z_8ASSETS WHERE Z_14ASSETS>120). Only assets linked to some album are found,
                    // and an asset linked to two albums still appears once because of IN.
                    sqlCommand.Append("AND a.Z_PK IN (SELECT Z_14ASSETS FROM Z_8ASSETS WHERE Z_14ASSETS>");
                }
                else if (_ipod.DeviceInfo.Version.StartsWith("5."))
                {
                    sqlCommand.Append("AND a.Z_PK IN (SELECT Z_11ASSETS FROM Z_6ASSETS WHERE Z_11ASSETS>");
                }
                sqlCommand.Append(photokey);
                sqlCommand.Append(")");

                using (SQLiteCommand cmd = new SQLiteCommand(sqlCommand.ToString(), _photoLibraryConnection))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                Photo photo = new Photo();
                                photo.Z_key = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                                photo.RotationOrientation = 1;
                                AssignPhotoData(photo, reader);
                                photolist.Add(photo);
                            }
                        }
                    }
                }
                // The maximum is moved forward after reading, so the next call starts after these
                // assets.
                GetMaxZ_PKUUID();
                closeDB();
            }           
            return photolist;
        }

        public override void ResetPhotoMaxKeyAndUUID(IPod ipod)
        {
            // Re-records the newest asset key and UUID on the device without reading any albums.
            if (connectionDB())
            {
                if (_ipod == null)
                {
                    _ipod = ipod;
                }
                GetMaxZ_PKUUID();
                closeDB();
            }
        }


        /// <summary>
        /// 查询最新照片所在相册
        /// </summary>
        /// <returns></returns>
        public override void QueryMaxIDAlbum(IPod ipod,PhotoAlbum PhotoAlbumItem)
        {
            connectionDB();
            if (_ipod == null)
            {
                _ipod = ipod;
            }
            StringBuilder sqlCommand = new StringBuilder();
            // 6.x uses Z_8ASSETS; every other version falls to the 5.x names here, unlike the
            // other methods.
            if (_ipod.DeviceInfo.Version.StartsWith("6."))
            {
                // Finds the album linked to the asset with the highest Z_PK. With several link
                // rows, ExecuteScalar takes the first row's album.
                sqlCommand.Append("SELECT Z_8ALBUMS FROM Z_8ASSETS WHERE Z_14ASSETS = (SELECT max(Z_PK) FROM ZGENERICASSET)");
                
            }
            else
            {
                sqlCommand.Append("SELECT Z_6ALBUMS FROM Z_6ASSETS WHERE Z_11ASSETS = (SELECT max(Z_PK) FROM ZGENERICASSET)");

            }
            using (SQLiteCommand cmd = new SQLiteCommand(sqlCommand.ToString(), _photoLibraryConnection))
            {
                object obj = cmd.ExecuteScalar();
                // A null result keeps the item's incoming Key. A value that cannot be converted
                // sets it to 0.
                if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                {
                    try
                    {
                        PhotoAlbumItem.Key = Convert.ToInt32(obj); ;
                    }
                    catch (Exception)
                    {
                        PhotoAlbumItem.Key = 0;
                    }
                }
            }
            // The key stays above 0 only if ZGENERICALBUM has that album with the same title as
            // PhotoAlbumItem. The title is sent as a parameter, with a null title sent as an empty
            // string.
            if (PhotoAlbumItem.Key > 0)
            {
                StringBuilder sql = new StringBuilder();
                sql.Append("SELECT Z_PK,ZUUID FROM ZGENERICALBUM WHERE Z_PK=");
                sql.Append(PhotoAlbumItem.Key);
                sql.Append(" AND ");
                sql.Append("ZTITLE=@title");
                using (SQLiteCommand cmd = new SQLiteCommand(sql.ToString(), _photoLibraryConnection))
                {
                    cmd.Parameters.AddWithValue("@title", PhotoAlbumItem.Title ?? "");
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                PhotoAlbumItem.Key = reader["Z_PK"] != null ? Convert.ToInt32(reader["Z_PK"]) : 0;
                                object objUUID = reader["ZUUID"] != DBNull.Value ? reader["ZUUID"] : null;
                                if (objUUID != null)
                                {
                                    byte[] byteData = objUUID as byte[];
                                    // The album UUID here is hex-based like the photo UUIDs, not
                                    // the Guid form set in QueryCameraRollOrOthersAlbum.
                                    string StringUUID = bytesToHexString(byteData);
                                    if (!string.IsNullOrEmpty(StringUUID))
                                    {
                                        StringUUID = StringUUID.ToUpper();
                                        PhotoAlbumItem.PhotoZUUID = CreatePhotoUUID(StringUUID);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No matching album resets Key to 0, so the reload below and the
                            // max-key update are skipped.
                            PhotoAlbumItem.Key = 0;
                        }
                    }
                }
                // Photos are reloaded only when the album has a UUID that differs from the passed
                // device's LastphotoUUID.
                if (PhotoAlbumItem.Key > 0 && !string.IsNullOrEmpty(PhotoAlbumItem.PhotoZUUID) && PhotoAlbumItem.PhotoZUUID != ipod.LastphotoUUID)
                {
                    StringBuilder SelectPhotoKeysql = new StringBuilder();
                    SelectPhotoKeysql.Append("select a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
                    SelectPhotoKeysql.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
                    SelectPhotoKeysql.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,a.ZTITLE,");
                    SelectPhotoKeysql.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.Z_PK,a.ZUUID from ZGENERICASSET AS a,ZADDITIONALASSETATTRIBUTES as b WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK ");
                    //根据相簿Key查询相簿下所有照片的详细信息
                    if (_ipod.DeviceInfo.Version.StartsWith("6."))
                    {
                        SelectPhotoKeysql.Append("AND a.Z_PK IN (SELECT Z_14ASSETS FROM Z_8ASSETS WHERE Z_8ALBUMS=");
                    }
                    else if (_ipod.DeviceInfo.Version.StartsWith("5."))
                    {
                        SelectPhotoKeysql.Append("AND a.Z_PK IN (SELECT Z_11ASSETS FROM Z_6ASSETS WHERE Z_6ALBUMS=");
                    }
                    SelectPhotoKeysql.Append(PhotoAlbumItem.Key);
                    SelectPhotoKeysql.Append(")");
                    // The list is cleared just before the reload, so a failing query leaves the
                    // album empty.
                    PhotoAlbumItem.AllPhotoList.Clear();
                    using (SQLiteCommand cmd = new SQLiteCommand(SelectPhotoKeysql.ToString(), _photoLibraryConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    Photo photo = new Photo();
                                    photo.Z_key = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                                    photo.RotationOrientation = 1;
                                    AssignPhotoData(photo, reader);
                                    PhotoAlbumItem.AddPhoto(photo);
                                }
                            }
                        }
                    }
                }
                // The newest key and UUID are updated only when the album check passed; otherwise
                // they stay as they were.
                GetMaxZ_PKUUID();
            }
            // Closed on every path that completes normally, whether or not an album was found.
            closeDB();
        }
    }
}

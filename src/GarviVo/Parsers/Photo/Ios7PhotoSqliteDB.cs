/*
 * Reads albums and photo records from a photo-library SQLite database and turns them into
 * PhotoAlbum and Photo objects, using the connection, the device model _ipod and the IsHight and
 * IsNewHight flags inherited from AbstractPhotoSqliteDB. Most public entry points open the
 * connection with connectionDB, run the private query helpers and close it with closeDB. The
 * Refresh overrides that take no IPod instead run on whatever connection the caller already
 * opened. Album membership sits in a join table whose table and column names change with the two
 * flags, so every membership query picks one of three name sets, and per-asset fields are filled
 * by AssignPhotoData from any row carrying the shared column list. GetMaxZ_PKUUID stores the
 * newest asset key and UUID on _ipod as a watermark, which ReadImportPhoto and QueryMaxIDAlbum
 * read before they refresh it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data.SQLite;

namespace GarviVo.Parsers.Photo
{
    /// <summary>
    /// Keeps no query state of its own: the connection, the device model _ipod and the IsHight and
    /// IsNewHight flags it works with all come from the base class.
    /// </summary>
    internal class Ios7PhotoSqliteDB : AbstractPhotoSqliteDB
    {
        private string _photoSyncplist = "/Photos/Sync/PhotoLibrary.plist.lastsynced";
        public Ios7PhotoSqliteDB(string dbPath)
            : base(dbPath)
        {
        }

        public override void CreateQueryAlbumSql()
        {
            
        }

        /// <summary>
        /// Query Album
        /// </summary>
        /// <returns></returns>
        public override List<PhotoAlbum> QueryAlbumPhotos()
        {
            // Delegates to QueryAlumData, which opens and closes the connection itself, so no
            // connection is needed beforehand and a database that cannot be opened gives an empty
            // list.
            ToolsHelper.SysLog.LogMessager.WriteInfo("Begin Query AlbumPhoto.");
            return QueryAlumData();
        }

        /// <summary>
        /// FillPhoto
        /// </summary>
        /// <param name="photoAlbum">相册</param>
        /// <param name="ipod">设备数据模型</param>
        /// <returns></returns>
        public override PhotoAlbum RefreshPhotos(PhotoAlbum photoAlbum, IPod ipod)
        {
            // A null device returns null before any query runs; otherwise _ipod is replaced by the
            // given device, so later calls that only fill _ipod when it is null keep this one.
            if (ipod == null) return null;

            _ipod = ipod;
            //组织SQL
            if ((connectionDB()))
            {
                // Every album type except All is rebuilt from its membership rows; the All album
                // takes the else branch and is refilled from the whole library by
                // RefreshPhotoLibraryInfo.
                if (photoAlbum.Type!=PhotoAlbumType.All)
                {
                    StringBuilder queryMax = new StringBuilder();

                    string albumColumn = "";
                    string assetColumn = "";
                    // The membership table and its columns depend on the two flags: IsHight with
                    // IsNewHight uses Z_17ASSETS (Z_17ALBUMS, Z_24ASSETS), IsHight alone uses
                    // Z_16ASSETS (Z_16ALBUMS, Z_23ASSETS), and otherwise Z_11ASSETS (Z_11ALBUMS,
                    // Z_17ASSETS). The same three-way choice repeats in every membership query in
                    // this class.
                    if (IsHight)
                    {
                        if (IsNewHight)
                        {
                            albumColumn = "Z_17ALBUMS";
                            assetColumn = "Z_24ASSETS";
                            queryMax.Append("SELECT Z_17ALBUMS,Z_24ASSETS FROM Z_17ASSETS WHERE Z_17ALBUMS=");
                        }
                        else
                        {
                            albumColumn = "Z_16ALBUMS";
                            assetColumn = "Z_23ASSETS";
                            queryMax.Append("SELECT Z_16ALBUMS,Z_23ASSETS FROM Z_16ASSETS WHERE Z_16ALBUMS=");
                        }
                    }
                    else
                    {
                        albumColumn = "Z_11ALBUMS";
                        assetColumn = "Z_17ASSETS";
                        queryMax.Append("SELECT Z_11ALBUMS,Z_17ASSETS FROM Z_11ASSETS WHERE Z_11ALBUMS=");
                    }

                    // The album key is appended as a plain number, so for key 5 without IsHight
                    // the text ends in "WHERE Z_11ALBUMS=5".
                    queryMax.Append(photoAlbum.Key);
                    string queryMaxSQL = queryMax.ToString();


                    // Each Photo here starts as a bare holder of one asset key; its other fields
                    // are filled only by the per-key detail queries further down.
                    List<Photo> cameraRollKeys = new List<Photo>();
                    using (SQLiteCommand queryMaxComm = new SQLiteCommand(queryMaxSQL, _photoLibraryConnection))
                    {
                        using (SQLiteDataReader queryMaxReader = queryMaxComm.ExecuteReader())
                        {
                            if (queryMaxReader.HasRows)
                            {
                                while (queryMaxReader.Read())
                                {
                                    Photo photo = new Photo();
                                    
                                    if (queryMaxReader[albumColumn] != DBNull.Value)
                                    {
                                        int temp = System.Convert.ToInt32(queryMaxReader[albumColumn]);
                                    }
                                    // A NULL asset key becomes 0; the detail query for a.Z_PK=0
                                    // then matches nothing, and that Photo is still added with
                                    // default fields.
                                    photo.Z_key = queryMaxReader[assetColumn] != DBNull.Value ? System.Convert.ToInt32(queryMaxReader[assetColumn]) : 0;

                                    cameraRollKeys.Add(photo);
                                }
                            }
                        }
                    }

                    // The album's existing photos are cleared first, so an album with no members
                    // ends up empty.
                    photoAlbum.AllPhotoList.Clear();
                    if ((cameraRollKeys != null) && (cameraRollKeys.Count() > 0))
                    {

                        StringBuilder queryZGENERICASSETSql = new StringBuilder();
                        queryZGENERICASSETSql.Append("SELECT a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
                        queryZGENERICASSETSql.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
                        queryZGENERICASSETSql.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,a.ZTITLE,");
                        queryZGENERICASSETSql.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.ZUUID,a.ZKINDSUBTYPE,b.ZORIGINALFILENAME ");
                        queryZGENERICASSETSql.Append("FROM ZGENERICASSET a LEFT OUTER JOIN ZADDITIONALASSETATTRIBUTES b ");
                        // The match on ZADDITIONALATTRIBUTES sits in WHERE, so an asset without an
                        // attributes row returns no row and its Photo keeps only its key. The
                        // asset key is concatenated onto this prefix once per photo.
                        queryZGENERICASSETSql.Append("WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK AND a.Z_PK=");
                        // One detail query runs per member, so an album of 200 photos costs 201
                        // queries counting the membership query; photos keep the order of the
                        // membership rows.
                        foreach (Photo key in cameraRollKeys)
                        {
                            string selectZGENERICASSETSql = queryZGENERICASSETSql.ToString() + key.Z_key;
                            ReadPhotoData(key, selectZGENERICASSETSql);
                            photoAlbum.AllPhotoList.Add(key);
                        }
                    }
                }
                else
                {
                    RefreshPhotoLibraryInfo(photoAlbum);
                }
                // closeDB runs only on the branch where connectionDB succeeded; when it fails the
                // album comes back untouched.
                closeDB();
            }
            return photoAlbum;
        }

        /// <summary>
        /// Uses _photoLibraryConnection as it finds it, so the caller must already have opened it,
        /// as RefreshPhotos does. It ends by assigning a new list from QueryPhotoLibraryData to
        /// AllPhotoList rather than clearing the old one, so any other holder of the old list still
        /// sees the old photos.
        /// </summary>
        public override void RefreshPhotoLibraryInfo(PhotoAlbum photoAlbum)
        {
            StringBuilder PhotoStreamSql = new StringBuilder();
            PhotoStreamSql.Append("SELECT Z_PK FROM ZGENERICALBUM WHERE Z_ENT=(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME ='PhotoStreamAlbum')");
            using (SQLiteCommand PhotoStreamComm = new SQLiteCommand(PhotoStreamSql.ToString(), _photoLibraryConnection))
            {
                object photoStreamKey = PhotoStreamComm.ExecuteScalar();
                if (photoStreamKey != null)
                {
                    int temp = System.Convert.ToInt32(photoStreamKey);
                }

            }

            StringBuilder queryZGenericAlbumSql = new StringBuilder();
            queryZGenericAlbumSql.Append("SELECT Z_PK FROM ZGENERICALBUM WHERE ZKIND=1000");
            using (SQLiteCommand queryZGENERICALBUM = new SQLiteCommand(queryZGenericAlbumSql.ToString(), _photoLibraryConnection))
            {
                object cameraRollKey = queryZGENERICALBUM.ExecuteScalar();
                if (cameraRollKey != null)
                {
                    int key = System.Convert.ToInt32(cameraRollKey);
                }
            }

            //Select All Photo
            photoAlbum.AllPhotoList = QueryPhotoLibraryData();       
        }

        /// <summary>
        /// Runs on the caller's open connection. Albums of kinds 1000, 1550 and 2 are appended to
        /// the given list, photo lookups then run over every album in that list, including ones it
        /// already held, and a placeholder camera roll with key 0 is added if the list is still
        /// empty afterwards.
        /// </summary>
        public override void RefreshCameraRollOtherAlbum(List<PhotoAlbum> PhotoAlbum)
        {
            QueryCameraRollOrOthersAlbum(PhotoAlbum, true);
        }

        /// <summary>
        /// Needs an open connection. QueryPhotoStreamAlbum returns a new album on every path, so a
        /// non-null target always gets its photo list replaced; the old list object is cleared
        /// first, which empties it for anything else still holding it.
        /// </summary>
        public override void RefreshPhotoStreamAlbum(PhotoAlbum PhotoStreamAlbum )
        {
            if (PhotoStreamAlbum != null)
            {
                PhotoAlbum photoStream = QueryPhotoStreamAlbum();
                if (photoStream != null)
                {
                    if (PhotoStreamAlbum.AllPhotoList != null)
                    {
                        PhotoStreamAlbum.AllPhotoList.Clear();
                    }
                    PhotoStreamAlbum.AllPhotoList = photoStream.AllPhotoList;
                }
            }
        }
        /// <summary>
        /// QueryAlumData
        /// </summary>
        /// <returns></returns>
        public List<PhotoAlbum> AssistQuery()
        {
            // Same work as QueryAlbumPhotos without the log line: a full album read that opens and
            // closes its own connection.
            return QueryAlumData();
        }

        #region//Query
        /// <summary>
        /// Builds the full album list for the device. It first refreshes the newest asset key and
        /// UUID on _ipod, then reads Photo Stream, the camera roll and other albums, and the Photo
        /// Library. It closes the connection before deriving the in-memory Video and Panoramas
        /// albums and handing the list to the plist check. _ipod must be set before the call
        /// because GetMaxZ_PKUUID writes to it, and when connectionDB fails an empty list is
        /// returned and none of the later steps run.
        /// </summary>
        private List<PhotoAlbum> QueryAlumData()
        {
            List<PhotoAlbum> albumlist = new List<PhotoAlbum>();
            if ((connectionDB()))
            {
                //1.组织PhotoStream信息
                GetMaxZ_PKUUID();

                ToolsHelper.SysLog.LogMessager.WriteInfo("Query Photo Stream Album Content");
                // QueryPhotoStreamAlbum never returns null, so photoStreamKey ends up as the
                // stream album's key, or 0 when the database has none.
                PhotoAlbum photoStream = QueryPhotoStreamAlbum();
                int photoStreamKey = 0;
                if (photoStream != null)
                {
                    photoStreamKey = photoStream.Key;
                }

                //2.组织CameraRoll And Others Album 信息
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query CameraRoll And Others Album Content");
                // With true, the camera roll kind is included and the call leaves at least one
                // album in the list, adding a placeholder camera roll with key 0 if nothing could
                // be read.
                QueryCameraRollOrOthersAlbum(albumlist, true);
                int bIsCameraRoll = -1;
                PhotoAlbum cameraRoll = null;
                int cameraRollKey = 0;
                if ((albumlist != null) && (albumlist.Count > 0))
                {
                    // FindIndex gives -1 when no camera roll exists; this index decides where the
                    // library and stream albums are placed below.
                    bIsCameraRoll = albumlist.FindIndex(x => x.Type == PhotoAlbumType.CameraRoll);
                    cameraRoll = albumlist.Find(x => x.Type == PhotoAlbumType.CameraRoll);
                    albumlist.FindAll(x => x.Type != PhotoAlbumType.CameraRoll);
                    if (cameraRoll != null)
                    {
                        // cameraRollKey stays 0 when there is no camera roll, which is also the
                        // key of the placeholder camera roll.
                        cameraRollKey = cameraRoll.Key;
                    }
                }
                //3.组织Photo Library信息
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query PhotoLibrary Content");
                // Produces the album with key -10 and Type All holding every library photo, read
                // while the connection is still open.
                PhotoAlbum photolibrary = CreatePhotoLibraryAlbum(cameraRollKey, photoStreamKey);

                // Only a camera roll at index 0 triggers the inserts: [CameraRoll, Travel] becomes
                // [CameraRoll, All, PhotoStream, Travel]. Otherwise both are appended, so [Travel,
                // CameraRoll] becomes [Travel, CameraRoll, PhotoStream, All]. Insert(1) cannot go
                // out of range here because index 0 implies at least one element.
                if (bIsCameraRoll == 0)
                {
                    albumlist.Insert(1, photolibrary);
                    albumlist.Insert(2, photoStream);
                }
                else
                {
                    albumlist.Add(photoStream);
                    albumlist.Add(photolibrary);
                }

                // The connection is closed before the next steps, which build the Video and
                // Panoramas albums from photos already held in memory.
                closeDB();

                //读取Photos.sqlitedb中的相册内容结束后，读取iPhone内相册与Photos.sqlitedb内相册的差集结果
                ToolsHelper.SysLog.LogMessager.WriteInfo("Read Sync Plist Null Album Content.");
                // Video and Panoramas are appended after every other album, and only when a camera
                // roll album exists; the key-0 placeholder also counts as one.
                if (cameraRoll != null)
                {
                    List<Photo> CameraRollPhotos = cameraRoll.AllPhotoList;
                    albumlist.Add(CreateVideoAlbum(CameraRollPhotos));
                    albumlist.Add(CreatePanoramasAlbum(CameraRollPhotos));
                }
                //读同步过相册内容
            ToolsHelper.SysLog.LogMessager.WriteInfo("Read Sync Plist Null Album.");
                // The checker is built for the current device and receives the complete list,
                // including the in-memory albums appended just above.
                Transfer.Util.Photo.ReadPlistNullAlbum readPlistNullAlbum = new Transfer.Util.Photo.ReadPlistNullAlbum(_ipod);
                readPlistNullAlbum.CheckLastsyncedPlist(albumlist);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Sync Plist Null Album End.");
            }

            return albumlist;
            
        }

        /// <summary>
        /// Creates an in-memory album with key -2 and Kind 2 whose photos are the camera roll
        /// entries that AssignPhotoData marked as Video, which happens when the uniform type
        /// identifier contains "quicktime-movie". A null or empty input gives an album with no
        /// photos added.
        /// </summary>
        private PhotoAlbum CreateVideoAlbum(List<Photo> CameraRollPhotos)
        {
            //创建Video相册
            PhotoAlbum photoAlbum = new PhotoAlbum();
            photoAlbum.Key = -2;
            photoAlbum.Type = PhotoAlbumType.Video;
            photoAlbum.Title = PhotoAlbumType.Video.ToString();
            photoAlbum.Kind = 2;
            //查询照片类型为Video的照片
            if ((CameraRollPhotos != null) && (CameraRollPhotos.Count > 0))
            {
                List<Photo> photoVideos = CameraRollPhotos.FindAll(c => c.Type == Photo.PhotoType.Video);
                photoAlbum.AllPhotoList.AddRange(photoVideos);
            }

            return photoAlbum;
        }

        /// <summary>
        /// Works like CreateVideoAlbum but with key -3, selecting camera roll photos whose
        /// ZKINDSUBTYPE was read as 1. Negative keys such as -2, -3 and -10 mark albums built in
        /// memory, and QueryCameraRollOrOthersAlbum stops its photo lookup at the first album with
        /// a negative key.
        /// </summary>
        private PhotoAlbum CreatePanoramasAlbum(List<Photo> CameraRollPhotos)
        {
            //创建Panoramas相册
            PhotoAlbum photoAlbum = new PhotoAlbum();
            photoAlbum.Key = -3;
            photoAlbum.Type = PhotoAlbumType.Panoramas;
            photoAlbum.Title = PhotoAlbumType.Panoramas.ToString();
            photoAlbum.Kind = 2;
            //查询全景照片
            if ((CameraRollPhotos != null) && (CameraRollPhotos.Count > 0))
            {
                List<Photo> photoVideos = CameraRollPhotos.FindAll(c => c.KindSubType == 1);
                photoAlbum.AllPhotoList.AddRange(photoVideos);
            }

            return photoAlbum;
        }

        /// <summary>
        /// Reads the asset row with the largest Z_PK and stores its key as _ipod.LastphotoKey and
        /// its UUID, formatted by CreatePhotoUUID, as _ipod.LastphotoUUID. It needs an open
        /// connection and a non-null _ipod. With no assets both values keep what they held, and a
        /// NULL UUID leaves LastphotoUUID unchanged. No exception is caught here, so a failure
        /// reaches the caller.
        /// </summary>
        private void GetMaxZ_PKUUID()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Get Photos Max Key");
            string selectZGENERICASSETSql = "SELECT Z_PK,ZUUID FROM ZGENERICASSET WHERE Z_PK = (SELECT MAX(Z_PK) FROM ZGENERICASSET)";
            using (SQLiteCommand command = new SQLiteCommand(selectZGENERICASSETSql, _photoLibraryConnection))
            {
                using (SQLiteDataReader dataReader = command.ExecuteReader())
                {
                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            _ipod.LastphotoKey = dataReader["Z_PK"] != null ? Convert.ToInt32(dataReader["Z_PK"]) : 0;
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Photos Max Key:" + _ipod.LastphotoKey);
                            object UUIDValues = dataReader["ZUUID"] != DBNull.Value ? dataReader["ZUUID"] : null;
                            if (UUIDValues != null)
                            {
                                string strUUIDValues = "";

                                // A text UUID is used as stored, while a blob becomes lowercase
                                // hex, so 16 bytes give 32 characters that CreatePhotoUUID splits
                                // 8-4-4-4-12; unlike AssignPhotoData, nothing is upper-cased here.
                                if (UUIDValues is string)
                                {
                                    strUUIDValues = UUIDValues.ToString();

                                }
                                else
                                {
                                    byte[] temp = UUIDValues as byte[];
                                    strUUIDValues = bytesToHexString(temp);
                                }
                                _ipod.LastphotoUUID = CreatePhotoUUID(strUUIDValues);
                                ToolsHelper.SysLog.LogMessager.WriteInfo("Last photo UUID:" + _ipod.LastphotoUUID);
                            }
                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the album whose entity is named 'PhotoStreamAlbum' through Z_PRIMARYKEY and
        /// returns a new PhotoStream album on every path. When no such album exists the key is 0
        /// and no photos are read; otherwise the members and their details come back in a single
        /// query.
        /// </summary>
        private PhotoAlbum QueryPhotoStreamAlbum()
        {
            //查询 Photo Stream
            PhotoAlbum PhotoStream = null;
            StringBuilder PhotoStreamSql = new StringBuilder();
            PhotoStreamSql.Append("SELECT Z_PK FROM ZGENERICALBUM WHERE Z_ENT=(SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME ='PhotoStreamAlbum')");
            int photoStreamKey = -1;
            using (SQLiteCommand PhotoStreamComm = new SQLiteCommand(PhotoStreamSql.ToString(), _photoLibraryConnection))
            {
                object o = PhotoStreamComm.ExecuteScalar();
                // ExecuteScalar returns null when no row matches, which becomes key 0 and skips
                // the photo query below.
                photoStreamKey = o != null ? Convert.ToInt32(o) : 0;
            }

            PhotoStream = new PhotoAlbum();
            PhotoStream.Key = photoStreamKey;
            PhotoStream.Type = PhotoAlbumType.PhotoStream;
            PhotoStream.Title = PhotoAlbumType.PhotoStream.ToString();

            if (photoStreamKey > 0)
            {
                StringBuilder streamPhotosQuerySql = new StringBuilder();
                streamPhotosQuerySql.Append("select a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
                streamPhotosQuerySql.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
                streamPhotosQuerySql.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,");
                // The comma join keeps only assets that have an attributes row, and the IN
                // subquery appended next limits them to this album's members; for key 9 without
                // IsHight the tail reads "IN (SELECT Z_17ASSETS FROM Z_11ASSETS WHERE
                // Z_11ALBUMS=9)".
                streamPhotosQuerySql.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.Z_PK,a.ZUUID,a.ZKINDSUBTYPE,b.ZORIGINALFILENAME from ZGENERICASSET AS a,ZADDITIONALASSETATTRIBUTES as b WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK ");
                if (IsHight)
                {
                    if (IsNewHight)
                    {
                        streamPhotosQuerySql.Append("AND a.Z_PK IN (SELECT Z_24ASSETS FROM Z_17ASSETS WHERE Z_17ALBUMS=");
                    }
                    else
                    {
                        streamPhotosQuerySql.Append("AND a.Z_PK IN (SELECT Z_23ASSETS FROM Z_16ASSETS WHERE Z_16ALBUMS=");
                    }
                }
                else
                {
                    streamPhotosQuerySql.Append("AND a.Z_PK IN (SELECT Z_17ASSETS FROM Z_11ASSETS WHERE Z_11ALBUMS=");
                }
                streamPhotosQuerySql.Append(photoStreamKey);
                streamPhotosQuerySql.Append(")");
                using (SQLiteCommand queryAlbumComm = new SQLiteCommand(streamPhotosQuerySql.ToString(), _photoLibraryConnection))
                {
                    using (SQLiteDataReader queryAlbumReader = queryAlbumComm.ExecuteReader())
                    {
                        if (queryAlbumReader.HasRows)
                        {
                            while (queryAlbumReader.Read())
                            {
                                Photo photo = new Photo();
                                photo.Z_key = queryAlbumReader["Z_PK"] != DBNull.Value ? System.Convert.ToInt32(queryAlbumReader["Z_PK"]) : 0;

                                // Stream photos get orientation 1, the album type and the fixed
                                // title "Photo Stream" before AssignPhotoData fills the rest from
                                // the same row, so one query serves all photos instead of one
                                // query per photo.
                                photo.RotationOrientation = 1;
                                photo.PhotoAlbumType = PhotoAlbumType.PhotoStream;
                                photo.AlbumTitle = "Photo Stream";
                                AssignPhotoData(photo, queryAlbumReader);
                                
                                PhotoStream.AddPhoto(photo);
                            }
                        }
                    }
                }

            }
            return PhotoStream;
        }

        /// <summary>
        /// Works in three passes on an open connection. First it appends one PhotoAlbum per
        /// matching ZGENERICALBUM row, then it adds a key-only Photo for each member asset of every
        /// album in the list, then it fills each Photo through its own detail query. IsCameraRoll
        /// adds kind 1000 to the kinds read and, if the list ends up empty, a placeholder camera
        /// roll. Albums the caller put in the list before the call take part in the second and
        /// third passes too.
        /// </summary>
        private void QueryCameraRollOrOthersAlbum(List<PhotoAlbum> albumlist, bool IsCameraRoll)
        {

            StringBuilder albumQuerySql = new StringBuilder();
            if (IsCameraRoll)
            {
                // Rows come in Z_PK order, so the camera roll lands at index 0 only when its key
                // is lower than that of every other album read; QueryAlumData relies on that index
                // to place the library and stream albums.
                albumQuerySql.Append("SELECT Z_PK,ZKIND,ZTITLE,ZUUID FROM ZGENERICALBUM WHERE  (ZKIND=1000 OR ZKIND=1550 OR ZKIND=2)   ORDER BY Z_PK ASC");
            }
            else
            {
                albumQuerySql.Append("SELECT Z_PK,ZKIND,ZTITLE,ZUUID FROM ZGENERICALBUM WHERE  (ZKIND=1550 OR ZKIND=2)   ORDER BY Z_PK ASC");
            }
            using (SQLiteCommand queryAlbumComm = new SQLiteCommand(albumQuerySql.ToString(), _photoLibraryConnection))
            {
                using (SQLiteDataReader queryAlbumReader = queryAlbumComm.ExecuteReader())
                {
                    if (queryAlbumReader.HasRows)
                    {
                        while (queryAlbumReader.Read())
                        {
                            PhotoAlbum photoAlbum = new PhotoAlbum();
                            photoAlbum.Key = queryAlbumReader["Z_PK"] != DBNull.Value ? System.Convert.ToInt32(queryAlbumReader["Z_PK"]) : 0;
                            int kindType = queryAlbumReader["ZKIND"] != DBNull.Value ? System.Convert.ToInt32(queryAlbumReader["ZKIND"]) : 0;
                            photoAlbum.Kind = kindType;

                            // Kind 1000 is treated as the camera roll and takes the enum name as
                            // its title when ZTITLE is empty; every other kind becomes Others with
                            // its title as stored, which may be empty.
                            if (kindType == 1000)//camera roll
                            {
                                photoAlbum.Type = PhotoAlbumType.CameraRoll;
                                string title = queryAlbumReader["ZTITLE"] != DBNull.Value ? queryAlbumReader["ZTITLE"].ToString() : "";
                                if (string.IsNullOrEmpty(title))
                                {
                                    photoAlbum.Title = PhotoAlbumType.CameraRoll.ToString();
                                }
                                else
                                {
                                    photoAlbum.Title = title;
                                }
                            }
                            else//others
                            {
                                photoAlbum.Type = PhotoAlbumType.Others;
                                photoAlbum.Title = queryAlbumReader["ZTITLE"] != DBNull.Value ? queryAlbumReader["ZTITLE"].ToString() : "";
                            }

                            // Only the UUID read and the Add are guarded. An exception here clears
                            // every album gathered so far, including any the caller passed in, and
                            // the loop goes on with the next row, so albums after the failing row
                            // are still added.
                            try
                            {
                                object uuid = queryAlbumReader["ZUUID"] != DBNull.Value ? queryAlbumReader["ZUUID"] : null;

                                if (uuid != null)
                                {
                                    // Text UUIDs are upper-cased as stored. A blob goes through
                                    // the Guid constructor, which needs exactly 16 bytes and
                                    // throws otherwise, landing in the catch below. That
                                    // constructor reads the first three groups little-endian, so
                                    // bytes 01 02 03 04 05 06 07 08 ... give text starting
                                    // "04030201-0605-0807-".
                                    if (uuid is string)
                                    {
                                        photoAlbum.PhotoZUUID = uuid.ToString().ToUpper();
                                    }
                                    else
                                    {
                                        byte[] uuids = uuid as byte[];
                                        if (uuids != null && uuids.Length > 0)
                                        {
                                            Guid guid = new Guid(uuids);
                                            photoAlbum.PhotoZUUID = guid.ToString().ToUpper();
                                        }
                                    }
                                }

                                albumlist.Add(photoAlbum);
                            }
                            catch (Exception ex)
                            {
                                albumlist.Clear();
                                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                            }
                        }
                    }
                }
            }

            // The second pass runs only on a non-empty list; the same StringBuilder is cleared and
            // reused for each album.
            if ((albumlist != null) && (albumlist.Count > 0))
            {
                //查询相册内所有照片
                List<PhotoAlbum> errorphototAlbum = new List<PhotoAlbum>();
                StringBuilder queryAlbumSql = new StringBuilder();
                foreach (PhotoAlbum p in albumlist)
                {
                    queryAlbumSql.Clear();
                    if (IsHight)
                    {
                        if (IsNewHight)
                        {
                            queryAlbumSql.Append("SELECT a.Z_17ALBUMS as albumkey,a.Z_24ASSETS as photokey FROM Z_17ASSETS a LEFT OUTER JOIN ZGENERICASSET b WHERE a.Z_17ALBUMS=");
                        }
                        else
                        {
                            queryAlbumSql.Append("SELECT a.Z_16ALBUMS as albumkey,a.Z_23ASSETS as photokey FROM Z_16ASSETS a LEFT OUTER JOIN ZGENERICASSET b WHERE a.Z_16ALBUMS=");
                        }
                    }
                    else
                    {
                        queryAlbumSql.Append("SELECT a.Z_11ALBUMS as albumkey,a.Z_17ASSETS as photokey FROM Z_11ASSETS a LEFT OUTER JOIN ZGENERICASSET b WHERE a.Z_11ALBUMS=");
                    }

                    // A negative key ends the pass for this album and every later one in the list;
                    // the albums after it keep whatever photos they already had and get no detail
                    // queries for new members.
                    if (p.Key < 0)
                    {
                        break;
                    }
                    queryAlbumSql.Append(p.Key);
                    if (IsHight)
                    {
                        if (IsNewHight)
                        {
                            // Only members whose asset row has positive ZHEIGHT and ZWIDTH are
                            // kept; because the join condition sits in WHERE, a member with no
                            // ZGENERICASSET row is dropped as well.
                            queryAlbumSql.Append(" AND a.Z_24ASSETS==b.Z_PK AND b.ZHEIGHT>0 AND b.ZWIDTH>0");
                        }
                        else
                        {
                            queryAlbumSql.Append(" AND a.Z_23ASSETS==b.Z_PK AND b.ZHEIGHT>0 AND b.ZWIDTH>0");
                        }
                    }
                    else
                    {
                        queryAlbumSql.Append(" AND a.Z_17ASSETS==b.Z_PK AND b.ZHEIGHT>0 AND b.ZWIDTH>0");
                    }

                    try
                    {
                        using (SQLiteCommand queryAlbumPhotosCommand = new SQLiteCommand(queryAlbumSql.ToString(), _photoLibraryConnection))
                        {
                            using (SQLiteDataReader queryAlbumPhotosReader = queryAlbumPhotosCommand.ExecuteReader())
                            {
                                if (queryAlbumPhotosReader.HasRows)
                                {
                                    while (queryAlbumPhotosReader.Read())
                                    {
                                        Photo photo = new Photo();

                                        if (queryAlbumPhotosReader["albumkey"] != DBNull.Value)
                                        {
                                            int albumkey = System.Convert.ToInt32(queryAlbumPhotosReader["albumkey"]);
                                        }

                                        // A NULL member key becomes 0, which the detail pass then
                                        // cannot match, leaving that Photo with default fields.
                                        photo.Z_key = queryAlbumPhotosReader["photokey"] != DBNull.Value ? System.Convert.ToInt32(queryAlbumPhotosReader["photokey"]) : 0;

                                        // Photos from this path get orientation 0, while the Photo
                                        // Stream and library paths set 1, and they carry the
                                        // owning album's type and title.
                                        photo.RotationOrientation = 0;
                                        photo.PhotoAlbumType = p.Type;
                                        photo.AlbumTitle = p.Title;
                                        p.AddPhoto(photo);
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failing membership query wipes the whole list and stops the pass, so
                        // the detail pass below is skipped; with IsCameraRoll the placeholder
                        // camera roll is then all that remains.
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                        errorphototAlbum.Clear();
                        albumlist.Clear();
                        break;
                    }
                }


                //查询相册内的照片的具体信息
                if ((albumlist != null) && (albumlist.Count > 0))
                {
                    StringBuilder queryZGENERICASSETSql = new StringBuilder();
                    queryZGENERICASSETSql.Append("SELECT a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
                    queryZGENERICASSETSql.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
                    queryZGENERICASSETSql.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,");
                    queryZGENERICASSETSql.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.ZUUID,a.ZKINDSUBTYPE,b.ZORIGINALFILENAME ");
                    queryZGENERICASSETSql.Append("FROM ZGENERICASSET as a,ZADDITIONALASSETATTRIBUTES as b ");
                    queryZGENERICASSETSql.Append("WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK AND a.Z_PK=");

                    // The detail pass costs one query per member photo, and an asset that belongs
                    // to two albums is read twice, once for each Photo object. A failure on one
                    // photo is logged and the loop moves on to the next.
                    foreach (PhotoAlbum a in albumlist)
                    {
                        foreach (Photo p in a.AllPhotoList)
                        {
                            try
                            {
                                string selectZGENERICASSETSql = queryZGENERICASSETSql.ToString() + p.Z_key;
                                ReadPhotoData(p, selectZGENERICASSETSql);
                            }
                            catch (Exception ex)
                            {
                                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                            }
                        }
                    }
                }

            }

            if (IsCameraRoll)
            {
                // The placeholder has key 0, Kind 1000 and no members read from the database. It
                // is added only when the list is empty, so with IsCameraRoll true the caller
                // always finds a camera roll.
                if ((albumlist == null) || (albumlist.Count == 0))
                {
                    PhotoAlbum cameraRollAlbum = new PhotoAlbum();
                    cameraRollAlbum.Key = 0;
                    cameraRollAlbum.Kind = 1000;
                    cameraRollAlbum.Type = PhotoAlbumType.CameraRoll;
                    cameraRollAlbum.Title = PhotoAlbumType.CameraRoll.ToString();
                    albumlist.Add(cameraRollAlbum);
                }
            }
        }

        /// <summary>
        /// Runs the given query and passes every row to AssignPhotoData on the same Photo, so with
        /// several rows the last row's values win; no row leaves the Photo unchanged. Needs an open
        /// connection, and query errors reach the caller.
        /// </summary>
        private void ReadPhotoData(Photo photo, string SelectZGENERICASSETSql)
        {

            using (SQLiteCommand selectZGENERICASSETAlbumComm = new SQLiteCommand(SelectZGENERICASSETSql, _photoLibraryConnection))
            {
                using (SQLiteDataReader selectZGENERICASSETAlbumReader = selectZGENERICASSETAlbumComm.ExecuteReader())
                {
                    if (selectZGENERICASSETAlbumReader.HasRows)
                    {
                        while (selectZGENERICASSETAlbumReader.Read())
                        {
                            AssignPhotoData(photo, selectZGENERICASSETAlbumReader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the All album with key -10 from every photo QueryPhotoLibraryData returns, added
        /// one by one through AddPhoto in creation-date order. It runs on the already open
        /// connection.
        /// </summary>
        private PhotoAlbum CreatePhotoLibraryAlbum(int CrKey, int PsKey)
        {
            //创建Photo Library相册
            PhotoAlbum photo_Albumlibrary = new PhotoAlbum();
            photo_Albumlibrary.Key = -10;
            photo_Albumlibrary.Type = PhotoAlbumType.All;
            photo_Albumlibrary.Title = PhotoAlbumType.All.ToString();

            //查询相册内所有照片

            List<Photo> albumPhotoList = QueryPhotoLibraryData();
            if ((albumPhotoList != null) && (albumPhotoList.Count > 0))
            {
                foreach (Photo photo in albumPhotoList)
                {
                    photo_Albumlibrary.AddPhoto(photo);
                }
            }

            return photo_Albumlibrary;
        }

        /// <summary>
        /// Selects assets that are not members of the given camera roll or photo stream album and
        /// have ZTHUMBNAILINDEX of at least 0, building each Photo as a library photo. For CrKey 3
        /// and PsKey 7 without IsHight the subquery reads "SELECT Z_17ASSETS FROM Z_11ASSETS WHERE
        /// Z_11ALBUMS=3 OR Z_11ALBUMS=7". When neither key is positive the subquery has no WHERE,
        /// so every asset that is in any album is excluded.
        /// </summary>
        private List<Photo> QueryPhotoLibraryInfo(int CrKey, int PsKey)
        {
            //查询相册内所有照片
            StringBuilder queryAlbumPhotosSql = new StringBuilder();
            queryAlbumPhotosSql.Append("SELECT a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
            queryAlbumPhotosSql.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
            queryAlbumPhotosSql.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,");
            queryAlbumPhotosSql.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.Z_PK,a.ZUUID,a.ZKINDSUBTYPE,b.ZORIGINALFILENAME ");
            queryAlbumPhotosSql.Append("FROM ZGENERICASSET a LEFT OUTER JOIN ZADDITIONALASSETATTRIBUTES b ");
            string albumFilter = "";
            if (IsHight)
            {
                if (IsNewHight)
                {
                    albumFilter = "Z_17ALBUMS=";
                    queryAlbumPhotosSql.Append("WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK AND a.Z_PK NOT IN (SELECT Z_24ASSETS FROM Z_17ASSETS");
                }
                else
                {
                    albumFilter = "Z_16ALBUMS=";
                    queryAlbumPhotosSql.Append("WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK AND a.Z_PK NOT IN (SELECT Z_23ASSETS FROM Z_16ASSETS");
                }
            }
            else
            {
                albumFilter = "Z_11ALBUMS=";
                queryAlbumPhotosSql.Append("WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK AND a.Z_PK NOT IN (SELECT Z_17ASSETS FROM Z_11ASSETS");
            }
            // The OR goes in only when both keys are positive; with just PsKey 7 and no IsHight
            // the inner filter is "WHERE Z_11ALBUMS=7".
            if (CrKey > 0 || PsKey > 0)
            {
                queryAlbumPhotosSql.Append(" WHERE ");
                if (CrKey > 0)
                {
                    queryAlbumPhotosSql.Append(albumFilter);
                    queryAlbumPhotosSql.Append(CrKey);

                    if (PsKey > 0)
                    {
                        queryAlbumPhotosSql.Append(" OR ");
                    }
                }

                if (PsKey > 0)
                {
                    queryAlbumPhotosSql.Append(albumFilter);
                    queryAlbumPhotosSql.Append(PsKey);
                }
            }
            // This closes the NOT IN subquery opened in the branch above, so the thumbnail
            // condition applies to the outer query.
            queryAlbumPhotosSql.Append(") AND ZTHUMBNAILINDEX>=0");

            List<Photo> photoList = new List<Photo>();
            using (SQLiteCommand queryAlbumPhotosComm = new SQLiteCommand(queryAlbumPhotosSql.ToString(), _photoLibraryConnection))
            {
                using (SQLiteDataReader queryAlbumPhotosReader = queryAlbumPhotosComm.ExecuteReader())
                {
                    if (queryAlbumPhotosReader.HasRows)
                    {
                        while (queryAlbumPhotosReader.Read())
                        {
                            Photo photo = new Photo();
                            photo.Z_key = queryAlbumPhotosReader["Z_PK"] != DBNull.Value ? System.Convert.ToInt32(queryAlbumPhotosReader["Z_PK"]) : 0;


                            photo.RotationOrientation = 1;

                            photo.PhotoAlbumType = PhotoAlbumType.All;

                            photo.AlbumTitle = "Photo Library";


                            AssignPhotoData(photo, queryAlbumPhotosReader);
                            photoList.Add(photo);
                        }
                    }
                }
            }

            return photoList;
        }

        /// <summary>
        /// Returns every asset row with ZSAVEDASSETTYPE 256 and a non-null directory and file name,
        /// ordered by ZDATECREATED, each as a Photo tagged as a Photo Library photo. The left join
        /// keeps assets without an attributes row; their attribute fields come back NULL, and
        /// AssignPhotoData stores 0 or an empty string for them.
        /// </summary>
        private List<Photo> QueryPhotoLibraryData()
        {
            List<Photo> photoList = new List<Photo>();
            bool isdbflag = true;
            // Checks whether the stored CREATE statement of ZGENERICASSET mentions ZAVALANCHEUUID.
            // Only a count of exactly 1 sets the flag, and any error clears it, so the extra
            // column is selected only when the table declares it.
            string isdbsql = "select Count(*) from sqlite_master where tbl_name='ZGENERICASSET' and type='table' and sql like '%ZAVALANCHEUUID%'";
            using (SQLiteCommand isdbflagCommand = new SQLiteCommand(isdbsql, _photoLibraryConnection))
            {
                try
                {
                    Object returnValue = isdbflagCommand.ExecuteScalar();

                    if (returnValue.ToString() == "1")
                    {
                        isdbflag = true;
                    }
                    else
                    {
                        isdbflag = false;
                    }
                }
                catch
                {
                    isdbflag = false;
                }
            }
            string wherefilter = "";
            if ((isdbflag))
            {
                // The leading comma lets the column be appended straight onto the SELECT list;
                // with the flag off nothing is added.
                wherefilter = ",ZAVALANCHEUUID";//ZAVALANCHEUUID
            }
            // The first five columns must keep their order, because AssignPhotoData reads the two
            // dates by position.
            string queryAlbumPhotosSql = string.Format(@"SELECT a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.Z_PK,a.ZUUID,a.ZKINDSUBTYPE,b.ZORIGINALFILENAME" + wherefilter + @"
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where a.ZSAVEDASSETTYPE=256 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED");
            using (SQLiteCommand queryAlbumPhotosComm = new SQLiteCommand(queryAlbumPhotosSql.ToString(), _photoLibraryConnection))
            {
                using (SQLiteDataReader queryAlbumPhotosReader = queryAlbumPhotosComm.ExecuteReader())
                {
                    // No HasRows check is needed here, because Read returns false at once on an
                    // empty result, giving an empty list.
                    while (queryAlbumPhotosReader.Read())
                    {
                        Photo photo = new Photo();
                        photo.Z_key = queryAlbumPhotosReader["Z_PK"] != DBNull.Value ? System.Convert.ToInt32(queryAlbumPhotosReader["Z_PK"]) : 0;
                        

                        photo.RotationOrientation = 1;

                        photo.PhotoAlbumType = PhotoAlbumType.All;

                        photo.AlbumTitle = "Photo Library";


                        AssignPhotoData(photo, queryAlbumPhotosReader);
                        photoList.Add(photo);
                    }
                }
            }
            return photoList;
        }

        /// <summary>
        /// Turns a seconds value into "yyyy-MM-dd HH:mm:ss" counted from 2001-01-01 08:00:00; for
        /// example 90061 gives "2001-01-02 09:01:01", and fractions of a second are dropped by the
        /// format. Zero returns an empty string. A value that pushes the date out of DateTime's
        /// range throws inside the try, is logged, and also yields an empty string.
        /// </summary>
        private string GetDate(decimal date)
        {
            string resultString = "";
            if (date != 0)
            {
                try
                {
                    DateTime time = new DateTime(2001, 1, 1, 8, 0, 0);
                    resultString = time.AddSeconds((double)date).ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                }
            }

            return resultString;
        }

        /// <summary>
        /// Copies one query row into a Photo in two separately guarded blocks. The first block
        /// reads the asset type, thumbnail index and both dates. The second reads the media type,
        /// thumbnail geometry, orientation, names, size, dimensions, UUID and sub-type. A failure
        /// in the first block is logged and the second still runs, while a failure inside the
        /// second leaves every field after the failing read unset.
        /// </summary>
        private void AssignPhotoData(Photo photo, SQLiteDataReader reader)
        {
            try
            {
                photo.SaveDassetType = reader["ZSAVEDASSETTYPE"] != DBNull.Value ? System.Convert.ToInt32(reader["ZSAVEDASSETTYPE"]) : 0;
                photo.ThumbnailIndex = reader["ZTHUMBNAILINDEX"] != DBNull.Value ? System.Convert.ToInt32(reader["ZTHUMBNAILINDEX"]) : 0;

                // ZDATECREATED only becomes the text CaptureTimeString, while the modification
                // value below feeds CaptureTime, the thumbnail folder name and
                // RecordModDateString.
                decimal createTime = reader.GetDecimal(2);
                photo.CaptureTimeString = GetDate(createTime);

                decimal modifiTime = reader.GetDecimal(3);
                photo.CaptureTime = Convert.ToDouble(modifiTime);
                string time = modifiTime.ToString();
                // The folder name is the rounded value modulo 100 in two digits: 412345678.6
                // rounds to 412345679 and gives "79". The length test works on the decimal's text,
                // so 42 is skipped and the previous name is kept, while 7.5 passes and, since
                // Math.Round on a decimal rounds halves to even, gives "08". A rounded value
                // beyond Int32 range throws and the catch skips RecordModDateString.
                if (time.Length > 2)
                {
                    photo.ThmbForderName = string.Format("{0:D2}", (int)Math.Round(modifiTime) % 100);
                }

                photo.RecordModDateString = GetDate(modifiTime);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
            }

            try
            {
                photo.UniFormTypeIdentifier = reader["ZUNIFORMTYPEIDENTIFIER"] != DBNull.Value ? reader["ZUNIFORMTYPEIDENTIFIER"].ToString() : "";

                if (!string.IsNullOrEmpty(photo.UniFormTypeIdentifier))
                {
                    // Any identifier containing "quicktime-movie" marks the Photo as Video and
                    // sets IsZDB; every other identifier, or none, makes it a Photo, and IsZDB is
                    // left as it was.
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

                photo.ThumnailHeight = reader["ZEMBEDDEDTHUMBNAILHEIGHT"] != DBNull.Value ? System.Convert.ToInt32(reader["ZEMBEDDEDTHUMBNAILHEIGHT"]) : 0;
                photo.ThumnailLength = reader["ZEMBEDDEDTHUMBNAILLENGTH"] != DBNull.Value ? System.Convert.ToInt32(reader["ZEMBEDDEDTHUMBNAILLENGTH"]) : 0;
                photo.ThumnailOffset = reader["ZEMBEDDEDTHUMBNAILOFFSET"] != DBNull.Value ? System.Convert.ToInt32(reader["ZEMBEDDEDTHUMBNAILOFFSET"]) : 0;
                photo.ThumnailWidth = reader["ZEMBEDDEDTHUMBNAILWIDTH"] != DBNull.Value ? System.Convert.ToInt32(reader["ZEMBEDDEDTHUMBNAILWIDTH"]) : 0;
                int Orientation = 0;
                Orientation = reader["ZORIGINALORIENTATION"] != DBNull.Value ? System.Convert.ToInt32(reader["ZORIGINALORIENTATION"]) : 0;
                // setOrientation receives 0 when ZORIGINALORIENTATION is NULL.
                photo.setOrientation(Orientation);

                photo.Directory = reader["ZDIRECTORY"] != DBNull.Value ? reader["ZDIRECTORY"].ToString() : "";
                photo.Filename = reader["ZFILENAME"] != DBNull.Value ? reader["ZFILENAME"].ToString() : "";
                // Title comes from ZORIGINALFILENAME in the attributes row, not from a.ZTITLE,
                // even in queries that also select a.ZTITLE.
                photo.Title = reader["ZORIGINALFILENAME"] != DBNull.Value ? reader["ZORIGINALFILENAME"].ToString() : "";
                // The size is unboxed straight to long, so the reader must supply it as a 64-bit
                // integer; any other boxed type throws, and the catch then leaves height, width,
                // UUID and sub-type unset.
                photo.FileSize = reader["ZORIGINALFILESIZE"] != DBNull.Value ? (long)reader["ZORIGINALFILESIZE"] : 0;
                photo.Height = reader["ZORIGINALHEIGHT"] != DBNull.Value ? System.Convert.ToInt32(reader["ZORIGINALHEIGHT"]) : 0;
                photo.Width = reader["ZORIGINALWIDTH"] != DBNull.Value ? System.Convert.ToInt32(reader["ZORIGINALWIDTH"]) : 0;

                object UUIDValues = reader["ZUUID"] != DBNull.Value ? reader["ZUUID"] : null;
                if (UUIDValues != null)
                {
                    string strUUIDValues = "";

                    if (UUIDValues is string)
                    {
                        strUUIDValues = UUIDValues.ToString();

                    }
                    else
                    {
                        byte[] temp = UUIDValues as byte[];
                        strUUIDValues = bytesToHexString(temp);
                    }
                    // A null from an empty blob, or from a value that is neither text nor bytes,
                    // skips the assignment and leaves PhotoUUID as it was. Hex is upper-cased
                    // before formatting, so "0a1b..." turns into "0A1B...".
                    if (!string.IsNullOrEmpty(strUUIDValues))
                    {
                        strUUIDValues = strUUIDValues.ToUpper();
                        photo.PhotoUUID = CreatePhotoUUID(strUUIDValues);
                    }


                }
                
                // KindSubType is read last; CreatePanoramasAlbum later picks the camera roll
                // photos where it equals 1.
                photo.KindSubType = reader["ZKINDSUBTYPE"] != DBNull.Value ? System.Convert.ToInt32(reader["ZKINDSUBTYPE"]) : 0;

            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// Each byte is written as two digits of lowercase hex. For example, {0x0A, 0x00, 0xFF}
        /// gives "0a00ff". A null or empty array returns null, not an empty string.
        /// </summary>
        public static string bytesToHexString(byte[] src)
        {
            StringBuilder sb = new StringBuilder("");
            if (src == null || src.Length <= 0)
            {
                return null;
            }
            for (int i = 0; i < src.Length; i++)
            {
                sb.Append(src[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Strings longer than 10 characters get dashes after characters 8, 12, 16 and 20:
        /// "0123456789ABCDEF0123456789ABCDEF" becomes "01234567-89AB-CDEF-0123-456789ABCDEF". Such
        /// strings need at least 20 characters, since 11 to 19 make a Substring call throw. Shorter
        /// strings are right-aligned into the zero pattern, so "ABC" gives
        /// "00000000-0000-0000-0000-000000000ABC". Input must be non-null.
        /// </summary>
        private string CreatePhotoUUID(string UUIDValues)
        {
            string photoID = "";
            if (UUIDValues.Length > 10)
            {
                //1274be57-efe4-40db-83de-32bde6f13579
                string _1 = UUIDValues.Substring(0, 8);
                string _2 = UUIDValues.Substring(8, 4);
                string _3 = UUIDValues.Substring(12, 4);
                string _4 = UUIDValues.Substring(16, 4);
                string _5 = UUIDValues.Substring(20, UUIDValues.Length - 20);
                photoID = string.Format("{0}-{1}-{2}-{3}-{4}", _1, _2, _3, _4, _5);
            }
            else
            {
                photoID = "00000000-0000-0000-0000-000000000000"; ;
                photoID = photoID.Substring(0, photoID.Length - UUIDValues.Length);
                photoID += UUIDValues;
            }
            return photoID;
        }

        /// <summary>
        /// 创建新建的相册  并返回
        /// </summary>
        /// <returns></returns>
        public override List<PhotoAlbum> ReadNewCreateAlbum(IPod ipod)
        {
            // A null device returns null; otherwise _ipod is replaced. Only albums of kinds 1550
            // and 2 are read, the camera roll is skipped and no placeholder is added, so a failed
            // connection or a database without such albums gives an empty list.
            if (ipod == null) return null;

            _ipod = ipod;
            List<PhotoAlbum> result = new List<PhotoAlbum>();


            if (connectionDB())
            {
                //组织CameraRoll And Others Album 信息
                QueryCameraRollOrOthersAlbum(result, false);

                closeDB();
            }
            

            return result;
        }

        /// <summary>
        /// 刷新数据信息   要求 刷新的数据 存在且
        /// </summary>
        /// <param name="RefreshAlbumName">需要刷新的相册名称</param>
        private void RefreshAppointAlbum(string RefreshAlbumName)
        {

        }

        /// <summary>
        /// 读取照片同步（仅限于新增照片的读取）
        /// </summary>
        /// <param name="AlbumKey"></param>
        /// <param name="ipod"></param>
        /// <returns></returns>
        public override List<Photo> ReadImportPhoto(int AlbumKey, IPod ipod)
        {
            // Reads assets added since the stored watermark, meaning every asset in the membership
            // table whose key exceeds _ipod.LastphotoKey, and then moves the watermark to the
            // current maximum. Returned photos carry orientation 1 but no album type or title, and
            // a failed connection gives an empty list without touching the watermark.
            int lastphotoKeyOld = 0;
            List<Photo> result = new List<Photo>();
            if (connectionDB())
            {

                // The given device is used only while _ipod is still null; a device set by an
                // earlier call takes precedence.
                if (_ipod == null) _ipod = ipod;
                lastphotoKeyOld = _ipod.LastphotoKey;
                //查询相册内所有照片
                StringBuilder queryAlbumPhotosSql = new StringBuilder();
                queryAlbumPhotosSql.Append("select a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
                queryAlbumPhotosSql.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
                queryAlbumPhotosSql.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,a.ZTITLE,");
                queryAlbumPhotosSql.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.Z_PK,a.ZUUID,b.ZORIGINALFILENAME from ZGENERICASSET AS a,ZADDITIONALASSETATTRIBUTES as b WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK ");
                if (IsHight)
                {
                    if (IsNewHight)
                    {
                        queryAlbumPhotosSql.Append("AND a.Z_PK IN (SELECT Z_24ASSETS FROM Z_17ASSETS WHERE Z_24ASSETS>");
                    }
                    else
                    {
                        queryAlbumPhotosSql.Append("AND a.Z_PK IN (SELECT Z_23ASSETS FROM Z_16ASSETS WHERE Z_23ASSETS>");
                    }
                }
                else
                {
                    queryAlbumPhotosSql.Append("AND a.Z_PK IN (SELECT Z_17ASSETS FROM Z_11ASSETS WHERE Z_17ASSETS>");
                }
                // With LastphotoKey 120 and no IsHight the tail reads "IN (SELECT Z_17ASSETS FROM
                // Z_11ASSETS WHERE Z_17ASSETS>120)", so assets 121 and up that belong to any album
                // come back once each, even when they sit in several albums.
                queryAlbumPhotosSql.Append(lastphotoKeyOld);
                queryAlbumPhotosSql.Append(")");
                using (SQLiteCommand queryAlbumPhotosComm = new SQLiteCommand(queryAlbumPhotosSql.ToString(), _photoLibraryConnection))
                {
                    using (SQLiteDataReader queryAlbumPhotosReader = queryAlbumPhotosComm.ExecuteReader())
                    {
                        if (queryAlbumPhotosReader.HasRows)
                        {
                            while (queryAlbumPhotosReader.Read())
                            {
                                Photo photo = new Photo();
                                photo.Z_key = queryAlbumPhotosReader["Z_PK"] != DBNull.Value ? System.Convert.ToInt32(queryAlbumPhotosReader["Z_PK"]) : 0;

                                photo.RotationOrientation = 1;


                                AssignPhotoData(photo, queryAlbumPhotosReader);
                                result.Add(photo);
                            }
                        }
                    }
                }


                // The watermark moves only after the read, so the next call starts after the
                // newest asset present now; swapping the two steps would make this read return
                // nothing.
                GetMaxZ_PKUUID();
                closeDB();
            }

            return result;
        }

        /// <summary>
        /// 重置照片同步标示Key
        /// </summary>
        /// <param name="ipod">设备数据模型</param>
        public override void ResetPhotoMaxKeyAndUUID(IPod ipod)
        {
            // Moves the watermark to the current newest asset without reading any photos, so a
            // following ReadImportPhoto returns only assets added after this point; nothing
            // happens when the connection fails.
            if (connectionDB())
            {
                if (_ipod == null) _ipod = ipod;

                GetMaxZ_PKUUID();
                closeDB();
            }
        }


        /// <summary>
        /// Finds the album holding the newest asset. If that album's key and title still match
        /// PhotoAlbumItem and its UUID differs from the device's stored photo UUID,
        /// PhotoAlbumItem's photos are reloaded from it. It then refreshes the watermark and closes
        /// the connection.
        /// </summary>
        public override void QueryMaxIDAlbum(IPod ipod, PhotoAlbum PhotoAlbumItem)
        {
            connectionDB();
            if (_ipod == null) _ipod = ipod;

            StringBuilder queryMax = new StringBuilder();
            if (IsHight)
            {
                if (IsNewHight)
                {
                    queryMax.Append("SELECT Z_17ALBUMS FROM Z_17ASSETS WHERE Z_24ASSETS = (SELECT max(Z_PK) FROM ZGENERICASSET)");
                }
                else
                {
                    queryMax.Append("SELECT Z_16ALBUMS FROM Z_16ASSETS WHERE Z_23ASSETS = (SELECT max(Z_PK) FROM ZGENERICASSET)");
                }
            }
            else
            {
                queryMax.Append("SELECT Z_11ALBUMS FROM Z_11ASSETS WHERE Z_17ASSETS = (SELECT max(Z_PK) FROM ZGENERICASSET)");
            }

            string queryMaxSQL = queryMax.ToString();
            using (SQLiteCommand queryMaxComm = new SQLiteCommand(queryMaxSQL, _photoLibraryConnection))
            {
                // ExecuteScalar yields the album of the first membership row for the largest asset
                // key. With no row, Key keeps whatever value the caller set, and a value that
                // fails conversion sets it to 0.
                object o = queryMaxComm.ExecuteScalar();
                if (o != null && !string.IsNullOrEmpty(o.ToString()))
                {
                    try
                    {
                        PhotoAlbumItem.Key = Convert.ToInt32(o);
                    }
                    catch (Exception)
                    {
                        PhotoAlbumItem.Key = 0;
                    }

                }
            }

            if (PhotoAlbumItem.Key > 0)
            {
                //Check Album Title Null Photos
                StringBuilder queryAlbumSql = new StringBuilder();
                // The title goes in as the @title parameter, with null turned into an empty
                // string, while the key is appended as a number; no matching row sets Key to 0,
                // which skips the reload below.
                queryAlbumSql.Append("SELECT Z_PK,ZUUID FROM ZGENERICALBUM WHERE Z_PK=");
                queryAlbumSql.Append(PhotoAlbumItem.Key);
                queryAlbumSql.Append(" AND ");
                queryAlbumSql.Append("ZTITLE=@title");
                using (SQLiteCommand PhotoStreamComm = new SQLiteCommand(queryAlbumSql.ToString(), _photoLibraryConnection))
                {
                    PhotoStreamComm.Parameters.AddWithValue("@title", PhotoAlbumItem.Title ?? "");
                    using (SQLiteDataReader queryAlbumReader = PhotoStreamComm.ExecuteReader())
                    {
                        if (queryAlbumReader.HasRows)
                        {
                            while (queryAlbumReader.Read())
                            {
                                PhotoAlbumItem.Key = queryAlbumReader["Z_PK"] != null ? System.Convert.ToInt32(queryAlbumReader["Z_PK"]) : 0;
							    object uuid = queryAlbumReader["ZUUID"] != DBNull.Value ? queryAlbumReader["ZUUID"] : null;

                                if (uuid != null)
                                {
                                    // A text UUID is kept exactly as stored, without upper-casing,
                                    // while a 16-byte blob is formatted through Guid and
                                    // upper-cased.
                                    if (uuid is string)
                                    {
                                        PhotoAlbumItem.PhotoZUUID = uuid.ToString();
                                    }
                                    else
                                    {
                                        byte[] uuids = uuid as byte[];
                                        if (uuids != null && uuids.Length > 0)
                                        {
                                            Guid guid = new Guid(uuids);
                                            PhotoAlbumItem.PhotoZUUID = guid.ToString().ToUpper();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            PhotoAlbumItem.Key = 0;//表示PhotoLibrary已经不存在此相册
                        }
                    }
                }
                // The comparison uses the passed device's LastphotoUUID as it stands before
                // GetMaxZ_PKUUID below updates _ipod. The reload clears AllPhotoList first and
                // adds each member row through AddPhoto.
                if (PhotoAlbumItem.Key > 0 && !string.IsNullOrEmpty(PhotoAlbumItem.PhotoZUUID) && PhotoAlbumItem.PhotoZUUID != ipod.LastphotoUUID)
                {
                    StringBuilder queryAlbumPhotosSql = new StringBuilder();
                    queryAlbumPhotosSql.Append("select a.ZSAVEDASSETTYPE,a.ZTHUMBNAILINDEX,a.ZDATECREATED,a.ZMODIFICATIONDATE,a.ZUNIFORMTYPEIDENTIFIER,");
                    queryAlbumPhotosSql.Append("b.ZEMBEDDEDTHUMBNAILHEIGHT,b.ZEMBEDDEDTHUMBNAILLENGTH,b.ZEMBEDDEDTHUMBNAILOFFSET,");
                    queryAlbumPhotosSql.Append("b.ZEMBEDDEDTHUMBNAILWIDTH,b.ZORIGINALORIENTATION,a.ZDIRECTORY,a.ZFILENAME,");
                    queryAlbumPhotosSql.Append("b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.Z_PK,a.ZUUID,b.ZORIGINALFILENAME from ZGENERICASSET AS a,ZADDITIONALASSETATTRIBUTES as b WHERE a.ZADDITIONALATTRIBUTES==b.Z_PK ");
                    if (IsHight)
                    {
                        if (IsNewHight)
                        {
                            queryAlbumPhotosSql.Append("AND a.Z_PK IN (SELECT Z_24ASSETS FROM Z_17ASSETS WHERE Z_17ALBUMS=");
                        }
                        else
                        {
                            queryAlbumPhotosSql.Append("AND a.Z_PK IN (SELECT Z_23ASSETS FROM Z_16ASSETS WHERE Z_16ALBUMS=");
                        }
                    }
                    else
                    {
                        queryAlbumPhotosSql.Append("AND a.Z_PK IN (SELECT Z_17ASSETS FROM Z_11ASSETS WHERE Z_11ALBUMS=");
                    }
                    queryAlbumPhotosSql.Append(PhotoAlbumItem.Key);
                    queryAlbumPhotosSql.Append(")");

                    PhotoAlbumItem.AllPhotoList.Clear();
                    using (SQLiteCommand queryAlbumPhotosComm = new SQLiteCommand(queryAlbumPhotosSql.ToString(), _photoLibraryConnection))
                    {
                        using (SQLiteDataReader queryAlbumPhotosReader = queryAlbumPhotosComm.ExecuteReader())
                        {
                            if (queryAlbumPhotosReader.HasRows)
                            {
                                while (queryAlbumPhotosReader.Read())
                                {
                                    // Reloaded photos get orientation 1 and their fields from the
                                    // same row, but no album type or title.
                                    Photo photo = new Photo();
                                    photo.Z_key = queryAlbumPhotosReader["Z_PK"] != DBNull.Value ? System.Convert.ToInt32(queryAlbumPhotosReader["Z_PK"]) : 0;
                                    
                                    photo.RotationOrientation = 1;
                                    AssignPhotoData(photo, queryAlbumPhotosReader);
                                    PhotoAlbumItem.AddPhoto(photo);
                                }
                            }
                        }
                    }
                }
                // The watermark is refreshed only when an album key survived the checks above,
                // while closeDB below runs on every path.
                GetMaxZ_PKUUID();
            }
            closeDB();
        }

        #endregion

    }
}

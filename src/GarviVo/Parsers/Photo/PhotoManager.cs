/*
 * Reads the photo library of a connected device by copying its photo database to a local file and
 * querying it with SQLite. LoadDevicePhotoData must run first: it records the device and version,
 * copies the database and fills the album list. Each later query opens a fresh connection from the
 * stored connection string and closes it when done. The SQL chosen depends on the first character
 * of the device version string, and rows are mapped into NewPhoto objects that carry the device
 * file path, thumbnail directory and file size. Thumbnails are read from the device and cropped to
 * a small square JPEG.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.SQLite;
using IPhoneConnector;
using ToolsHelper.SysLog;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Drawing;
using GarviVo.Util;
using System.Data.Common;
using ToolsHelper.Text;


namespace GarviVo.Parsers.Photo
{
    /// <summary>
    /// Holds per-device state: the device handle, the local database copy and its connection
    /// string, the version character, and the album and photo lists. Methods assume
    /// LoadDevicePhotoData has set these.
    /// </summary>
    public class PhotoManager
    {
        #region Property and Field
        /// <summary>
        /// Filled by GetAlbumsInfo with real albums plus the synthetic Video album (key -2) and,
        /// when shared albums exist, the Activity album (key -10).
        /// </summary>
        public List<NewPhotoAlbum> PhotoAlbumList 
        {
            get { return _photoAlbumList; }
            set { _photoAlbumList = value; }
        }
        /// <summary>
        /// This class only clears, searches and removes from this list. Entries reach it through
        /// the public setter or the returned list.
        /// </summary>
        public List<NewPhoto> AllPhotos
        {
            get { return _allPhotos; }
            set { _allPhotos = value; }
        }
        /// <summary>
        /// Set by LoadDevicePhotoData. GetFileSize and GetPhotoThumbnailData read the device
        /// through it.
        /// </summary>
        private IPod _ipod;
        private string _photoNativeDbPath = "";
        private string _connStr = "";
        /// <summary>
        /// Holds only the first character of the device version string. For example "8.1.2" gives
        /// "8" and "10.3" gives "1", so every version check in this class compares that one
        /// character.
        /// </summary>
        private string _iosVersion = "";
        private List<NewPhotoAlbum> _photoAlbumList = new List<NewPhotoAlbum>();
        private List<NewPhoto> _allPhotos = new List<NewPhoto>();
        /// <summary>
        /// Replaced on each OpenConnection. CloseConnection disposes it but leaves the reference in
        /// the field.
        /// </summary>
        private SQLiteConnection _photoConnection;
        /// <summary>
        /// Incremented in SetAlbumType for every album that falls into the default branch. Neither
        /// loading nor OnDisposable resets it, so repeated loads add to the same total.
        /// </summary>
        public int MyAlbumCount;
        /// <summary>
        /// Counts each kind-1505 album, plus one more when the Activity album is inserted. Like
        /// MyAlbumCount, it is never reset here.
        /// </summary>
        public int ShareAlbumCount;
        #endregion
        public PhotoManager()
        {

        }
        #region load data 
        /// <summary>
        /// Order matters here: the version must be set before GetAlbumsInfo picks its SQL, and
        /// CopyPhotoDbFromDevice must set the connection string before any query can open a
        /// connection.
        /// </summary>
        public void LoadDevicePhotoData(IPod pod)
        {
            _ipod = pod;
            // Takes only the first character of the version text, so a two-digit major version
            // collapses to its first digit.
            _iosVersion = pod.DeviceInfo.Version[0].ToString();
            // Both lists are cleared on reload, but the album counters are not.
            PhotoAlbumList.Clear();
            AllPhotos.Clear();
            CopyPhotoDbFromDevice();
            GetAlbumsInfo();
        }
        /// <summary>
        /// Returns false without throwing when no database has been copied yet (empty connection
        /// string) or when opening fails. Every query method checks this before it runs SQL.
        /// </summary>
        private bool OpenConnection()
        {
            bool result = false;
            try
            {
                if (string.IsNullOrEmpty(_connStr))
                {
                    return false;
                }
                // Each call creates a new connection, so callers must pair it with CloseConnection
                // to release the local database file.
                _photoConnection = new SQLiteConnection(_connStr);
                _photoConnection.Open();
                result = true;
            }
            catch (System.Exception ex)
            {
                _photoConnection = null;
                result = false;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
            return result;
        }
        /// <summary>
        /// Closes and disposes the connection but keeps the reference. Calling it twice is harmless
        /// because the second Close and Dispose act on an already closed connection.
        /// </summary>
        private void CloseConnection()
        {
            if (_photoConnection != null)
            {
                _photoConnection.Close();
                _photoConnection.Dispose();
            }
        }
        /// <summary>
        /// Parses the single version character. A non-digit yields 0, which sends GetAlbumsInfo
        /// down the old-layout branch (0 &lt;= 4).
        /// </summary>
        private int ConvertVersion()
        {
            int result = 0;
            try
            {
                result = Convert.ToInt32(_iosVersion);
            }
            catch
            {
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// Compares the full device version string, not the single character, against 7.1.2. For
        /// example "7.1.2" gives false and "8.0" gives true. System.Version needs at least two
        /// components, so a bare "8" would make the constructor throw.
        /// </summary>
        private bool CheckIOSVersion()
        {
            Version currentVersion = new Version("7.1.2");
            Version targetVersion = new Version(_ipod.DeviceInfo.Version);
            if (targetVersion>currentVersion)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds one album per distinct ZAVALANCHEUUID, then runs one COUNT query per album to
        /// fill PhotoCount. Albums have Key 0, so GetPhotoInfoByAlbum does not serve them. Their
        /// photos come from GetPhotoInfoByPhotoBurstsAlbum instead.
        /// </summary>
        public List<NewPhotoAlbum> GetPhotoBurstsAlbums()
        {
            List<NewPhotoAlbum> photoAlbums = new List<NewPhotoAlbum>();
            try
            {
                if (OpenConnection())
                {
                    using (SQLiteCommand command = new SQLiteCommand(_photoConnection))
                    {
                        // Column order matters: GetDouble(1) below reads ZDATECREATED by position.
                        command.CommandText = "select ZAVALANCHEUUID,ZDATECREATED from ZGENERICASSET where (ZAVALANCHEPICKTYPE=20 OR ZAVALANCHEPICKTYPE=2) AND ZTRASHEDDATE IS NULL";
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            int photoBurstskind = -4;
                            while (reader.Read())
                            {
                                NewPhotoAlbum photoAlbum = new NewPhotoAlbum();
                                photoAlbum.Key = 0;
                                photoAlbum.Title = "Burst ( Photos)";
                                // A NULL group id becomes "", so all such rows merge into a single
                                // album with an empty id.
                                photoAlbum.PhotoBurstsID = reader["ZAVALANCHEUUID"] != DBNull.Value ? reader["ZAVALANCHEUUID"].ToString() : "";
                                // The stored value is seconds added to 2001-01-01 08:00. For
                                // example 0 gives the title "2001-01-01 08:00" and 90000 gives
                                // "2001-01-02 09:00".
                                DateTime iosTime = new DateTime(2001, 1, 1, 8, 0, 0);
                                double capturedSeconds = reader.GetDouble(1);
                                DateTime windowsTime = iosTime.AddSeconds(capturedSeconds);
                                string dateTimeTitle = windowsTime.ToString("yyyy-MM-dd HH:mm");
                                photoAlbum.Title = dateTimeTitle;
                                // Every burst album gets kind -4, so SetAlbumType types it as
                                // PhotoBursts and keeps the date title.
                                photoAlbum.AlbumKind = photoBurstskind;
                                photoAlbum.IsDeviceAlbum = true;
                                // Several rows share one group id. Only the first row per id is
                                // kept, so the title carries that row's creation time.
                                NewPhotoAlbum existAlbum = photoAlbums.Find(new Predicate<NewPhotoAlbum>(
                                   p => p.PhotoBurstsID == photoAlbum.PhotoBurstsID));
                                if (existAlbum == null)
                                {
                                    SetAlbumType(photoAlbum, photoAlbum.Title);
                                    photoAlbums.Add(photoAlbum);
                                }
                            }
                        }
                    }
                    // Reuses one command for every album, clearing the parameters each pass so
                    // @burstsId is bound exactly once per query.
                    using (SQLiteCommand command = new SQLiteCommand(_photoConnection))
                    {
                        for (int i = 0; i < photoAlbums.Count; i++)
                        {
                            command.CommandText = "SELECT COUNT(ZAVALANCHEUUID) as count FROM ZGENERICASSET WHERE (ZAVALANCHEPICKTYPE=20 OR ZAVALANCHEPICKTYPE=2) AND ZTRASHEDDATE IS NULL AND ZAVALANCHEUUID=@burstsId";
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("burstsId", photoAlbums[i].PhotoBurstsID);
                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                if (reader.Read() && DBNull.Value != reader["count"])
                                {
                                    photoAlbums[i].PhotoCount =Convert.ToInt32(reader["count"]);
                                }
                            }
                        }
                    }
                }
                CloseConnection();
            }
            catch (SQLiteException ex)
            {
                LogMessager.WriteInfo("get photo Bursts albums error:" + ex.StackTrace.ToString());
                CloseConnection();
            }
            return photoAlbums;
        }        
        /// <summary>
        /// Fills PhotoAlbumList from the copied database, choosing the table by version: the
        /// PhotoAlbum table for versions up to 4, and ZGENERICALBUM otherwise. It always appends
        /// the Video album, even when the connection cannot be opened.
        /// </summary>
        public void GetAlbumsInfo()
        {
            if (OpenConnection())
            {
                // Versions 0 to 4 (including unparsable ones) read the older PhotoAlbum table,
                // whose key column is primaryKey.
                if (ConvertVersion() <= 4)
                {
                    using (SQLiteCommand command = new SQLiteCommand(_photoConnection))
                    {
                        command.CommandText = "select * from PhotoAlbum where kind in (1000,1500,1552,1505,2,1550)";
                        SQLiteDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            NewPhotoAlbum photoAlbum = new NewPhotoAlbum();
                            photoAlbum.Key = reader["primaryKey"] != DBNull.Value ? Convert.ToInt32(reader["primaryKey"]) : 0;
                            if (photoAlbum.Key == 0)
                            {
                                LogMessager.WriteInfo("Read PhotoAlbum Is Error. Album Key Is 0.");
                                continue;
                            }
                            string title = reader["title"] != DBNull.Value ? (string)reader["title"] : "unKnow";
                            photoAlbum.AlbumKind = reader["kind"] != DBNull.Value ? Convert.ToInt32(reader["kind"]) : 0;
                            SetAlbumType(photoAlbum, title);
                            PhotoAlbumList.Add(photoAlbum);
                        }
                        reader.Close();
                        reader.Dispose();
                    }
                }
                else
                {
                    using (SQLiteCommand command = new SQLiteCommand(_photoConnection))
                    {
                        bool querySuccessful = false;
                        SQLiteDataReader reader=null;
                        // For version 7 and above it first tries the wider query with the
                        // owner-name columns and kind 4003. Versions 5 and 6 go straight to the
                        // narrower fallback.
                        if (ConvertVersion()>=7)
                        {
                            command.CommandText = @"select Z_PK,ZKIND,ZCACHEDPHOTOSCOUNT,ZCACHEDVIDEOSCOUNT,ZTITLE,ZUUID,zcloudownerfirstname,
                                                zcloudownerlastname,zcloudownerfullname,zcloudownerhashedpersonid 
                                                FROM ZGENERICALBUM  
                                                where zkind in (1000,1500,1552,1505,2,1550,4003)";
                            // Adds the trashed filter only when the full version is above 7.1.2,
                            // where that column is expected.
                            if (CheckIOSVersion())
                            {
                                command.CommandText += " and ZTRASHEDSTATE!=1";
                            }
                            try
                            {
                                reader = command.ExecuteReader();
                                querySuccessful = true;
                            }
                            catch (Exception ex)
                            {
                                querySuccessful = false;
                                LogMessager.WriteInfo("Photo Exception:" + ex.Message);
                            }
                        }
                        else
                        {
                            querySuccessful = false;
                        }
                        // If the wide query fails, for example because the owner columns are
                        // missing, the narrower query is run on the same command. That query omits
                        // those columns and kind 4003.
                        if(!querySuccessful)
                        {
                            // If this also fails, reader stays null and no database albums are
                            // added. The synthetic albums below are still appended.
                            command.CommandText = "select Z_PK,ZKIND,ZCACHEDPHOTOSCOUNT,ZCACHEDVIDEOSCOUNT,ZTITLE,ZUUID FROM ZGENERICALBUM where zkind in (1000,1500,1552,1505,2,1550)";
                            try
                            {
                                reader = command.ExecuteReader();
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("Photo Exception:" + ex.Message);
                                reader = null;
                            }
                        }
                        if (reader!=null)
                        {
                            while (reader.Read())
                           {
                               NewPhotoAlbum photoAlbum = new NewPhotoAlbum();
                               photoAlbum.Key = reader["Z_PK"] != DBNull.Value ? Convert.ToInt32(reader["Z_PK"]) : 0;
                               if (photoAlbum.Key == 0)
                               {
                                   LogMessager.WriteInfo("Read PhotoAlbum Is Error. Album Key Is 0.");
                                   continue;
                               }
                               string title = reader["ZTITLE"] != DBNull.Value ? (string)reader["ZTITLE"] : "unKnow";
                               photoAlbum.AlbumKind = reader["ZKIND"] != DBNull.Value ? Convert.ToInt32(reader["ZKIND"]) : 0;
                               SetAlbumType(photoAlbum, title);                              
                               // Owner columns exist only in the wide query, so
                               // CheckicloudShareInfo must not run on rows from the fallback,
                               // where reading them would throw.
                               if (querySuccessful)
                               {
                                   CheckicloudShareInfo(photoAlbum, reader);
                               }
                              PhotoAlbumList.Add(photoAlbum);
                           }
                           reader.Close();
                           reader.Dispose();
                        }
                    }
                }
                CloseConnection();
            }
            #region 向专辑列表中添加视频专辑
            {
                // The Video album uses the sentinel key and kind -2. GetPhotoInfoByAlbum sees Key
                // < 0 and the Video type and queries all ZKIND = 1 assets instead of an album
                // join.
                NewPhotoAlbum videoAlbum = new NewPhotoAlbum();
                videoAlbum.AlbumType = AlbumTypeEnum.Video;
                videoAlbum.Key = -2;
                videoAlbum.AlbumKind = -2;
                videoAlbum.Title = "Photo Video";
                PhotoAlbumList.Add(videoAlbum);
            }
            #endregion
            #region 向专辑列表中增加照片共享专辑
            {
                // Shared albums are those SetAlbumType typed as PhotoShare from kind 1505.
                List<NewPhotoAlbum> photoShares = PhotoAlbumList.FindAll(delegate(NewPhotoAlbum p) { return p.AlbumType == AlbumTypeEnum.PhotoShare; });
                if (photoShares != null && photoShares.Count > 0)
                {
                    NewPhotoAlbum photoShareAlbum = new NewPhotoAlbum();
                    photoShareAlbum.AlbumType = AlbumTypeEnum.PhotoShare;
                    photoShareAlbum.Key = -10;
                    photoShareAlbum.AlbumKind = -10;
                    photoShareAlbum.Title = "Activity";
                    // Inserted at index 0 so it lists first. Its key and kind of -10 keep it apart
                    // from the database keys, which are positive.
                    PhotoAlbumList.Insert(0, photoShareAlbum);
                    ShareAlbumCount++;
                }
            }
            #endregion
        }
        /// <summary>
        /// Maps the stored kind to an album type and title. Fixed kinds get fixed English titles,
        /// while bursts, shared and user albums keep the passed title. For example kind 1000
        /// becomes CameraRoll titled "Camera roll", whatever the database title was.
        /// </summary>
        private void SetAlbumType(NewPhotoAlbum photoAlbum, string title)
        {
            switch (photoAlbum.AlbumKind)
            {
                case -4:
                    photoAlbum.AlbumType = AlbumTypeEnum.PhotoBursts;
                    photoAlbum.Title = title;
                    break;
                case 1000:
                    photoAlbum.AlbumType = AlbumTypeEnum.CameraRoll;
                    photoAlbum.Title = "Camera roll";
                    break;
                case 1500:
                    photoAlbum.AlbumType = AlbumTypeEnum.PhotoStream;
                    photoAlbum.Title = "Photo Stream";
                    break;
                // Kind 1501 changes only the title. AlbumType stays at whatever value the new
                // NewPhotoAlbum holds.
                case 1501:
                    //设置为壁纸相册
                    photoAlbum.Title = "Wall Paper";
                    break;
                case 1552:
                    photoAlbum.AlbumType = AlbumTypeEnum.PhotoLibrary;
                    photoAlbum.Title = "Photo Library";
                    break;
                case 1505:
                    photoAlbum.AlbumType = AlbumTypeEnum.PhotoShare;
                    ShareAlbumCount++;
                    photoAlbum.Title = title;
                    break;
                default:
                    //设置为用户相册
                    MyAlbumCount++;
                    photoAlbum.AlbumType = AlbumTypeEnum.CustomerAlbum;
                    // Kind 2 is still counted and typed as a user album, but it is also flagged as
                    // a device album.
                    if (photoAlbum.AlbumKind == 2)
                    {
                        photoAlbum.IsDeviceAlbum = true;
                    }
                    photoAlbum.Title = title;
                    break;
            }
        }
        /// <summary>
        /// Prefers the full owner name unless its text contains "null" in any case. Otherwise it
        /// joins first and last name with a space, or uses whichever one exists. For example a NULL
        /// full name with first "A" and last "B" gives "A B". iCloudShareOwner stays untouched when
        /// nothing usable is found.
        /// </summary>
        private void CheckicloudShareInfo(NewPhotoAlbum photoAlbum, SQLiteDataReader reader)
        {
            if (reader != null)
            {
                string shareOwner = "";
                if (reader["zcloudownerfullname"] != DBNull.Value && !reader["zcloudownerfullname"].ToString().ToLower().Contains("null"))
                {
                    shareOwner = reader["zcloudownerfullname"].ToString();
                }
                else if (reader["zcloudownerfirstname"] != DBNull.Value)
                {
                    if (reader["zcloudownerlastname"] != DBNull.Value)
                    {
                        shareOwner = reader["zcloudownerfirstname"].ToString() + " " + reader["zcloudownerlastname"].ToString();
                    }
                    else
                    {
                        shareOwner = reader["zcloudownerfirstname"].ToString();
                    }
                }
                else if (reader["zcloudownerlastname"] != DBNull.Value)
                {
                    shareOwner = reader["zcloudownerlastname"].ToString();
                }
                if (!string.IsNullOrEmpty(shareOwner))
                {
                    photoAlbum.iCloudShareOwner = shareOwner;
                }
            }
        }
        /// <summary>
        /// Returns the photos of one burst group, matched by PhotoBurstsID and ordered by creation
        /// date. Any exception is logged and an empty list is returned.
        /// </summary>
        public List<NewPhoto> GetPhotoInfoByPhotoBurstsAlbum(NewPhotoAlbum photoAlbum)
        {
            // This select has ZFILENAME at position 2, where ReadPhotoDetailedInfo reads the kind.
            // That read throws and is swallowed, so IsVideo and PhotoType keep their defaults.
            string queryString = "select a.Z_PK,ZDATECREATED,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,ZAVALANCHEUUID FROM ZGENERICASSET as a left join ZADDITIONALASSETATTRIBUTES b ON a.zadditionalattributes=b.Z_PK where (a.ZAVALANCHEPICKTYPE=2 OR a.ZAVALANCHEPICKTYPE=20) AND a.ZTRASHEDDATE IS NULL AND a.ZTRASHEDSTATE=0 AND a.ZAVALANCHEUUID= @burstsId order by a.ZDATECREATED";
            List<NewPhoto> results = new List<NewPhoto>();
            try
            {
                if (OpenConnection())
                {
                    using (SQLiteCommand command = new SQLiteCommand(_photoConnection))
                    {
                        command.CommandText = queryString;
                        command.Parameters.AddWithValue("burstsId", photoAlbum.PhotoBurstsID);
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            results = ReadPhotoDetailedInfo(photoAlbum, reader, true);
                        }
                    }
                }
                CloseConnection();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("query photoBursts error:" + ex.StackTrace.ToString());
                CloseConnection();
            }
            return results;
        }
        /// <summary>
        /// The version is passed in as a string rather than read from the field. Only "7" and "8"
        /// build a query, and "8" also filters out trashed assets.
        /// </summary>
        public List<NewPhoto> GetPhotoPanoramasInfo(NewPhotoAlbum photosAlbum,string iosVersion)
        {
            List<NewPhoto> results = new List<NewPhoto>();
            string queryString="";
            // ZKINDSUBTYPE is not selected here, so ReadPhotoDetailedInfo cannot set the Panoramas
            // type from it for these rows.
            if (iosVersion=="7")
            {
                queryString = @"select a.Z_PK,ZDATECREATED,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE, 
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,ZAVALANCHEUUID
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKINDSUBTYPE=1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED";
            }
            else if (iosVersion=="8")
            {
                queryString = @"select a.Z_PK,ZDATECREATED,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE, 
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,ZAVALANCHEUUID
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKINDSUBTYPE=1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND ZTRASHEDSTATE=0 order by ZDATECREATED";
            }
            try
            {
                if (OpenConnection())
                {
                    using (SQLiteCommand command = new SQLiteCommand(_photoConnection))
                    {
                        command.CommandText = queryString;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            results = ReadPhotoDetailedInfo(photosAlbum, reader, true);
                        }
                    }
                }
                CloseConnection();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Get panoramas photos error:" + ex.StackTrace.ToString());
                CloseConnection();
            }
            return results;
        }
        /// <summary>
        /// Selects video assets with sub-type 102. ReadPhotoDetailedInfo then marks them TimeLapse
        /// when the version character is "7" or "8".
        /// </summary>
        public List<NewPhoto> GetPhotoTimeLapseInfo(NewPhotoAlbum photoAlbum)
        {
            string queryString = @"select a.Z_PK,ZDATECREATED,a.ZKIND,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.ZAVALANCHEUUID,a.ZKINDSUBTYPE
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and ZKINDSUBTYPE=102 order by ZDATECREATED";
            return QueryPhotoFromDb(photoAlbum, queryString);
        }
        /// <summary>
        /// Same as time-lapse but with sub-type 101, which ReadPhotoDetailedInfo maps to SlowMov.
        /// </summary>
        public List<NewPhoto> GetPhotoSlowMovieInfo(NewPhotoAlbum photosAlbum)
        {
            string queryString = @"select a.Z_PK,ZDATECREATED,a.ZKIND,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.ZAVALANCHEUUID,a.ZKINDSUBTYPE
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and ZKINDSUBTYPE=101 order by ZDATECREATED";
            return QueryPhotoFromDb(photosAlbum,queryString);
        }
        /// <summary>
        /// Shared runner for fixed, parameterless queries. It opens and closes its own connection,
        /// and on any exception it logs, closes and returns an empty list.
        /// </summary>
        private List<NewPhoto> QueryPhotoFromDb(NewPhotoAlbum photoAlbum,string queryString)
        {
            List<NewPhoto> results = new List<NewPhoto>();
            try
            {
                if (OpenConnection())
                {
                    using (SQLiteCommand command = new SQLiteCommand(_photoConnection))
                    {
                        command.CommandText = queryString;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            results = ReadPhotoDetailedInfo(photoAlbum, reader, true);
                        }
                    }
                }
                CloseConnection();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("read Time-lapse photo error:" + ex.StackTrace.ToString());
                CloseConnection();
            }
            return results;
        }
        /// <summary>
        /// Returns true for a parsed version of 7 or higher. An empty or unparsable value gives
        /// false, because the parse failure leaves tmpIosVersion at 0.
        /// </summary>
        private bool CheckIsHightiOS()
        {
            bool isIso8 = false;
            if (string.IsNullOrEmpty(_iosVersion))
            {
                return isIso8;
            }
            int tmpIosVersion = 0;
            try
            {
                tmpIosVersion = Convert.ToInt32(_iosVersion);
            }
            catch
            {
                isIso8 = false;
            }
            if (tmpIosVersion >= 7)
            {
                isIso8 = true;
            }
            else
            {
                isIso8 = false;
            }
            return isIso8;
        }
        /// <summary>
        /// Loads one album's photos using the join table that matches the version. Synthetic albums
        /// (negative keys) and the photo library use fixed filters instead. Returns null when the
        /// connection fails or no branch applies, for example Key 0 burst albums.
        /// </summary>
        public List<NewPhoto> GetPhotoInfoByAlbum(NewPhotoAlbum photoAlbum)
        {
            List<NewPhoto> results = null;
            if (OpenConnection())
            {
                string query = "";
                try
                {
                    bool iosIsRight = true;
                    // Checks whether the ZGENERICASSET schema mentions ZAVALANCHEUUID. The result
                    // decides both whether that column is appended to the selects and whether
                    // ReadPhotoDetailedInfo tries to read it.
                    string sqlStr = @"select Count(*) from sqlite_master where tbl_name='ZGENERICASSET' and type='table' and sql like '%ZAVALANCHEUUID%'";
                    using (SQLiteCommand command = new SQLiteCommand(sqlStr, _photoConnection))
                    {
                        try
                        {
                            object isExisit = command.ExecuteScalar();
                            // A count of 0, which also occurs when ZGENERICASSET does not exist as
                            // on the oldest layout, or any query error, turns the extra column
                            // off.
                            if (isExisit.ToString() == "1")
                            {
                                iosIsRight = true;
                            }
                            else
                            {
                                iosIsRight = false;
                            }
                        }
                        catch
                        {
                            iosIsRight = false;
                        }
                    }
                    string avalanche = "";
                    if (iosIsRight)
                    {
                        avalanche = ",ZAVALANCHEUUID";
                    }
                    // Each version character pairs with differently numbered join tables, so the
                    // table names in these strings must match the device database layout exactly.
                    if (_iosVersion == "4")
                    {
                        query = @"select b.primarykey,title,recordModDate,filename,directory,width,height" + avalanche +
                           @" from PhotoAlbumToPhotoJoin as a,Photo as b 
                            where a.right = b.primarykey and a.left = @albumKey order by recordModDate";
                    }
                    else if (_iosVersion == "5")
                    {
                        query = @"select a.Z_PK,ZDATECREATED,a.ZKIND,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE, 
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH" + avalanche +
                               @"
                               FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK 
                                where a.Z_PK IN(select Z_11ASSETS FROM Z_6ASSETS WHERE Z_6ALBUMS=@albumKey)
                                AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED";
                    }
                    else if (_iosVersion == "6")
                    {
                        query = @"select a.Z_PK,ZDATECREATED,a.ZKIND,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE, 
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH" + avalanche +
                               @"
                               FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK 
                                where a.Z_PK IN(select Z_14ASSETS FROM Z_8ASSETS WHERE Z_8ALBUMS=@albumKey)
                                AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED";
                    }
                    else if (_iosVersion == "7")
                    {
                        query = @"select a.Z_PK,ZDATECREATED,a.ZKIND,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE, 
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,a.ZKINDSUBTYPE,b.ZORIGINALWIDTH" + avalanche +
                               @"
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where a.Z_PK IN(select Z_17ASSETS FROM Z_11ASSETS WHERE Z_11ALBUMS=@albumKey) 
                                AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED";
                    }
                    else if (_iosVersion == "8")
                    {
                        // Within version 8 the full version chooses the join table. For example
                        // "8.2.1" or "8.3" uses the Z_17/Z_24 pair, while "8.2.0", "8.2" and
                        // "8.1.3" use Z_16/Z_23, because "8.2" has no build part and compares
                        // below 8.2.0.
                        Version lowVersion = new Version("8.2.0");
                        Version targetVersion = new Version(_ipod.DeviceInfo.Version);
                        string tableName = "";
                        if (targetVersion >lowVersion)
                        {
                            tableName = @"select Z_24ASSETS FROM Z_17ASSETS WHERE Z_17ALBUMS=@albumKey";
                        }
                        else
                        {
                            tableName = "select Z_23ASSETS FROM Z_16ASSETS WHERE Z_16ALBUMS=@albumKey";
                        }
                        query = @"select a.Z_PK,ZDATECREATED,a.ZKIND,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, 
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,a.ZKINDSUBTYPE,ZAVALANCHEUUID" + avalanche +
                               @"
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZTRASHEDSTATE!=1 AND a.Z_PK IN ({0}) 
                                AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND a.ZAVALANCHEPICKTYPE!=16 order by ZDATECREATED";
                        // Puts the chosen subquery into the {0} slot. @albumKey is bound later as
                        // a parameter.
                        query = string.Format(query, tableName);
                    }
                    // Positive keys are real albums read through the join query. PhotoLibrary is
                    // excluded because it is selected by asset type instead.
                    if (photoAlbum.Key > 0 && photoAlbum.AlbumType != AlbumTypeEnum.PhotoLibrary)
                    {
                        if (ConvertVersion()>4)
                        {
                            using (SQLiteCommand command = new SQLiteCommand(query, _photoConnection))
                            {
                                command.Parameters.AddWithValue("albumKey", photoAlbum.Key);
                                using (SQLiteDataReader reader = command.ExecuteReader())
                                {
                                    results = ReadPhotoDetailedInfo(photoAlbum, reader, iosIsRight);
                                }
                            }
                            // Camera roll gets extra burst rows only when IsFreeProgram returns
                            // true and the version is 7 or higher.
                            if (photoAlbum.AlbumType==AlbumTypeEnum.CameraRoll&&ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram()&&CheckIsHightiOS())
                            {
                                // Rows with a group id show that bursts are present. Nothing is
                                // added unless at least one exists.
                                List<NewPhoto> photoBursts= results.FindAll(a => !string.IsNullOrEmpty(a.ZAVALANCHEUUID));
                                if (photoBursts!=null&&photoBursts.Count>0)
                                {
                                    query = "select a.Z_PK,ZDATECREATED,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,ZAVALANCHEUUID FROM ZGENERICASSET as a left join ZADDITIONALASSETATTRIBUTES b ON a.zadditionalattributes=b.Z_PK where (a.ZAVALANCHEPICKTYPE=2 OR a.ZAVALANCHEPICKTYPE=20) AND a.ZTRASHEDDATE IS NULL AND a.ZTRASHEDSTATE=0 order by a.ZDATECREATED";
                                    using (SQLiteCommand command = new SQLiteCommand(query, _photoConnection))
                                    {
                                        using (SQLiteDataReader reader = command.ExecuteReader())
                                        {
                                            List< NewPhoto> burstsPhotos= ReadPhotoDetailedInfo(photoAlbum, reader, true);
                                            if (burstsPhotos!=null&&burstsPhotos.Count>0)
                                            {
                                                foreach(var item in burstsPhotos)
                                                {
                                                    // Adds every burst asset whose key is not already
                                                    // among the camera-roll burst rows, and marks it
                                                    // Burst. Keys that already appeared stay as loaded.
                                                    NewPhoto existBurstsPhoto = photoBursts.Find(z=>z.Key==item.Key);
                                                    if (existBurstsPhoto==null)
                                                    {
                                                        item.PhotoType = PhotoTypeEnum.Burst;
                                                        results.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            using (SQLiteCommand command = new SQLiteCommand(query, _photoConnection))
                            {
                                command.Parameters.AddWithValue("albumKey", photoAlbum.Key);
                                using (SQLiteDataReader reader = command.ExecuteReader())
                                {
                                    results = ReadLowPhotoDetailedInfo(photoAlbum, reader);
                                }
                            }
                        }
                    }
                    else if (photoAlbum.Key < 0 || photoAlbum.AlbumKind == 1552)
                    {
                        if (photoAlbum.AlbumType == AlbumTypeEnum.PhotoLibrary)
                        {
                            // The photo library is selected by ZSAVEDASSETTYPE = 256 across all
                            // assets, not by album membership.
                            query = @"select a.Z_PK,ZDATECREATED,a.ZKIND,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE, 
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH" + avalanche +
                               @"
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where a.ZSAVEDASSETTYPE=256 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED";

                        }
                        else if (photoAlbum.AlbumType == AlbumTypeEnum.Video)
                        {
                            // The Video album collects every ZKIND = 1 asset except saved-asset
                            // type 4. Version 8 also drops rows with a trashed date.
                            query = @"select a.Z_PK,ZDATECREATED,a.ZKIND,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE, 
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL and zsavedassettype!=4 and ZFILENAME IS NOT NULL order by ZDATECREATED";
                            if (_iosVersion == "8")
                            {
                                query = @"select a.Z_PK,ZDATECREATED,a.ZKIND,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE, 
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH
                                FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL AND a.ztrasheddate is null and zsavedassettype!=4 and ZFILENAME IS NOT NULL order by ZDATECREATED";
                            }
                        }
                        if (!string.IsNullOrEmpty(query))
                        {
                            using (SQLiteCommand command = new SQLiteCommand(query, _photoConnection))
                            {
                                using (SQLiteDataReader reader = command.ExecuteReader())
                                {
                                    results = ReadPhotoDetailedInfo(photoAlbum, reader, iosIsRight);
                                }
                            }
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    LogMessager.WriteInfo(ex.ToString());
                }
                CloseConnection();
            }
            // Only SQLite errors are caught inside. The connection is closed in both the normal
            // and the caught path.
            return results;
        }
        /// <summary>
        /// Maps rows to NewPhoto by a mix of positions and names: position 0 is the key, 1 the
        /// creation date and 2 the kind. Every query passed here must keep that order. Optional
        /// columns are read in try blocks so a missing column leaves defaults instead of aborting
        /// the loop.
        /// </summary>
        private List<NewPhoto> ReadPhotoDetailedInfo(NewPhotoAlbum photoAlbum, SQLiteDataReader reader,bool IsExistUUID)
        {
            List<NewPhoto> results = new List<NewPhoto>();
            while (reader.Read())
            {
                NewPhoto photo = new NewPhoto();
                // Throws if the key is NULL or not an integer, which ends the whole read. There is
                // no per-row guard here.
                photo.Key = reader.GetInt32(0);
                photo.Directory = DBNull.Value == reader["ZDIRECTORY"] ? "" : (string)reader["ZDIRECTORY"];
                byte[] data = null;
                try
                {
                    // Version "8" stores ZUUID as text parsed with Guid(string), while other
                    // versions store 16 bytes for Guid(byte[]). A malformed value is swallowed and
                    // Uuid keeps its default.
                    if (_iosVersion == "8")
                    {
                        string newuuid = reader["ZUUID"] != DBNull.Value ? reader["ZUUID"].ToString() : null;
                        if (!string.IsNullOrEmpty(newuuid))
                        {
                            photo.Uuid = new Guid(newuuid);
                        }

                    }
                    else
                    {
                        data = reader["ZUUID"] != DBNull.Value ? (byte[])reader["ZUUID"] : null;
                        if (data != null)
                        {
                            photo.Uuid = data == null ? new Guid() : new Guid(data);
                        }

                    }
                }
                catch
                { }

                if (photoAlbum != null)
                {
                    photo.AlbumKey = photoAlbum.Key;
                    photo.AlbumTitle = photoAlbum.Title;
                    photo.AlbumType = photoAlbum.AlbumType;
                }
                // Stored as decimal seconds and converted by GetDate. For example 3600 gives
                // "2001-01-01 09:00:00".
                photo.CreateDate = reader.GetDecimal(1);
                photo.CreateTime = GetDate(photo.CreateDate);
                try
                {
                    // Kind 1 means video and anything else means image. If position 2 holds a
                    // non-integer column, the exception is swallowed and the defaults remain.
                    int kind = reader.GetInt32(2);
                    if (kind == 1)
                    {
                        photo.IsVideo = true;

                        photo.PhotoType = PhotoTypeEnum.Video;
                    }
                    else
                    {
                        photo.IsVideo = false;
                        photo.PhotoType = PhotoTypeEnum.Image;
                    }
                }
                catch (Exception ex)
                {

                }
                // On "7" and "8" the sub-type overrides the kind-based type: 102 gives TimeLapse,
                // 101 gives SlowMov and 1 gives Panoramas. A missing column reads as 0 and changes
                // nothing.
                if (_iosVersion == "8"||_iosVersion=="7")
                {
                    int kindSubType = 0;
                    try
                    {
                        kindSubType = DBNull.Value == reader["ZKINDSUBTYPE"] ? 0 : Convert.ToInt32(reader["ZKINDSUBTYPE"]);
                    }
                    catch (Exception ex)
                    {

                    }
                    switch (kindSubType)
                    {
                        case 102:
                            photo.IsVideo = true;
                            photo.PhotoType = PhotoTypeEnum.TimeLapse;
                            break;
                        case 101:
                            photo.IsVideo = true;
                            photo.PhotoType = PhotoTypeEnum.SlowMov;
                            break;
                        case 1:
                            photo.IsVideo = false;
                            photo.PhotoType = PhotoTypeEnum.Panoramas;
                            break;
                        default:
                            break;
                    }
                }
                photo.FileName = DBNull.Value == reader["ZFILENAME"] ? "" : (string)reader["ZFILENAME"];
                // Device paths are rebuilt from directory and file name. For example directory
                // "a/b" and name "c.jpg" give "/a/b/c.jpg". A NULL directory gives "//c.jpg".
                photo.FilePath = "/" + photo.Directory + "/" + photo.FileName;
                photo.OriginalWidth = reader["ZORIGINALWIDTH"] != DBNull.Value ? (long)reader["ZORIGINALWIDTH"] : 0;
                photo.OriginalHeigth = reader["ZORIGINALHEIGHT"] != DBNull.Value ? (long)reader["ZORIGINALHEIGHT"] : 0;
                // This is a directory, not a file. GetPhotoThumbnailData lists it and picks the
                // largest file inside.
                photo.ThumbnailImageDirectory = "/PhotoData/Thumbnails/V2/" + photo.Directory + "/" + photo.FileName;
                // One device file-system call per row, so large albums cost one round trip per
                // photo.
                photo.FileSize = GetFileSize(photo.FilePath);
                // Read only when the caller found the column in the schema. A missing column is
                // swallowed and the property is left unset.
                if (IsExistUUID)
                {
                    try
                    {
                        photo.ZAVALANCHEUUID = reader["ZAVALANCHEUUID"] != DBNull.Value ? reader["ZAVALANCHEUUID"].ToString() : "";
                    }
                    catch
                    {

                    }
                }
                results.Add(photo);
            }
            return results;
        }
        /// <summary>
        /// Row mapper for the version-4 join query, whose columns are primarykey, title,
        /// recordModDate, filename, directory, width and height. The date is therefore read from
        /// position 2. Unlike the newer mapper, it does not set Uuid, type or thumbnail directory.
        /// </summary>
        private List<NewPhoto> ReadLowPhotoDetailedInfo(NewPhotoAlbum photoAlbum, SQLiteDataReader reader)
        {
            List<NewPhoto> results = new List<NewPhoto>();
            while (reader.Read())
            {
                NewPhoto photo = new NewPhoto();
                photo.Key = reader.GetInt32(0);
                photo.Directory = DBNull.Value == reader["directory"] ? "" : (string)reader["directory"];
                photo.AlbumKey = photoAlbum.Key;
                photo.AlbumTitle = photoAlbum.Title;
                photo.AlbumType = photoAlbum.AlbumType;

                // Only the formatted time is set here, and CreateDate is left at its default.
                photo.CreateTime = GetDate(reader.GetDecimal(2));
                photo.FileName = DBNull.Value == reader["filename"] ? "" : (string)reader["filename"];
                photo.FilePath = "/" + photo.Directory + "/" + photo.FileName;
                photo.OriginalWidth = reader["width"] != DBNull.Value ? (long)reader["width"] : 0;
                photo.OriginalHeigth = reader["height"] != DBNull.Value ? (long)reader["height"] : 0;
                photo.FileSize = GetFileSize(photo.FilePath);

                results.Add(photo);
            }
            return results;
        }
        /// <summary>
        /// Returns 0 when there is no device, the path is empty or the file is absent. Otherwise it
        /// returns the length reported by the device.
        /// </summary>
        private long GetFileSize(string filePath)
        {
            if (_ipod == null)
            {
                return 0L;
            }
            if (string.IsNullOrEmpty(filePath))
            {
                return 0L;
            }
            if (_ipod.FileSystem.FileExists(filePath))
            {
                return _ipod.FileSystem.GetFileLength(filePath);
            }
            return 0L;
        }
        /// <summary>
        /// Searches AllPhotos only, returning null when the key is not present.
        /// </summary>
        public NewPhoto GetNewPhotoItem(int Key)
        {
            NewPhoto item = AllPhotos.Find(p => p.Key == Key);
            return item;
        }
        #endregion

        #region 根据照片路径获取设备文件系统中照片的缩略图（获取byte[]）
        /// <summary> 
        /// 根据照片路径获取设备文件系统中照片的缩略图
        /// <pathparam name="photoThumbnailDirectory"></pathparam> 
        /// </summary> 
        /// <returns></returns>  
        public byte[] GetPhotoThumbnailData(string photoPath, string photoThumbnailDirectory,bool isPanoramas)
        {
            // Returns null when the device object is null, the file is unreadable or the image
            // cannot be decoded. Otherwise it returns a cropped JPEG from
            // GetThumbnailDataFromStream.
            byte[] data = null;
            if (_ipod.iPhoneObject != null)
            {
                List<IPhoneFileInfo> thumbnailInfos = null;
                try
                {
                    // A listing failure is only logged. thumbnailInfos stays null and control
                    // falls through to the original-file branch.
                    thumbnailInfos = _ipod.iPhoneObject.GetItemsInDirectory(photoThumbnailDirectory, DirectoryItems.Files);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("ReadSingleThumbnailsDirectory:GetItemsInDirectory Error. Exception:" + ex.Message);
                }
                if (thumbnailInfos != null && thumbnailInfos.Count > 0)
                {
                    // Picks the largest file in the thumbnail directory as the best-quality
                    // source. When sizes tie, Find returns the first one listed.
                    long thumbnailSize = thumbnailInfos.Max(t => t.Size);
                    IPhoneFileInfo thumbnailInfo = thumbnailInfos.Find(t => t.Size == thumbnailSize);
                    string thumbnailFilePath = thumbnailInfo.Path;
                    if (_ipod.iPhoneObject.ItemExists(thumbnailFilePath))
                    {
                        try
                        {
                            // The whole device file is read into memory before decoding, because
                            // GetThumbnailDataFromStream needs both a stream and the raw bytes.
                            using (Stream bitmap = new IPhoneFile(_ipod.iPhoneObject, thumbnailFilePath,OpenMode.Open))
                            {
                                if (bitmap != null && bitmap.Length > 0)
                                {
                                    byte[] bytes = new byte[bitmap.Length];
                                    bitmap.Read(bytes, 0, bytes.Length);
                                    using (MemoryStream ms = new MemoryStream(bytes))
                                    {
                                        data = GetThumbnailDataFromStream(ms, bytes, isPanoramas);
                                    }
                                    bytes = null;
                                }
                            }
                        }
                        catch(IOException ex)
                        {
                            LogMessager.WriteInfo("read device photo error" + ex.ToString());
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("device photo thumbnail not exist!" + thumbnailFilePath);
                    }
                }
                else
                {
                    //原图缩略图不存在时，直接压缩原图
                    if (_ipod.iPhoneObject.ItemExists(photoPath))
                    {
                        try
                        {
                            // Files ending in "mov" in any case are skipped, so a video without a
                            // stored thumbnail yields null.
                            if (!photoPath.ToLower().EndsWith("mov"))
                            {
                                using (Stream fs = new IPhoneFile(_ipod.iPhoneObject, photoPath,OpenMode.Open))
                                {
                                    if (fs != null && fs.Length > 0)
                                    {
                                        byte[] bytes = new byte[fs.Length];
                                        fs.Read(bytes, 0, bytes.Length);
                                        using (MemoryStream ms = new MemoryStream(bytes))
                                        {
                                            data = GetThumbnailDataFromStream(ms, bytes, isPanoramas);
                                        }
                                        bytes = null;
                                    }
                                }
                            }
                        }
                        catch (IOException ex)
                        {
                            LogMessager.WriteInfo("get device file fail" + ex.ToString());
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("file not exist" + photoPath);
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// Decodes twice. System.Drawing first reads the width and height and rejects data that is
        /// not an image. WPF then decodes the buffer again, scaled so the shorter side is at most
        /// 140 pixels, before cropping.
        /// </summary>
        private byte[] GetThumbnailDataFromStream(Stream fs, byte[] buffer,bool isPanoramas)
        {
            byte[] result=null;
            System.Drawing.Image image=null;
            try
            {
                // An undecodable stream returns null here, so callers get null instead of an
                // exception.
                image = System.Drawing.Image.FromStream(fs);
            }
            catch
            {
                image = null;
            }
            if (image == null)
            {
                fs.Close();
                return null;
            }
            double imgWidth = image.Width;
            double imgHeigth = image.Height;
            image.Dispose();
            image = null;
            // The BitmapImage reads from a second stream over the same buffer, because the first
            // stream was consumed by System.Drawing.
            BitmapImage bitmapImage = new BitmapImage();
            using (MemoryStream ms = new MemoryStream(buffer))
            {            
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;


                // Only the shorter side is constrained and the aspect ratio is kept. For example
                // 4200x2800 decodes to 210x140, while 100x80 stays full size.
                if (imgWidth > imgHeigth)
                {
                    if (imgHeigth > 140)
                    {
                        bitmapImage.DecodePixelHeight = 140;
                    }
                }
                else
                {
                    if (imgWidth > 140)
                    {
                        bitmapImage.DecodePixelWidth = 140;
                    }
                }
                bitmapImage.EndInit();
                // Called inside the using block so the source stream is still open while pixels
                // are copied.
                result = ConvertThumbnailImage(bitmapImage, isPanoramas);
            }           
            GC.Collect();
            return result;
        }
        /// <summary>
        /// Crops a centered square whose side is the shorter edge. For panoramas it instead keeps
        /// the full height and a centered strip up to 460 pixels wide. The crop is re-wrapped as
        /// Bgra32 at 96 dpi and encoded as JPEG.
        /// </summary>
        private byte[] ConvertThumbnailImage(BitmapImage sourceBitmap,bool isPanoramas)
        {
            System.Windows.Int32Rect int32Rect = new System.Windows.Int32Rect();
            if (sourceBitmap.PixelWidth > sourceBitmap.PixelHeight)
            {
                if (isPanoramas)
                {
                    // Example: a panorama decoded to 840x140 gives X = (840 - 460) / 2 = 190 and a
                    // 460x140 crop. Widths up to 460 are kept whole.
                    if (sourceBitmap.PixelWidth > 460)
                    {
                        double nWidth = (sourceBitmap.PixelWidth - 460) / 2;
                        int32Rect.X = Convert.ToInt32(nWidth);
                        int32Rect.Y = 0;
                        int32Rect.Width = Convert.ToInt32(460);
                        int32Rect.Height = Convert.ToInt32(sourceBitmap.PixelHeight);
                    }
                    else
                    {
                        int32Rect.X = 0;
                        int32Rect.Y = 0;
                        int32Rect.Width = Convert.ToInt32(sourceBitmap.PixelWidth);
                        int32Rect.Height = Convert.ToInt32(sourceBitmap.PixelHeight);
                    }
                }
                else
                {
                    // Example: 210x140 gives X = 35 and a 140x140 square. The difference is
                    // divided with integer division before conversion, so odd differences round
                    // down.
                    double nWidth = (sourceBitmap.PixelWidth - sourceBitmap.PixelHeight) / 2;
                    int32Rect.X = Convert.ToInt32(nWidth);
                    int32Rect.Y = 0;
                    int32Rect.Width = Convert.ToInt32(sourceBitmap.PixelHeight);
                    int32Rect.Height = Convert.ToInt32(sourceBitmap.PixelHeight);
                }
            }
            else
            {
                // Portrait or square input is cropped vertically. For example 140x210 gives Y = 35
                // and a 140x140 square.
                double nHeight = (sourceBitmap.PixelHeight - sourceBitmap.PixelWidth) / 2;
                int32Rect.X = 0;
                int32Rect.Y = Convert.ToInt32(nHeight);
                int32Rect.Width = Convert.ToInt32(sourceBitmap.PixelWidth);
                int32Rect.Height = Convert.ToInt32(sourceBitmap.PixelWidth);
            }
            // Bytes per row of the crop. For example 32 bits per pixel and width 140 give 560, and
            // the buffer is 140 x 560 = 78,400 bytes.
            int stride = sourceBitmap.Format.BitsPerPixel * int32Rect.Width / 8;
            byte[] pixelData = new byte[int32Rect.Height * stride];
            byte[] result = null;
            try
            {
                // Any failure in copying, creating or encoding is caught below, logged, and
                // returns null.
                sourceBitmap.CopyPixels(int32Rect, pixelData, stride, 0);
                if (pixelData == null || stride == 0)
                {
                    return null;
                }
                // The copied bytes are wrapped as Bgra32, so they are read as 4 bytes per pixel
                // with the stride computed above.
                BitmapSource bitmapSource = BitmapSource.Create(int32Rect.Width, int32Rect.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, pixelData, stride);
                System.Windows.Media.Imaging.JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    result=ms.ToArray();
                }

                bitmapSource = null;
                encoder = null;
                sourceBitmap = null;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("get photo data error:"+ex.ToString());
                result = null;
            }
            return result;
        }
        #endregion
        /// <summary>
        /// Copies the device photo database to a local file and builds the connection string from
        /// its path. Until this runs, _connStr is empty and OpenConnection returns false.
        /// </summary>
        private void CopyPhotoDbFromDevice()
        {
            ExtractDeviceDBFiles extractFile = new ExtractDeviceDBFiles(_ipod, ExtractType.PhotoData);
            extractFile.StartExtract();
            _photoNativeDbPath = extractFile.NativeDbPath;
            // For example a path C:\t\p.sqlite gives "Data Source=C:\t\p.sqlite;Version=3;".
            _connStr = "Data Source=" + _photoNativeDbPath + ";Version=3;";
        }
        #region 从内存中删除照片或者相册
        /// <summary>
        /// Removes only the first photo with that key from the in-memory list. Nothing on the
        /// device or in the database changes.
        /// </summary>
        public void DeletePhotos(int PhotoId)
        {
            NewPhoto item = AllPhotos.Find(p => p.Key == PhotoId);
            if (item != null)
            {
                AllPhotos.Remove(item);
            }
        }
        /// <summary>
        /// Works on the in-memory album list only, looking the album up by key through GetAlbum.
        /// </summary>
        public void DeleteAlbums(int AlbumKey)
        {
            NewPhotoAlbum item = GetAlbum(AlbumKey);
            if (item != null)
            {
                PhotoAlbumList.Remove(item);
            }
            PhotoAlbumList.Remove(item);
        }
        /// <summary>
        /// Returns the first album with the key. Sentinel keys such as -2 and -10 are found like
        /// any other.
        /// </summary>
        public NewPhotoAlbum GetAlbum(int AlbumKey)
        {
            if (PhotoAlbumList == null)
            {
                return null;
            }
            NewPhotoAlbum item = PhotoAlbumList.Find(p => p.Key == AlbumKey);
            return item;
        }
        /// <summary>
        /// Matches on both key and type, so albums that share a key but differ in type stay
        /// separate.
        /// </summary>
        public List<NewPhoto> GetPhotosByAlbum(int AlbumKey, AlbumTypeEnum albumType)
        {
            if (AllPhotos == null)
            {
                return null;
            }

            List<NewPhoto> items = AllPhotos.FindAll(p => (p.AlbumKey == AlbumKey) && (p.AlbumType == albumType));
            return items;
        }
        public List<int> GetPhotoKeysByAlbum(int AlbumKey, AlbumTypeEnum albumType)
        {
            List<int> Keys = null;
            List<NewPhoto> items = GetPhotosByAlbum(AlbumKey, albumType);
            // Returns null rather than an empty list when nothing matches, so callers must check
            // for null.
            if (items != null && items.Count() > 0)
            {
                Keys = new List<int>();
                foreach (NewPhoto item in items)
                {
                    Keys.Add(item.Key);
                }
            }
            return Keys;
        }
        #endregion
        #region 释放资源
        /// <summary>
        /// Clears the connection string so later OpenConnection calls fail until a new load. It
        /// also deletes the local database copy, ignoring delete errors, and empties both lists.
        /// </summary>
        public void ReleasePhotoManageData()
        {
            _connStr = "";
            if (_photoConnection != null)
            {
                _photoConnection.Dispose();
                _photoConnection = null;
            }
            // _photoNativeDbPath is reset only after a successful delete, so a failed delete keeps
            // the path for a later attempt.
            if (!string.IsNullOrEmpty(_photoNativeDbPath) && (File.Exists(_photoNativeDbPath)))
            {
                try
                {
                    File.Delete(_photoNativeDbPath);
                    _photoNativeDbPath = null;
                }
                catch
                { }
            }
            if (PhotoAlbumList.Count > 0)
            {
                PhotoAlbumList.Clear();
            }
            if (AllPhotos.Count > 0)
            {
                AllPhotos.Clear();
            }
            GC.Collect();
        }
        #endregion
        #region 从ios设备返回的值获取日期
        /// <summary>
        /// Adds the stored seconds to 2001-01-01 08:00 and formats the result. For example 90061
        /// gives "2001-01-02 09:01:01". Out-of-range input is logged and returns "".
        /// </summary>
        private string GetDate(decimal date)
        {
            string res = "";
            try
            {
                DateTime dt = new DateTime(2001, 1, 1, 8, 0, 0);
                res = dt.AddSeconds((double)date).ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (System.Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }

            return res;
        }
        #endregion    
        /// <summary>
        /// Resets fields and lists without disposing the connection or deleting the local database
        /// file, unlike ReleasePhotoManageData. The album counters are left unchanged.
        /// </summary>
        public void OnDisposable()
        {
            _photoNativeDbPath = "";
            _connStr = "";         
            _photoConnection = null;
            _iosVersion = "";
            PhotoAlbumList.Clear();
            AllPhotos.Clear();
            GC.Collect();
        }
    }
}

/*
 * Adds a list of device photos to an album by editing the Photos.sqlite library from the device's
 * PhotoData folder. BeforeProgress copies the main file and any -wal/-shm files into the session
 * temp folder. DoProgress then opens the local copy, links each photo's Z_key to the album in
 * Z_8ASSETS with increasing order values, raises the album's cached counts in ZGENERICALBUM,
 * closes the connection and replaces the device files with the local ones. Both steps share the
 * local paths kept in fields, so DoProgress depends on what BeforeProgress set up. Progress and
 * result messages are raised through the PhotoProgress base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data.Common;
using System.IO;

using GarviVo.Parsers.Artwork;
using GarviVo.Parsers.Photo;

namespace GarviVo.Transfer.MediaTrans.PhotoTrans
{
    public class PhotoShare : PhotoProgress
    {
        private IPod _ipod;
        private List<Photo> _photoList;
        private PhotoAlbum _toAlbum;

        /// <summary>
        /// Local paths in the session temp folder, set by GetPhotoSqliteDB and reused in DoProgress
        /// for the upload.
        /// </summary>
        private String localDBFile = "";
        private String podDBwal = "";
        private String podDBShm = "";

        /// <summary>
        /// Joined to the file names by plain concatenation, e.g. PhotoData/Photos.sqlite on the
        /// device.
        /// </summary>
        private String podDBPath = "PhotoData/";
        private String podDBFile = "Photos.sqlite";
        private String podDBWalFile = "Photos.sqlite-wal";
        private String podDBShmFile = "Photos.sqlite-shm";

        /// <summary>
        /// Opened by connectionDB on the local copy and closed and disposed by closeDB.
        /// </summary>
        private SQLiteConnection _photoLibraryConnection;

        /// <summary>
        /// Leaves the device, photo list and target album unset.
        /// </summary>
        public PhotoShare() : base()
        {

        }

        public PhotoShare(IPod ipod, List<Photo> SharePhotoList, PhotoAlbum ToAlbum)
        {
            this._ipod = ipod;
            this._photoList = SharePhotoList;
            this._toAlbum = ToAlbum;
        }

        protected override bool BeforeProgress()
        {
            base.OnFileProgressMessageEvent("MSG_COM_Sync_ReadDataBase", null);

            // Always sets localDBFile to a temp path; the file exists only when the device
            // database was copied.
            GetPhotoSqliteDB();

            // Returns false when the device had no Photos.sqlite, because GetPhotoSqliteDB always
            // sets the path but copies only existing files.
            if (string.IsNullOrEmpty(localDBFile) || !File.Exists(localDBFile))
            {
                return false;
            }
            return true;
        }

        protected override void DoProgress()
        {
            
            // Opens a connection only when localDBFile is set; with no connection or no album the
            // whole block is skipped and nothing is uploaded.
            connectionDB();

            if (_toAlbum != null && _photoLibraryConnection != null)
            {
                // Highest order value already in the album, or 0 when it has none.
                int originallyValue = Query_Z_8ASSETS_ALBUMINFO(this._toAlbum.Key);

                base.OnFileProgressMessageEvent("MSG_COM_Update_PhotoDataBase", null);

                // The number of rows actually inserted, which the count update below adds to the
                // album.
                int InsertNum = Insert_Z_8ASSETS_INFO(this._toAlbum.Key, originallyValue);

                Update_ZGENERICALBUM_INFO(this._toAlbum.Key, InsertNum);

                // Closed before the files are deleted and uploaded, so nothing is still writing to
                // the local copy.
                closeDB();

                // 删除原数据库文件，将新数据库文件上传到iPod
                if (_ipod.FileSystem.FileExists(podDBPath + podDBFile))
                {
                    _ipod.FileSystem.DeleteFile(podDBPath + podDBFile);
                }

                // Stale -wal and -shm files are removed from the device as well, so journal files
                // from before the edit do not sit next to the new main file.
                if (_ipod.FileSystem.FileExists(podDBPath + podDBWalFile))
                {
                    _ipod.FileSystem.DeleteFile(podDBPath + podDBWalFile);
                }

                if (_ipod.FileSystem.FileExists(podDBPath + podDBShmFile))
                {
                    _ipod.FileSystem.DeleteFile(podDBPath + podDBShmFile);
                }

                _ipod.FileSystem.CopyFileToDevice(this.localDBFile, podDBPath + podDBFile);

                // Uploads the local -wal and -shm files unchanged, but only those that exist:
                // the device may have had none, and closing the connection may have removed them.
                if (File.Exists(this.podDBwal))
                {
                    _ipod.FileSystem.CopyFileToDevice(this.podDBwal, podDBPath + podDBWalFile);
                }

                if (File.Exists(this.podDBShm))
                {
                    _ipod.FileSystem.CopyFileToDevice(this.podDBShm, podDBPath + podDBShmFile);
                }

                base.OnFileProgressMessageEvent("MSG_COM_Update_Completed", null);

                // The counts come from the base class; nothing in this class changes them.
                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, base.successCount.ToString(), base.exsitCount.ToString(), base.faildCount.ToString(), base.ignoreCount.ToString());
            }
        }

        /// <summary>
        /// 获取Z_8ASSETS表中的最大值（Z_FOK_14ASSETS）
        /// </summary>
        private int Query_Z_8ASSETS_ALBUMINFO(int AlbumKey)
        {
            int maxAssetOrder = 0;

            StringBuilder strSQL = new StringBuilder();            
            // MAX over no matching rows gives NULL, which ExecuteScalar returns as DBNull; its
            // ToString is empty, so the else branch yields 0.
            strSQL.Append("SELECT MAX(Z_FOK_14ASSETS) FROM Z_8ASSETS WHERE Z_8ALBUMS=@AlbumKey");

            using (SQLiteCommand command = new SQLiteCommand(strSQL.ToString(), this._photoLibraryConnection))
            {
                command.Parameters.AddWithValue("@AlbumKey", AlbumKey);
                object val = command.ExecuteScalar();
                if (val != null && !String.IsNullOrEmpty(val.ToString()))
                {
                    maxAssetOrder = Convert.ToInt32(val);
                }
                else
                {
                    maxAssetOrder = 0;
                }
            }

            return maxAssetOrder;
        }

        private int Insert_Z_8ASSETS_INFO(int AlbumKey, int OriginallyValue)
        {
            int count = 0;
            // A null or empty photo list inserts nothing and returns 0.
            if (_photoList != null && _photoList.Count > 0)
            {
                // 计算初次排序值
                if (OriginallyValue == 0)
                {    // 不存在数据从2048开始,否则 +1024
                    // For example, an empty album gives three photos the values 2048, 3072 and
                    // 4096, while an existing maximum of 5120 gives 6144 and 7168.
                    OriginallyValue = 2048;
                }
                else
                {
                    OriginallyValue += 1024;
                }

                StringBuilder strSQL = new StringBuilder();

                // 插入数据                 
                foreach (Photo p in _photoList)
                {
                    // The SQL text is the same on every pass; only the parameter values change.
                    strSQL.Clear();
                    strSQL.Append("INSERT INTO Z_8ASSETS ");
                    strSQL.Append("(Z_8ALBUMS,Z_14ASSETS,Z_FOK_14ASSETS) VALUES ( ");
                    strSQL.Append("@AlbumKey");
                    strSQL.Append(",");
                    strSQL.Append("@AssetKey");
                    strSQL.Append(",");
                    strSQL.Append("@SortValue");
                    strSQL.Append(") ");

                    using (SQLiteCommand command = new SQLiteCommand(strSQL.ToString(), this._photoLibraryConnection))
                    {
                        command.Parameters.AddWithValue("@AlbumKey", AlbumKey);
                        // Each photo's Z_key becomes the asset key in the link row.
                        command.Parameters.AddWithValue("@AssetKey", p.Z_key);
                        command.Parameters.AddWithValue("@SortValue", OriginallyValue);
                        int resultInt = command.ExecuteNonQuery();
                        // An insert reporting 0 rows is neither counted nor does it use up the
                        // order value, so the next photo gets the same value.
                        if (resultInt > 0)
                        {
                            count++;
                            OriginallyValue += 1024;   // 下一次排序值
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// 更新相簿数量信息
        /// </summary>
        /// <param name="AlbumKey"></param>
        /// <param name="InsertNum"></param>
        /// <returns></returns>
        private bool Update_ZGENERICALBUM_INFO(int AlbumKey, int InsertNum)
        {
            bool result = false;

            int cachedCount = 0;
            int cachedPhotosCount = 0;

            StringBuilder strSQL = new StringBuilder();

            // 先获取ZGENERICALBUM表的ZCACHEDCOUNT,ZCACHEDPHOTOSCOUNT 两个字段值
            strSQL.Append("SELECT ZCACHEDCOUNT,ZCACHEDPHOTOSCOUNT FROM ZGENERICALBUM WHERE Z_PK=@AlbumKey");
            using (SQLiteCommand command = new SQLiteCommand(strSQL.ToString(), this._photoLibraryConnection))
            {
                command.Parameters.AddWithValue("@AlbumKey", AlbumKey);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // When no row matches, both counts stay 0; with several rows the last one read
                    // wins.
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            cachedCount = reader["ZCACHEDCOUNT"] != DBNull.Value ? Convert.ToInt32(reader["ZCACHEDCOUNT"]) : 0;
                            cachedPhotosCount = reader["ZCACHEDPHOTOSCOUNT"] != DBNull.Value ? Convert.ToInt32(reader["ZCACHEDPHOTOSCOUNT"]) : 0;
                        }
                    }
                }
            }

            // Both counts rise by the same number, e.g. ZCACHEDCOUNT 10 and ZCACHEDPHOTOSCOUNT 8
            // with 3 inserted become 13 and 11.
            cachedCount += InsertNum;
            cachedPhotosCount += InsertNum;


            StringBuilder strUpdateSQL = new StringBuilder();

            // 更新ZGENERICALBUM 字段值            
            strUpdateSQL.Append("UPDATE ZGENERICALBUM SET");
            strUpdateSQL.Append(" ZCACHEDCOUNT=@CachedCount");
            strUpdateSQL.Append(",ZCACHEDPHOTOSCOUNT=@CachedPhotosCount");
            strUpdateSQL.Append(" WHERE Z_PK =@AlbumKey");

            using (SQLiteCommand updateCmd = new SQLiteCommand(strUpdateSQL.ToString(), this._photoLibraryConnection))
            {
                updateCmd.Parameters.AddWithValue("@CachedCount", cachedCount);
                updateCmd.Parameters.AddWithValue("@CachedPhotosCount", cachedPhotosCount);
                updateCmd.Parameters.AddWithValue("@AlbumKey", AlbumKey);
                // True only when a row was updated; DoProgress does not check the result.
                int forInt = updateCmd.ExecuteNonQuery();
                if (forInt > 0)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        private void GetPhotoSqliteDB()
        {
            // Leftover temp files are deleted first, so a file missing on the device is not
            // replaced by one from an earlier run.
            this.localDBFile = Path.Combine(this._ipod.Session.TempFilesPath, podDBFile);
            if (File.Exists(this.localDBFile))
            {
                File.Delete(this.localDBFile);
            }

            this.podDBwal = Path.Combine(this._ipod.Session.TempFilesPath, podDBWalFile);
            if (File.Exists(podDBwal))
            {
                File.Delete(podDBwal);
            }

            this.podDBShm = Path.Combine(this._ipod.Session.TempFilesPath, podDBShmFile);
            if (File.Exists(podDBShm))
            {
                File.Delete(podDBShm);
            }

            // Each of the three files is copied only if it exists on the device; the -wal and -shm
            // files may be absent.
            if (_ipod.FileSystem.FileExists(podDBPath + podDBFile))
            {
                this._ipod.FileSystem.CopyFileFromDevice(podDBPath + podDBFile, this.localDBFile);
            }

            if (_ipod.FileSystem.FileExists(podDBPath + podDBWalFile))
            {
                this._ipod.FileSystem.CopyFileFromDevice(podDBPath + podDBWalFile, this.podDBwal);
            }

            if (_ipod.FileSystem.FileExists(podDBPath + podDBShmFile))
            {
                this._ipod.FileSystem.CopyFileFromDevice(podDBPath + podDBShmFile, this.podDBShm);
            }
        }

        private void connectionDB()
        {
            if (!string.IsNullOrEmpty(this.localDBFile))
            {
                // Version=3 is the System.Data.SQLite connection-string key for the SQLite 3 file
                // format.
                this._photoLibraryConnection = new SQLiteConnection("Data Source=" + localDBFile + ";Version=3;");
                this._photoLibraryConnection.Open();
            }
        }

        private void closeDB()
        {
            // After this the field still refers to the disposed connection, so it cannot be used
            // again without calling connectionDB.
            this._photoLibraryConnection.Close();
            this._photoLibraryConnection.Dispose();
        }
    }
}

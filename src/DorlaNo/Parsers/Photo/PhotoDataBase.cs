/*
 * Locates a local copy of the device photo database, keeps one shared SQLite connection to it, and
 * answers schema questions against it. CopyPhotoDbFromDevice has to run first, because it builds
 * the connection string that OpenConnection needs. OpenConnection and CloseConnection are meant to
 * be called in pairs. Every open records the calling thread's id, and the connection closes only
 * when no ids remain. GetDate turns stored timestamps (seconds since 2001-01-01) into device-local
 * time using the device's UTC offset.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Data.SQLite;

using ToolsHelper.SysLog;

namespace DorlaNo.Parsers.Photo
{
    public class PhotoDataBase
    {

        public delegate void PhotoDBErrorMsgHandler(string message);
        public event PhotoDBErrorMsgHandler PhotoDBErrorMsgEvent;

        public delegate void PhotoFromAlbumNumberHandler(NewPhotoAlbum photoAlbum);
        public event PhotoFromAlbumNumberHandler PhotoFromAlbumNumberEvent;

        public delegate void PhotoItemChangedHandler(PhotoChangedEventArgs e);
        public event PhotoItemChangedHandler PhotoItemChangedEvent;

        public delegate void PhotoStatsCompleteHandler(bool isComplete);
        public event PhotoStatsCompleteHandler PhotoStatsCompleteEvent;

        protected string AssetTable = "ZGENERICASSET";

        public string PhotoNativeDbPath = "";

        private string _connStr = "";
        protected SQLiteConnection _photoConnection;
        /// <summary>
        /// Managed thread ids of callers that currently hold the connection open, with one entry
        /// per OpenConnection call. A thread that opens twice appears twice and must close twice,
        /// since Remove drops only one matching entry.
        /// </summary>
        private List<Int32> ConnectionChildren = new List<Int32>();

        protected System.Version currentVersion;

        protected GarviVo.IPod _ipod; 

        /// <summary>
        /// 查询照片库是否包含某张数据表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        protected bool CheckTableNameisExist(string tableName)
        {
            bool isExist = false;
            // LIKE with wildcards on both sides matches any table whose name contains tableName.
            // For example, "ASSET" would match ZGENERICASSET.
            StringBuilder sqlBuilder = new StringBuilder("SELECT tbl_name FROM sqlite_master WHERE type='table' and tbl_name like @tableName");

            if (_photoConnection == null)
            {
                return false;
            }

            using (SQLiteCommand cmd = new SQLiteCommand(sqlBuilder.ToString(), _photoConnection))
            {
                cmd.Parameters.AddWithValue("@tableName", "%" + tableName + "%");
                object result = cmd.ExecuteScalar();
                if (result != null)
                {
                    // ZSIDECARFILE counts as present only when it holds at least one row, so an
                    // existing but empty table gives false. The name is formatted straight into
                    // the SQL because SQLite does not accept a table name as a parameter.
                    if (tableName == "ZSIDECARFILE")
                    {   
                        using (SQLiteCommand countCommand = new SQLiteCommand(string.Format("SELECT COUNT(*) as num FROM {0}", tableName), _photoConnection))
                        {
                            result = countCommand.ExecuteScalar();
                            if (result != null)
                            {
                                if (Convert.ToInt32(result) > 0)
                                {
                                    isExist = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        isExist = true;
                    }
                }
            }
            return isExist;
        }

        /// <summary>
        /// 查询照片数据库表是否包含指定字段
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="fieldName">字段</param>
        /// <returns></returns>
        protected bool CheckTableFieldIsExist(string tableName, string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(tableName))
            {
                return false;
            }

            StringBuilder sqlBuilder = new StringBuilder("SELECT sql FROM sqlite_master WHERE type='table' and tbl_name like @tableName");

            string fieldDataString = "";

            using (SQLiteCommand cmd = new SQLiteCommand(sqlBuilder.ToString(), _photoConnection))
            {
                // Only a leading wildcard is used here, so a match is any table whose name ends
                // with tableName. Only the first row's CREATE statement is read.
                cmd.Parameters.AddWithValue("@tableName", "%" + tableName);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        fieldDataString = !(reader["sql"] is System.DBNull) ? reader["sql"].ToString() : "";
                        break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(fieldDataString))
            {
                // Both sides are lowercased and compared as a substring of the whole CREATE TABLE
                // text. So "date" is found inside a column named "zdatecreated", and also inside
                // the table name itself.
                fieldDataString = fieldDataString.ToLower();
                if (fieldDataString.Contains(fieldName.ToLower()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #region Tools for PhotoDate
        /// <summary>
        /// 将时间戳转换成时间
        /// </summary>
        /// <param name="dateStamp">时间戳</param>
        /// <param name="isKeepUTCTime"></param>
        /// <returns></returns>
        protected DateTime GetDate(decimal dateStamp, bool isKeepUTCTime = false)
        {
            // This value is returned if the conversion throws. An example is when _ipod or its
            // DeviceInfo is null while local time is requested.
            DateTime resultDate = DateTime.Now;
            try
            {
                long timeZoneOffsetFromUTC = isKeepUTCTime ? 0 : _ipod.DeviceInfo.TimeZoneOffsetFromUTC;
                DateTime startDate = new DateTime(2001, 1, 1, 0, 0, 0);
                // The offset is added in seconds. For example, dateStamp 86400 with an offset of
                // 28800 gives 2001-01-02 08:00:00, or 2001-01-02 00:00:00 when isKeepUTCTime is
                // true.
                resultDate = startDate.AddSeconds((double)dateStamp + timeZoneOffsetFromUTC);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Get Photo Date Exception:\r\n StackTrace:{0}\r\nMessage:{1}\r\n DateStemp:{2}", ex.StackTrace, ex.Message, dateStamp));
            }
            return resultDate;
        }
        #endregion

        #region // CopyPhotoDbFromDevice()
        /// <summary>
        /// 将设备中的Photo 数据库拷贝到本地目录
        /// </summary>
        protected void CopyPhotoDbFromDevice()
        {
            LogMessager.WriteInfo("-----------------Start Copy Photo DataBase-------------------");

            // The lookup runs only when no path is set yet, so a path assigned earlier or from
            // outside is kept as is.
            if (string.IsNullOrEmpty(this.PhotoNativeDbPath))
            {
                PhotoUUIDTools tools = PhotoUUIDTools.getInstence();
                DBPathModel model = tools.GetDataBaseObject(_ipod, "PhotoStats");
                if (model != null)
                {
                    this.PhotoNativeDbPath = model.LocalDBPath;

                    // A low-space warning is raised, but the found path is still used. The event
                    // carries message keys rather than display text.
                    if (!tools.IsFreeSpace && PhotoDBErrorMsgEvent != null)
                    {
                        PhotoDBErrorMsgEvent("Export_NoEnough_Space_Txt");
                    }
                }
                else
                {
                    if (PhotoDBErrorMsgEvent != null)
                    {
                        PhotoDBErrorMsgEvent("Load_PhotoDataBase");
                    }
                }
            }
            // The connection string is built even when no path was found, giving an empty Data
            // Source. This means _connStr is never empty after this method runs.
            this._connStr = "Data Source=" + this.PhotoNativeDbPath + ";Version=3;";

            LogMessager.WriteInfo("PhotoStatsData PhotoDataBase Path:" + this.PhotoNativeDbPath);
        }
        #endregion



        /// <summary>
        /// Open Connection
        /// </summary>
        /// <returns></returns>
        protected bool OpenConnection()
        {
            bool isOpen = false;
            try
            {
                lock (this)
                {
                    // The thread id is recorded before the connection string check and before any
                    // open attempt. A call that returns false or throws still leaves an entry that
                    // a matching CloseConnection must remove.
                    ConnectionChildren.Add(System.Threading.Thread.CurrentThread.ManagedThreadId);

                    if (string.IsNullOrEmpty(_connStr))
                    {
                        return false;
                    }

                    if (_photoConnection == null)
                    {
                        // The connection object is created once and reused. Later calls only
                        // reopen it when its state is not Open.
                        _photoConnection = new SQLiteConnection(_connStr);
                    }
                    lock (_photoConnection)
                    {

                        if (_photoConnection.State != ConnectionState.Open)
                        {
                            _photoConnection.Open();
                        }
                        isOpen = true;
                    }
                }
            }
            catch (Exception ex)
            {
                lock (this)
                {
                    // Dropping the reference makes the next OpenConnection build a fresh
                    // connection. The thread id added above stays in the list.
                    _photoConnection = null;
                }
                isOpen = false;

                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}",
                                ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            return isOpen;
        }

        /// <summary>
        /// Close Connection
        /// </summary>
        protected void CloseConnection()
        {
            lock (this)
            {
                ConnectionChildren.Remove(System.Threading.Thread.CurrentThread.ManagedThreadId);
                // The connection is closed only when this was the last registered caller. The
                // object is kept rather than disposed, so OpenConnection can reopen it.
                if (ConnectionChildren.Count <= 0)
                {
                    if (_photoConnection != null)
                    {
                        lock (_photoConnection)
                        {
                            try
                            {
                                // A failed close is only logged. The connection keeps whatever
                                // state it has, and the caller is not told.
                                _photoConnection.Close();
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("Close Photo DataBase Exception:" + ex.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear Connection
        /// </summary>
        protected void CheckSqlConnection()
        {
            if (this._photoConnection != null)
            {
                if (this._photoConnection.State != ConnectionState.Closed)
                {
                    // Clearing the registered callers first forces the following CloseConnection
                    // to close the connection, however many opens are still outstanding.
                    ConnectionChildren.Clear();
                    CloseConnection();
                }
            }
        }
    }
}

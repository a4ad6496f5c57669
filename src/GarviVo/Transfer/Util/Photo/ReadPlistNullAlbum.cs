/*
 * Copies the device's last-synced photo library plist into the session temp folder, reads its
 * "updates" array, and adds a placeholder PhotoAlbum to the caller's list for each named album
 * that lists no asset IDs. CheckLastsyncedPlist copies and parses the file, then passes the array
 * to CheckAlbumIsNull, which builds each entry through CreateNullAlbum. Errors are logged rather
 * than thrown, so the caller's list keeps whatever was added before a failure.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using iTunesAnalyze.LibraryWriteData;
using GarviVo.Parsers.Photo;
using ToolsHelper.SysLog;

#endregion

namespace GarviVo.Transfer.Util.Photo
{
    /// <summary>
    ///   解析PhotoLibrary.plist.lastsynced文件得到每一个相簿的媒体总数,拉取空相簿同步到PC
    /// </summary>
    public class ReadPlistNullAlbum
    {
        #region Fields

        private IPod _ipod;
        /// <summary>
        /// Path of the plist on the device; it is copied to the temp folder and read there.
        /// </summary>
        private string _photoSyncplist = "/Photos/Sync/PhotoLibrary.plist.lastsynced";

        #endregion

        #region Constructors and Destructors

        public ReadPlistNullAlbum(IPod ipod)
        {
            _ipod = ipod;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Changes Albumlist in place. Nothing happens if the device object is null, the plist is
        /// missing on the device, or the session temp folder does not exist.
        /// </summary>
        public void CheckLastsyncedPlist(List<PhotoAlbum> Albumlist)
        {
            if (_ipod != null && _ipod.FileSystem.FileExists(_photoSyncplist))
            {
                var path = "";
                if (Directory.Exists(_ipod.Session.TempFilesPath))
                {
                    path = Path.Combine(_ipod.Session.TempFilesPath, "PhotoLibrary.plist");
                    try
                    {
                        // Removes any copy left from an earlier run before fetching the current
                        // file.
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        _ipod.FileSystem.CopyFileFromDevice(_photoSyncplist, path);
                    }
                    catch (Exception es)
                    {
                        // With the path cleared, the parse step below is skipped, so a failed copy
                        // never falls back to an older local file.
                        path = "";
                        ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", es.StackTrace, es.Message), LogMessager.LogMessageType.ERR);
                    }
                }

                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    try
                    {
                        var root = PListReadWrite.readPlist(path);
                        if (root != null)
                        {
                            // A root of any other type throws here and lands in the catch below,
                            // leaving the list unchanged.
                            var dict = (Dictionary<string, object>) root;
                            if (dict != null && dict.Count > 0 && dict.ContainsKey("updates"))
                            {
                                // The "as" cast gives null when "updates" is not an array, and
                                // CheckAlbumIsNull then adds nothing.
                                var ObjList = dict["updates"] as List<object>;
                                CheckAlbumIsNull(ObjList, Albumlist);
                            }
                        }
                    }
                    catch (Exception es)
                    {
                        ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", es.StackTrace, es.Message), LogMessager.LogMessageType.ERR);
                    }
                }
            }
        }

        /// <summary>
        /// An entry becomes a placeholder when it has an albumName other than "my pictures" and its
        /// assetUUIDs key is missing, null, not an array, or an empty array. Entries without
        /// albumName are ignored, and a name that appears twice is added twice.
        /// </summary>
        private void CheckAlbumIsNull(List<object> ObjList, List<PhotoAlbum> Albumlist)
        {
            if (ObjList != null && ObjList.Count > 0)
            {
                var AlbumName = "";
                // Never changed, so every placeholder album gets key 0.
                var AlbumKey = 0;
                foreach (var item in ObjList)
                {
                    if (item != null)
                    {
                        // Each entry has its own try, so an entry that throws is logged and the
                        // loop goes on with the next one.
                        try
                        {
                            var dictItem = item as Dictionary<string, object>;
                            if (dictItem.ContainsKey("albumName"))
                            {
                                // A null name value becomes "unknown Name", which is then handled
                                // like any other album name.
                                AlbumName = dictItem["albumName"] != null ? dictItem["albumName"].ToString() : "unknown Name";
                                // Compared in lower case, so "My Pictures" and "MY PICTURES" are
                                // both skipped.
                                if (AlbumName.ToLower() != "my pictures")
                                {
                                    if (dictItem.ContainsKey("assetUUIDs"))
                                    {
                                        var assetobj = dictItem["assetUUIDs"];
                                        if (assetobj == null)
                                        {
                                            var nullalbum = CreateNullAlbum(AlbumName, AlbumKey);
                                            Albumlist.Add(nullalbum);
                                        }
                                        else
                                        {
                                            var assetdata = assetobj as List<object>;
                                            // Covers a value that is not an array (the cast gives
                                            // null) as well as an empty array.
                                            if (assetdata == null || assetdata.Count == 0)
                                            {
                                                var nullalbum = CreateNullAlbum(AlbumName, AlbumKey);
                                                Albumlist.Add(nullalbum);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A missing assetUUIDs key counts as an empty album.
                                        var nullalbum = CreateNullAlbum(AlbumName, AlbumKey);
                                        Albumlist.Add(nullalbum);
                                    }
                                }
                            }
                        }
                        catch (Exception es)
                        {
                            LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", es.StackTrace, es.Message), LogMessager.LogMessageType.ERR);
                        }
                    }
                }
            }
        }

        private PhotoAlbum CreateNullAlbum(string AlbumName, int AlbumKey)
        {
            // The new album's Type is always Others, and only the title and key come from the
            // caller.
            var album = new PhotoAlbum {Key = AlbumKey, Type = PhotoAlbumType.Others, Title = AlbumName};
            return album;
        }

        #endregion
    }
}

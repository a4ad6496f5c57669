/*
 * Reconciles a device's iTunesCDB track and playlist database, its SQLite media library and the
 * media files on disk, and finds and removes duplicate tracks and playlists.
 * CheckTrackPlaylistValidity loads both stores and builds trackStatusList and playlistStatusList.
 * GetFixeMedia, GetUnFixeMedia, SearchSimilarTack and the fix and clean methods all read those
 * lists, so the scan must run first. Changes are committed SQLite first, then CDB, inside
 * StartSync/EndSync on a wired device or through an AirSyncRepair object otherwise. Re-adding
 * repaired files is handed to repairMedia, whose events are forwarded to this class's public
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GarviVo.Parsers.iTunesDB;
using GarviVo.ParsesSqlite;
using GarviVo.DatabaseHash;
using ToolsHelper.SysLog;
using GarviVo.Transfer.Util;
using GarviVo.Entity;
namespace GarviVo.RepairCleanMedia
{
    /// <summary>
    /// All operations share state through the fields below. The query methods fill the track and
    /// playlist snapshots, CheckTrackPlaylistValidity turns them into status lists, and the fix,
    /// clean and duplicate methods read those lists. A consumer called before its producer works on
    /// null or stale data.
    /// </summary>
    public class RepairCleanMediaManager
    {
        #region Defines
        /// <summary>
        /// isDamage is true when the device already reports MediaDamage, when no local copy of
        /// iTunesCDB could be made, or when the hash string delivered to a handler differs from the
        /// one read from the file. It is false only after a matching comparison.
        /// </summary>
        public delegate void CDBDamageHandle(bool isDamage);
        /// <summary>
        /// scan sqlite db progress
        /// </summary>
        /// <param name="searchedCount">scaned count</param>
        /// <param name="currentIndex">current scan index</param>
        /// <param name="totalCount">total count</param>
        public delegate void ScanSqliteProgressHandle(int searchedCount, int currentIndex, int totalCount);
        /// <summary>
        /// scan CDB progress
        /// </summary>
        /// <param name="searchedCount"></param>
        /// <param name="currentIndex"></param>
        /// <param name="totalCount"></param>
        public delegate void ScanCDBProgressHandle(int searchedCount, int currentIndex, int totalCount);
        /// <summary>
        /// scan media folder progress
        /// </summary>
        /// <param name="searchedCount"></param>
        /// <param name="currentIndex"></param>
        /// <param name="totalCount"></param>
        public delegate void ScanMediaFolderProgressHandle(int searchedCount, int currentIndex, int totalCount);
        /// <summary>
        /// check track playlist invalid progress handler
        /// </summary>
        /// <param name="MessageID"></param>
        /// <param name="parms"></param>
        public delegate void ProgressMessageHandle(string MessageID, params object[] parms);
        /// <summary>
        /// Media Repair Progress Handler
        /// </summary>
        /// <param name="MessageID"></param>
        /// <param name="parms"></param>
        public delegate void MediaRepairProgressHandle(string MessageID, params object[] parms);
        /// <summary>
        /// MediaRepair Track Create Completed Handle
        /// </summary>
        /// <param name="track"></param>
        /// <param name="repairMapping"></param>
        public delegate void MediaRepairTrackCreateCompletedHandle(Track track, MappingTrackDBID repairMapping);
        /// <summary>
        /// MediaRepair Track FileIsExist Handle
        /// </summary>
        /// <param name="IsExist"></param>
        /// <param name="TrackId"></param>
        public delegate void MediaRepairTrackFileIsExistHandle(bool IsExist, int TrackId);
        /// <summary>
        /// MediaRepair Cancel Repair Handle
        /// </summary>
        public delegate void MediaRepairCancelRepairHandle();

        /// <summary>
        /// TotalItem and SuccessItem come straight from the repair object's completion event; this
        /// class does no counting of its own for them.
        /// </summary>
        public delegate void MediaRepairAllCompleteHandle(int TotalItem, int SuccessItem);

        /// <summary>
        /// Carries no data. Subscribers learn only that a clean or repair pass finished its commit:
        /// either directly when the CDB did not change, or after an AirSync CDB save reports back
        /// through OnSyncFinishedEvent.
        /// </summary>
        public delegate void MediaCleanAllCompleteHandle();

        /// <summary>
        /// Callers pass either a plain message as MessageID with empty params, or null as MessageID
        /// with a message key as the single params element, so handlers have to look in both
        /// places.
        /// </summary>
        public delegate void MediaCleanErrorMessageHandler(string MessageID, params object[] parms); 
        #endregion
        #region Events
        /// <summary>
        /// Raised directly by CheckCDBDamage on its damaged-device and no-copy paths. On the hash
        /// path it is raised later, from whichever one-shot hash handler was subscribed.
        /// </summary>
        public event CDBDamageHandle CDBDamageEvent;

        /// <summary>
        /// Carries the stage messages of the query and clean steps, the repair object's messages
        /// through OnMediaRepairMessageEvent, and refresh errors raised directly by CheckCDBDamage.
        /// </summary>
        public event ProgressMessageHandle ProgressMessageEvent;

        /// <summary>
        /// Raised by the SQLite duplicate searches, by SearchSimilarTack's SQLite pass and by
        /// CheckTrackPlaylistValidity's SQLite pass, each with its own counters starting at zero.
        /// </summary>
        public event ScanSqliteProgressHandle ScanSqliteProgressEvent;

        /// <summary>
        /// Raised by the CDB passes of the duplicate searches, of SearchSimilarTack and of
        /// CheckTrackPlaylistValidity. The validity pass also reports tracks already counted from
        /// SQLite, so its index keeps moving.
        /// </summary>
        public event ScanCDBProgressHandle ScanCDBProgressEvent;

        /// <summary>
        /// Raised only by the file-folder pass of CheckTrackPlaylistValidity, once for each file
        /// that matches no track status.
        /// </summary>
        public event ScanMediaFolderProgressHandle ScanMediaFolderProgressEvent;

        /// <summary>
        /// Carries three kinds of message: the fixed id that FixingInvalidTrack raises after its
        /// deletions, the AddFile sync's messages through OnRepairMessageEvent, and the repair
        /// object's counter messages through OnCounterCompletedEvent.
        /// </summary>
        public event MediaRepairProgressHandle MediaRepairProgressEvent;

        /// <summary>
        /// Forwarded from the repair object started by RepairTrackMapping, each time it reports
        /// that a track has been created.
        /// </summary>
        public event MediaRepairTrackCreateCompletedHandle MediaRepairTrackCreateCompletedEvent;

        /// <summary>
        /// Forwarded from the repair object started by RepairTrackMapping, with its file check
        /// result and the track id.
        /// </summary>
        public event MediaRepairTrackFileIsExistHandle MediaRepairTrackFileIsExistEvent;

        /// <summary>
        /// Forwarded when the repair object started by RepairTrackMapping raises its cancel event.
        /// </summary>
        public event MediaRepairCancelRepairHandle MediaRepairCancelRepairEvent;

        /// <summary>
        /// Raised on two routes: OnRepairAllCompleteEvent for the AirSync AddFile sync that
        /// FixingInvalidTrack starts directly, and OnMediaRepairCompleteEvent for the object that
        /// RepairTrackMapping starts.
        /// </summary>
        public event MediaRepairAllCompleteHandle MediaRepairAllCompleteEvent;

        /// <summary>
        /// Raised by the clean and repair methods when no CDB save is pending, and by
        /// OnSyncFinishedEvent when an AirSync save ends.
        /// </summary>
        public event MediaCleanAllCompleteHandle MediaCleanAllCompleteEvent;

        /// <summary>
        /// Raised by QueryCDBMedia when loading the CDB throws, and by CleanSimilarAndUnfixeTrack
        /// when the device has no track list.
        /// </summary>
        public event MediaCleanErrorMessageHandler MediaCleanErrorMessageEvent; 

        #endregion

        #region Private Members
        /// <summary>
        /// The constructor sets this to a RepairCache folder inside the iTunes folder. Repaired
        /// files are parked here before they are re-added. CheckTrackPlaylistValidity scans the
        /// folder too, so a parked file that neither database points at shows up as an orphan media
        /// file.
        /// </summary>
        protected  string DeviceCacheFolderPath = "";
        /// <summary>
        /// The connected device. Every database, file system and sync call goes through it, and the
        /// constructor reads its version at once, so passing null throws there.
        /// </summary>
        protected IPod iPod;
        /// <summary>
        /// Parser for the SQLite media library, chosen once by OS version in the constructor. It is
        /// opened and closed around each query and each commit rather than held open.
        /// </summary>
        protected MediaSqliteParseAbstract medialibParse;
        /// <summary>
        /// Hex text of bytes read from the local CDB copy, for the scheme chosen in CheckCDBDamage.
        /// Each of the three strings is compared with the string delivered by the matching hasher
        /// event.
        /// </summary>
        protected string Hash58String = "";
        /// <summary>
        /// Filled only when HashAB is not needed and the device's hashing scheme is 2 or more.
        /// </summary>
        protected string Hash72String = "";
        /// <summary>
        /// Filled only when the device needs the HashAB checksum; that test comes before the scheme
        /// number.
        /// </summary>
        protected string HashABString = "";
        /// <summary>
        /// CDB tracks other than ringtones, books and PDF books, filled by QueryCDBMedia. It is set
        /// to null before each load, so null afterwards means the load failed. The removal paths
        /// test it before removing anything from the CDB.
        /// </summary>
        protected List<Track> cdbTracks;
        /// <summary>
        /// User-defined CDB playlists from the last successful QueryCDBMedia. It is not cleared
        /// before a load, so after a failed load it can still hold the previous result.
        /// </summary>
        protected List<Playlist> cdbPlaylists;
        /// <summary>
        /// User-defined SQLite playlists from QuerySqliteMedia. The repair steps read their
        /// TrackItems to find which playlists held a track that was moved.
        /// </summary>
        protected List<PlaylistFromSqlite> sqlitePlaylist;
        /// <summary>
        /// SQLite tracks other than ringtones, books and PDF books. Voice memos and purchased items
        /// are still in it; the scanning loops filter those.
        /// </summary>
        protected List<TrackFromSqlite> sqliteTracks;
        /// <summary>
        /// One entry per SQLite playlist, plus one per CDB playlist whose id no SQLite playlist
        /// shares. Rebuilt on each CheckTrackPlaylistValidity.
        /// </summary>
        protected List<PlaylistStatus> playlistStatusList;
        /// <summary>
        /// One status per scanned track or orphan file, rebuilt on each CheckTrackPlaylistValidity.
        /// The NeedFixes and Fixes flags split it into repairable and unrepairable sets.
        /// </summary>
        protected List<TrackStatus> trackStatusList;
        /// <summary>
        /// Keyed by a SQLite playlist and valued with the other non-master playlists of the same
        /// name. The relation is symmetric, so every member of a name group becomes a key; the
        /// clean step removes the extra keys as it goes.
        /// </summary>
        private Dictionary<object, Array> SimilarPlaylistSqliteMedia = new Dictionary<object, Array>();
        /// <summary>
        /// Same shape for SQLite tracks that share title, album, artist, media kind and length.
        /// After CleanSimilarTrackInSqlite, one key per group remains.
        /// </summary>
        private Dictionary<object, Array> SimilarTrackSqliteMedia = new Dictionary<object, Array>();
        /// <summary>
        /// Same shape for CDB playlists grouped by name.
        /// </summary>
        private Dictionary<object, Array> SimilarPlaylistCDBMedia=new Dictionary<object,Array>();
        /// <summary>
        /// Same shape for CDB tracks grouped by title, album, artist and media type. Unlike the
        /// SQLite grouping, length is not compared.
        /// </summary>
        private Dictionary<object, Array> SimilarTrackCDBMedia=new Dictionary<object,Array>();
        /// <summary>
        /// Flat result of SearchSimilarTack: the first track of each group followed by its matches,
        /// with no marker between groups. Callers pick which entries to pass to
        /// CleanSimilarAndUnfixeTrack.
        /// </summary>
        private List<SimilarTrack> _similarTrackList = new List<SimilarTrack>();
        /// <summary>
        /// Exposes the list itself, so a caller that edits it changes what this instance holds.
        /// SearchSimilarTack clears it in place rather than replacing it.
        /// </summary>
        public List<SimilarTrack> SimilarTrackList
        {
            get { return _similarTrackList; }
            set { _similarTrackList = value; }
        }
        /// <summary>
        /// The current repair or sync object; each commit replaces it. The finish handlers
        /// unsubscribe from whatever object the field holds when they run, so the field must not be
        /// reassigned while a sync that subscribed a handler is still running.
        /// </summary>
        protected AbstractRepareMeida repairMedia;
        /// <summary>
        /// Tracks whose files were parked in the cache, filled by the two fixing methods.
        /// RepairTrackMapping does nothing while this is null or empty.
        /// </summary>
        private List<MappingTrackDBID> cacheTackMappingList;
        /// <summary>
        /// Playlists removed or found missing during fixing, with their old id, name and track ids.
        /// When a new playlist was created, its id is stored too. Handed to the repair object
        /// together with the track mappings.
        /// </summary>
        private List<MappingPlaylistDBID> cachePlaylistMappingList;
        /// <summary>
        /// Records which of the three hash checks CheckCDBDamage set up.
        /// </summary>
        protected CheckHashType HashType; 
        #endregion

        /// <summary>
        /// Chooses the SQLite parser from the start of the OS version string and sets the cache
        /// folder path. No database is opened here.
        /// </summary>
        public RepairCleanMediaManager(IPod ipod)
        {
            iPod = ipod;

            // The version tests are string prefix matches. "4.3" picks MediaSqliteParse, "7.1" the
            // iOS 7 parser, and "8.4" or "9.0" the iOS 8 parser. Anything else falls to
            // MediaLibraryParse, including "5.1", "6.0" and "10.2", since "10.2" starts with "1".
            if (iPod.DeviceInfo.Version.StartsWith("4"))
            {
                medialibParse = new MediaSqliteParse(iPod);
            }
            else if (iPod.DeviceInfo.Version.StartsWith("7"))
            {
                medialibParse = new MediaLibraryParse_IOS7(iPod);
            }
            else if (iPod.DeviceInfo.Version.StartsWith("8") || iPod.DeviceInfo.Version.StartsWith("9"))
            {
                medialibParse = new MediaLibraryParse_iOS8(iPod);
            }
            else
            {
                medialibParse = new MediaLibraryParse(iPod);
            }

            // Joined with Path.Combine, so the separator follows the host platform, whereas the
            // device's own CombinePath is used for the CDB path elsewhere.
            DeviceCacheFolderPath = Path.Combine(iPod.FileSystem.ITunesFolderPath, "RepairCache");
        }

        /// <summary>
        /// query ipod cdb media
        /// </summary>
        public void QueryCDBMedia()
        {
            // parms is passed as null, so handlers receive a null params array rather than an
            // empty one.
            OnProgressMessageEvent("正在获取CDB数据", null);

            // Cleared before loading so a failed load leaves it null. SearchSimilarTrackInCDB and
            // the removal paths read null as "no CDB".
            cdbTracks = null;

            try
            {
                // Reloads the device database before filtering, so each call reflects the device
                // as it is now, including changes saved by an earlier clean.
                iPod.RefreshMusic();

                // Only user-defined playlists are kept, so built-in playlists never become
                // duplicate candidates or status entries.
                cdbPlaylists = iPod.Playlists.BindingList.FindAll(p =>
                {
                    return p.IsUserDefinedPlaylist;
                });

                // Ringtones, books and PDF books are excluded here; voice memos stay and are
                // dropped later by the scanning loops.
                cdbTracks = iPod.Tracks.FindAll(t => { return t.MediaType != MediaType.Ringtone && t.MediaType != MediaType.Books && t.MediaType != MediaType.PDFBooks; });
            }
            catch (Exceptions.InvalidIPodDriveException ex)
            {
                // MessageID is null, and the message key travels as the single params element.
                if (MediaCleanErrorMessageEvent != null)
                {
                    MediaCleanErrorMessageEvent(null, "MSG_COM_Device_Database_Not_Exist");
                }

                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.ERROR);
            }
            catch (Exception ex)
            {
                // Here the text is MessageID and params is empty. The exception is only logged,
                // not rethrown, so the caller carries on with cdbTracks still null.
                if (MediaCleanErrorMessageEvent != null)
                {
                    MediaCleanErrorMessageEvent("MediaClean Failed.");
                }

                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.ERROR);
            }
        }
        /// <summary>
        /// check cdb has damage?
        /// </summary>
        public void CheckCDBDamage()
        {
            // A failed refresh is reported and logged, but the method goes on, so the MediaDamage
            // flag below is read from whatever state the refresh left.
            try
            {
                iPod.RefreshMusic();
            }
            catch (Exceptions.InvalidIPodDriveException ex)
            {
                if (ProgressMessageEvent != null)
                {
                    ProgressMessageEvent(null, "MSG_COM_Device_Database_Not_Exist");
                }

                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.ERROR);
            }
            catch (Exception ex)
            {
                if (ProgressMessageEvent != null)
                {
                    ProgressMessageEvent("MediaClean Failed.");
                }

                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.ERROR);
            }

            // A device that already reports damage is answered with true at once, and no hash is
            // read or compared.
            if (iPod.MediaDamage)
            {
                if (CDBDamageEvent != null)
                {
                    CDBDamageEvent(true);
                }
            }
            else
            {
                // Gets a local copy of iTunesCDB or an empty string. Empty means no copy was
                // possible, which includes every device that does not parse its databases locally;
                // that case is reported as damage.
                string iTunesCDBName = GetParseFileName();


                if (!string.IsNullOrEmpty(iTunesCDBName))
                {
                    byte[] datas = null;

                    // The local copy is opened to read the stored hash bytes before the save below
                    // runs.
                    FileStream cdbStream = new FileStream(iTunesCDBName, FileMode.Open);

                    // Scheme order: the HashAB check wins whenever the device needs it; otherwise
                    // a hashing scheme of 2 or more selects the second branch, and anything lower
                    // the third. Each branch reads a different byte range, counted from the start
                    // of the file.
                    if (iPod.DeviceInfo.NeedHashABChkSum)
                    {
                        // Reads 57 bytes from offset 171. Their hex text is what the HashAB
                        // event's string is compared with.
                        cdbStream.Seek(171, SeekOrigin.Begin);
                        datas = new byte[57];

                        cdbStream.Read(datas, 0, 57);

                        HashABString = Parsers.Helpers.byteToHexStr(datas);
                        HashType = CheckHashType.HASHAB;

                        // The one-shot handler is subscribed before the save below, so a hash
                        // event raised during that save reaches it.
                        DatabaseHasher.GetHashABEvent += new DatabaseHasher.GetHashABHandle(OnGetHashABEvent);
                    }
                    else if (iPod.ITunesDB.HashingScheme >= 2)
                    {
                        // Reads 46 bytes from offset 114 for comparison with the HASH72 event's
                        // string.
                        cdbStream.Seek(114, SeekOrigin.Begin);
                        datas = new byte[46];
                        cdbStream.Read(datas, 0, 46);
                        Hash72String = Parsers.Helpers.byteToHexStr(datas);

                        HashType = CheckHashType.HASH72;

                        DatabaseHasher.GetHash72Event += new DatabaseHasher.GetHash72Handle(OnGetHash72Event);
                    }
                    else
                    {
                        // Reads 20 bytes from offset 88 for comparison with the HASH58 event's
                        // string.
                        cdbStream.Seek(88, SeekOrigin.Begin);
                        datas = new byte[20];
                        cdbStream.Read(datas, 0, 20);
                        Hash58String = Parsers.Helpers.byteToHexStr(datas);

                        HashType = CheckHashType.HASH58;
                        DatabaseHasher.GetHash58Event += new DatabaseHasher.GetHash58Handle(OnGetHash58Event);
                    }

                    // For these three branches the verdict is not produced in this method. It
                    // arrives when the subscribed handler is invoked with the hasher's string.
                    iPod._musicDatabase.Save();
                }
                else 
                {
                    // No local copy was available, so damage is reported without any comparison.
                    if (CDBDamageEvent != null)
                    {
                        CDBDamageEvent(true);
                    }
                }
            }
        }

        /// <summary>
        /// One-shot handler. It first removes itself: -= with a new delegate for the same instance
        /// and method removes the existing subscription. It then reports damage unless the two
        /// strings are equal; == on strings is an ordinal, case-sensitive comparison.
        /// </summary>
        private void OnGetHashABEvent(string hashString)
        {
            DatabaseHasher.GetHashABEvent -= new DatabaseHasher.GetHashABHandle(OnGetHashABEvent);

            bool cdbDamage = false;

            if (HashABString == hashString)
            {
                cdbDamage = false;
            }
            else
            {
                cdbDamage = true;
            }

            if (CDBDamageEvent != null)
            {
                CDBDamageEvent(cdbDamage);
            }
        }

        /// <summary>
        /// Same one-shot pattern as OnGetHashABEvent, compared against Hash72String.
        /// </summary>
        private void OnGetHash72Event(string hashString)
        {
            DatabaseHasher.GetHash72Event -= new DatabaseHasher.GetHash72Handle(OnGetHash72Event);

            bool cdbDamage = false;

            if (Hash72String == hashString)
            {
                cdbDamage = false;
            }
            else
            {
                cdbDamage = true;
            }

            if (CDBDamageEvent != null)
            {
                CDBDamageEvent(cdbDamage);
            }
        }

        /// <summary>
        /// Same one-shot pattern as OnGetHashABEvent, compared against Hash58String.
        /// </summary>
        private void OnGetHash58Event(string hashString)
        {
            DatabaseHasher.GetHash58Event -= new DatabaseHasher.GetHash58Handle(OnGetHash58Event);

            bool cdbDamage = false;

            if (Hash58String == hashString)
            {
                cdbDamage = false;
            }
            else
            {
                cdbDamage = true;
            }

            if (CDBDamageEvent != null)
            {
                CDBDamageEvent(cdbDamage);
            }
        }

        /// <summary>
        /// Copies the device's iTunesCDB to a temp file and returns its path. It returns an empty
        /// string when the device does not parse locally or the host lacks room; callers treat
        /// empty as "no copy".
        /// </summary>
        protected string GetParseFileName()
        {
            string devicePath = iPod.FileSystem.CombinePath(iPod.FileSystem.ITunesFolderPath, "iTunesCDB");

            if (iPod.FileSystem.ParseDbFilesLocally)
            {
                // Path.GetTempFileName creates an empty file in the system temp folder. Only its
                // unique name is reused here, joined to the session's temp folder.
                string tempPath = Path.Combine(iPod.Session.TempFilesPath, new FileInfo(Path.GetTempFileName()).Name);

                // Free space is measured on the drive that holds the session temp folder, which is
                // where the copy goes.
                DriveInfo dinfo = new DriveInfo(new DirectoryInfo(tempPath).Root.ToString());

                long freeSpace = dinfo.AvailableFreeSpace;

                long itunesCDBLength = iPod.FileSystem.GetFileLength(devicePath);

                // Requires more than 4 * 1024 * 10 = 40,960 bytes to remain after the copy. With
                // 100,000 bytes free and a 70,000-byte CDB the margin is 30,000, so an empty
                // string is returned.
                if ((freeSpace - itunesCDBLength) > 4 * 1024 * 10)
                {
                    // Up to three copy attempts. Each first removes any leftover file from the
                    // previous attempt, and a copy whose size equals the device file's length ends
                    // the loop early.
                    for (int i = 3; i > 0; i--)
                    {
                        // Delete failures are ignored; the copy call that follows either
                        // overwrites the file or fails.
                        if (File.Exists(tempPath))
                        {
                            try
                            {
                                File.Delete(tempPath);
                            }
                            catch (Exception)
                            {
                            }
                        }

                        iPod.FileSystem.CopyFileFromDevice(devicePath, tempPath);

                        if (File.Exists(tempPath) && new FileInfo(tempPath).Length == itunesCDBLength)
                        {
                            break;
                        }
                    }

                    // The path is returned after the loop whatever the last attempt produced; the
                    // length check only decides whether to retry.
                    return tempPath;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// query ipod sqlite media
        /// </summary>
        public void QuerySqliteMedia()
        {
            // Exceptions from opening or querying are not caught here. CheckTrackPlaylistValidity
            // catches them and returns false, while the SQLite duplicate searches let them
            // propagate.
            OnProgressMessageEvent("正在获取Sqlite数据", null);

            // Reset before the query, so a failed query leaves it null.
            sqliteTracks = null;

            medialibParse.OpenDB();
            medialibParse.QueryMediaLibrary();

            sqlitePlaylist = medialibParse.PlaylistList.FindAll(p =>
            {
                return p.IsUserDefinedPlaylist;
            });

            // Filters on the SQLite Mediakind field, which is compared with the same MediaType
            // values as the CDB track's MediaType.
            sqliteTracks = medialibParse.TrackList.FindAll(t => { return t.Mediakind != MediaType.Ringtone && t.Mediakind != MediaType.Books && t.Mediakind != MediaType.PDFBooks; });

            // The database is closed after reading; later steps reopen it before deleting or
            // saving.
            medialibParse.CloseDB();
        }
        /// <summary>
        /// search similar playlist in cdb
        /// </summary>
        private void SearchSimilarPalylistInCDB()
        {
            // Loads the CDB only if no playlist snapshot exists yet. If the load fails,
            // cdbPlaylists stays null and the search is skipped.
            if (cdbPlaylists == null)
            {
                QueryCDBMedia();
            }

            if (cdbPlaylists != null)
            {
                int TotalPlaylistCount = cdbPlaylists.Count;

                int SimilarPlaylistCount = 0;

                int CalculateCount = 0;

                foreach (var sp in cdbPlaylists)
                {
                    CalculateCount += 1;
                    // Matches are found by a full scan for each playlist, so n playlists cost n
                    // squared name comparisons. Master playlists are never listed as matches.
                    var similarPlaylists = cdbPlaylists.Where(p => p.Name == sp.Name && p.Id != sp.Id&&!p.IsMaster);

                    if (similarPlaylists != null && similarPlaylists.Count() > 0)
                    {
                        // Example: playlists 1, 2 and 3 all named "Mix" give keys 1→[2,3], 2→[1,3]
                        // and 3→[1,2]; CleanSimilarPlaylistInCDB then keeps 1 and drops the
                        // others. Dictionary.Add throws on a key already present, so these keys
                        // must not already be in the dictionary.
                        SimilarPlaylistCDBMedia.Add(sp, similarPlaylists.ToArray());

                        SimilarPlaylistCount += 1;

                        // Progress is reported only when a group is found, so currentIndex jumps
                        // between reports and a scan that finds nothing reports nothing.
                        OnScanCDBProgressEvent(SimilarPlaylistCount, CalculateCount, TotalPlaylistCount);
                    }
                }
            }
        }

        /// <summary>
        /// search similar track in cdb
        /// </summary>
        private void SearchSimilarTrackInCDB()
        {
            // Loads the CDB only when no track snapshot exists. A failed load leaves cdbTracks
            // null, and the search does nothing.
            if (cdbTracks == null)
            {
                QueryCDBMedia();
            }

            if (cdbTracks != null)
            {
                int TotalTrackCount = cdbTracks.Count;

                int SimilarTrackCount = 0;

                int CalculateCount = 0;

                foreach (var st in cdbTracks)
                {
                    CalculateCount += 1;
                    // Tracks match on title, album, artist and media type with a different DBId;
                    // length and file path are not compared here.
                    var similarTracks = cdbTracks.Where(t => t.Title == st.Title && t.Album == st.Album && t.Artist == st.Artist && t.MediaType == st.MediaType && t.DBId != st.DBId);

                    if (similarTracks != null && similarTracks.Count() > 0)
                    {
                        // As with playlists, every member of a group becomes its own key listing
                        // the others.
                        SimilarTrackCDBMedia.Add(st, similarTracks.ToArray());

                        SimilarTrackCount += 1;

                        OnScanCDBProgressEvent(SimilarTrackCount, CalculateCount, TotalTrackCount);
                    }
                }
            }
        }
        /// <summary>
        /// clean similar media in cdb
        /// </summary>
        private void CleanCDB()
        {
            // Playlists are cleaned before tracks. Both steps work only from the CDB dictionaries
            // that the search methods filled, so those searches must have run first.
            OnProgressMessageEvent("正在清除CDB中的冗余Playlist", null);

            CleanSimilarPlaylistInCDB();

            OnProgressMessageEvent("正在清除CDB中的冗余Track", null);

            CleanSimilarTrackInCDB();


            // AirSync devices commit through AirSyncRepair and report completion later through
            // OnSyncFinishedEvent. Wired devices save synchronously between StartSync and EndSync
            // and send only a progress message.
            if (iPod.DeviceInfo.IsAirSync)
            {
                repairMedia = new AirSyncRepair(iPod, SyncCtrType.Other);
                // Subscribed before StartSync, so a finish signal raised once the sync starts
                // reaches the handler.
                repairMedia.SyncFinishedEvent += new AirSyncRepair.SyncFinishedHandler(OnSyncFinishedEvent);
                repairMedia.StartSync();
            }
            else
            {
                // SaveChanges sits between StartSync and EndSync; every wired CDB commit in this
                // class uses the same bracket.
                iPod.StartSync();
                iPod.SaveChanges();
                iPod.EndSync();

                OnProgressMessageEvent("CDB中的冗余数据清理完成", null);
            }
        }

        /// <summary>
        /// Shared finish handler for AirSync cleans: it unsubscribes from the current repairMedia,
        /// waits, then raises MediaCleanAllCompleteEvent. Because it unsubscribes through the
        /// field, the field must still hold the object it was attached to.
        /// </summary>
        private void OnSyncFinishedEvent()
        {
            if (iPod.DeviceInfo.IsAirSync && repairMedia != null)
            {
                repairMedia.SyncFinishedEvent -= new AirSyncRepair.SyncFinishedHandler(OnSyncFinishedEvent);
            }

            // A fixed 200 ms pause before announcing completion; it blocks whichever thread raised
            // the finish signal.
            System.Threading.Thread.Sleep(200);

            if (MediaCleanAllCompleteEvent != null)
            {
                MediaCleanAllCompleteEvent();
            }

        }
        /// <summary>
        /// clean similar playlist in cdb
        /// </summary>
        private void CleanSimilarPlaylistInCDB()
        {
            // Merges each name group into the playlist used as its key, then removes the other
            // playlists of the group from the device.
            if (SimilarPlaylistCDBMedia != null && SimilarPlaylistCDBMedia.Count() > 0)
            {
                // Iterates a snapshot of the keys because entries are removed inside the loop;
                // removing while enumerating Keys directly would throw.
                foreach (var key in SimilarPlaylistCDBMedia.Keys.ToArray())
                {
                    if (SimilarPlaylistCDBMedia.ContainsKey(key))//Make the next while deleted will not appear problem
                    {
                        // The key is the playlist that survives, and only tracks it lacks are
                        // appended from each duplicate. With kept [a,b] and duplicate [b,c], the
                        // kept playlist becomes [a,b,c].
                        var keptTracks = ((Playlist)key).Tracks;

                        var currentPlaylist = SimilarPlaylistCDBMedia[key];

                        if (currentPlaylist != null && currentPlaylist.Length > 0)
                        {
                            foreach (Playlist playlistItem in currentPlaylist)
                            {
                                var itemTrack = playlistItem.Tracks;

                                if (itemTrack != null && itemTrack.Count() > 0)
                                {
                                    // Except uses default equality and yields each missing track
                                    // once, even if the duplicate lists it twice.
                                    foreach (var t in itemTrack.Except(keptTracks))
                                    {
                                        ((Playlist)key).AddTrack(t);
                                    }
                                }

                                // Dropping the duplicate's own key stops the outer loop from later
                                // treating it as a survivor and deleting the playlist just kept.
                                if (SimilarPlaylistCDBMedia.ContainsKey(playlistItem))
                                {
                                    SimilarPlaylistCDBMedia.Remove(playlistItem);
                                }

                                // false is passed as the second argument here, as in every
                                // playlist removal in this class.
                                iPod.Playlists.Remove(playlistItem, false);
                            }
                        }
                    }
                }
            } 
        }
        /// <summary>
        /// clean similar track in cdb
        /// </summary>
        private void CleanSimilarTrackInCDB()
        {
            if (SimilarTrackCDBMedia != null && SimilarTrackCDBMedia.Count() > 0)
            {
                // For group A, B, C, the first key reached, say A, deletes B and C from the device
                // and removes their keys, so only A remains. Duplicates are deleted outright;
                // nothing is merged into the survivor.
                foreach (var key in SimilarTrackCDBMedia.Keys.ToArray())
                {
                    if (SimilarTrackCDBMedia.ContainsKey(key))//Make the next while deleted will not appear problem
                    {
                        var currentTrack = SimilarTrackCDBMedia[key];

                        if (currentTrack != null && currentTrack.Length > 0)
                        {
                            foreach (var track in currentTrack)
                            {
                                if (SimilarTrackCDBMedia.ContainsKey(track))
                                {
                                    SimilarTrackCDBMedia.Remove(track);
                                }

                                iPod.Tracks.Remove((Track)track);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// search similar playlist in sqlite
        /// </summary>
        private void SearchSimilarPalylistInSqlite()
        {
            // Unlike the CDB search, a failed SQLite query throws out of this method instead of
            // leaving the list null.
            if (sqlitePlaylist == null)
            {
                QuerySqliteMedia();
            }

            if (sqlitePlaylist != null)
            {
                int TotalPlaylistCount = sqlitePlaylist.Count;

                int SimilarPlaylistCount = 0;

                int CalculateCount = 0;

                foreach (var sp in sqlitePlaylist)
                {
                    CalculateCount += 1;
                    // Same name rule as the CDB search, with SQLite DBID in place of the CDB Id.
                    var similarPlaylists = sqlitePlaylist.Where(p => p.Name == sp.Name && p.DBID != sp.DBID&&!p.IsMaster);

                    if (similarPlaylists != null && similarPlaylists.Count() > 0)
                    {
                        SimilarPlaylistSqliteMedia.Add(sp, similarPlaylists.ToArray());
                        SimilarPlaylistCount += 1;

                        OnScanSqliteProgressEvent(SimilarPlaylistCount, CalculateCount, TotalPlaylistCount);
                    }
                }
            }
        }
        /// <summary>
        /// search similar track in sqlite
        /// </summary>
        private void SearchSimilarTrackInSqlite()
        {
            if (sqliteTracks == null)
            {
                QuerySqliteMedia();
            }

            if (sqliteTracks != null)
            {
                int TotalTrackCount = sqliteTracks.Count;

                int SimilarTrackCount = 0;

                int CalculateCount = 0;

                foreach (var st in sqliteTracks)
                {
                    CalculateCount += 1;

                    // Adds TrackLength to the CDB criteria, so two copies of a song with different
                    // lengths are not grouped here.
                    var similarTracks = sqliteTracks.Where(t => t.Title == st.Title && t.Album == st.Album && t.Artist == st.Artist && t.Mediakind == st.Mediakind && t.TrackLength == st.TrackLength && t.DBID != st.DBID);

                    if (similarTracks != null && similarTracks.Count() > 0)
                    {
                        SimilarTrackSqliteMedia.Add(st, similarTracks.ToArray());

                        SimilarTrackCount += 1;

                        OnScanSqliteProgressEvent(SimilarTrackCount, CalculateCount, TotalTrackCount);
                    }
                }
            }
        }
        /// <summary>
        /// clean similar media in sqlite
        /// </summary>
        private void CleanSqlite()
        {
            // Opens the database once for both clean steps; Save follows on either branch below,
            // and no CloseDB call is made here.
            medialibParse.OpenDB();

            OnProgressMessageEvent("正在清除Sqlite中的冗余Playlist", null);

            CleanSimilarPlaylistInSqlite();

            OnProgressMessageEvent("正在清除Sqlite中的冗余Track", null);

            CleanSimilarTrackInSqlite();

            // On AirSync the SQLite save happens before the sync object starts; on a wired device
            // it happens inside the StartSync/EndSync bracket.
            if (iPod.DeviceInfo.IsAirSync)
            {
                medialibParse.Save();

                repairMedia = new AirSyncRepair(iPod, SyncCtrType.Refresh);
                repairMedia.SyncFinishedEvent += new AirSyncRepair.SyncFinishedHandler(OnSyncFinishedEvent);
                repairMedia.StartSync();
            }
            else
            {
                iPod.StartSync();
                medialibParse.Save();
                iPod.EndSync();

                // The wired branch reports only a progress message; MediaCleanAllCompleteEvent is
                // not raised on this path.
                OnProgressMessageEvent("CDB中的冗余数据清理完成", null);
            }

        }

        /// <summary>
        /// Merges each name group's track ids into its first key, removes the other keys, and hands
        /// the dictionary to the parser after each group.
        /// </summary>
        private void CleanSimilarPlaylistInSqlite()
        {
            if (SimilarPlaylistSqliteMedia != null && SimilarPlaylistSqliteMedia.Count() > 0)
            {
                //For the next while delete will not appear problem
                foreach (var key in SimilarPlaylistSqliteMedia.Keys.ToArray())
                {
                    if (SimilarPlaylistSqliteMedia.ContainsKey(key))
                    {
                        // TrackItems holds track ids. This local list is extended in place and
                        // later replaced on the playlist by a distinct copy.
                        var trackItems = ((PlaylistFromSqlite)key).TrackItems;

                        var currentPlaylist = SimilarPlaylistSqliteMedia[key];

                        if (currentPlaylist != null && currentPlaylist.Length > 0)
                        {
                            foreach (PlaylistFromSqlite playlistItem in currentPlaylist)
                            {
                                var itemTrack = playlistItem.TrackItems;

                                if (itemTrack != null && itemTrack.Count > 0)
                                {
                                    // Except yields the duplicate's ids that the kept list lacks,
                                    // each once: kept [10,11] and duplicate [11,12,12] add only
                                    // [12].
                                    var differenceTracks = itemTrack.Except(trackItems);

                                    if (differenceTracks != null && differenceTracks.Count() > 0)
                                    {
                                        trackItems.AddRange(differenceTracks);
                                    }
                                }

                                if (SimilarPlaylistSqliteMedia.ContainsKey(playlistItem))
                                {
                                    SimilarPlaylistSqliteMedia.Remove(playlistItem);
                                }
                            }

                        }

                        //去除重复的Item
                        trackItems = trackItems.Distinct().ToList();

                        ((PlaylistFromSqlite)key).TrackItems = trackItems;

                        // Called once for each surviving key with the whole dictionary as it
                        // stands at that moment, so survivors processed earlier are passed again
                        // on later calls.
                        medialibParse.CleanPlaylist(SimilarPlaylistSqliteMedia);
                    }
                    
                }
            } 
        }

        /// <summary>
        /// Reduces each SQLite track group to one key whose value lists the duplicates, then passes
        /// the result to the parser in a single call.
        /// </summary>
        private void CleanSimilarTrackInSqlite()
        {
            if (SimilarTrackSqliteMedia != null && SimilarTrackSqliteMedia.Count() > 0)
            {
                foreach (var key in SimilarTrackSqliteMedia.Keys.ToArray())
                {
                    if (SimilarTrackSqliteMedia.ContainsKey(key))
                    {
                        var currentTrack = SimilarTrackSqliteMedia[key];

                        if (currentTrack != null && currentTrack.Length > 0)
                        {
                            foreach (var track in currentTrack)
                            {
                                // Removing each duplicate's key leaves one entry per group; for A,
                                // B, C only A→[B,C] reaches CleanTrack.
                                if (SimilarTrackSqliteMedia.ContainsKey(track))
                                {
                                    SimilarTrackSqliteMedia.Remove(track);
                                }
                            }
                        }
                    }
                }

                // Called once after all groups are reduced, unlike the playlist step, which calls
                // its parser once per group.
                medialibParse.CleanTrack(SimilarTrackSqliteMedia);
            }
        }

        /// <summary>
        /// search similar track
        /// </summary>
        public void SearchSimilarTack()
        {
            // Collects ids that may not start or join a group: ids of unrepairable entries first,
            // then every id placed in a group as the scan goes.
            List<long> SimilarMediaPids = new List<long>();

            // The public list is cleared in place, so a caller holding the same reference sees it
            // emptied.
            if (SimilarTrackList.Count > 0)
            {
                SimilarTrackList.Clear();
            }

            // Runs the full validity scan first, which reloads both databases and rebuilds the
            // status lists. If SQLite cannot be read, the search ends with the list empty.
            if (!CheckTrackPlaylistValidity())
            {
                return;
            }

            // Ids of unrepairable tracks are marked in advance so they are never grouped. Orphan
            // files are left out, since their ItemPid is always 0.
            List<TrackStatus> unFixeList = GetUnFixeMedia();

            if (unFixeList != null && unFixeList.Count > 0)
            {
                foreach (TrackStatus unfixedTrack in unFixeList)
                {
                    if (unfixedTrack.ObjectType != MediaObjectTypeEnum.MediaFileObject)
                    {
                        SimilarMediaPids.Add(unfixedTrack.ItemPid);
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("UnFixe Track List Is Null.");
            }

            if (cdbTracks != null)
            {
                int TotalTrackCount = cdbTracks.Count;

                int SimilarTrackCount = 0;

                int CalculateCount = 0;

                SimilarTrack cacheTrackItem = null;

                foreach (var st in cdbTracks)
                {
                    // Voice memos are dropped here, on top of the types QueryCDBMedia already
                    // removed.
                    if (st.MediaType != MediaType.Ringtone && st.MediaType != MediaType.VoiceMemo && st.MediaType != MediaType.PDFBooks && st.MediaType != MediaType.Books)
                    {
                        CalculateCount += 1;

                        // A track already grouped, or marked unrepairable, is skipped as a group
                        // head.
                        if (!SimilarMediaPids.Contains(st.DBId))
                        {
                            SimilarMediaPids.Add(st.DBId);

                            // Matches need a different file path and DBId but the same title,
                            // album, artist and media type. Two entries for the same song by the
                            // same artist on the same album, stored at different paths, form a
                            // group.
                            var similarTracks = cdbTracks.Where(t=>t.FilePath!=st.FilePath&& t.Title == st.Title && t.Album == st.Album && t.Artist == st.Artist && t.MediaType == st.MediaType && t.DBId != st.DBId);

                            // The head is listed first, then each match not already recorded. The
                            // head's id was added above, so it is not listed twice.
                            if (similarTracks != null && similarTracks.Count() > 0)
                            {
                                cacheTrackItem = new SimilarTrack();
                                cacheTrackItem.ItemPid = st.DBId;
                                cacheTrackItem.IsCDBTrack = true;
                                cacheTrackItem.MediaObject = st;

                                SimilarTrackList.Add(cacheTrackItem);

                                foreach (var sItem in similarTracks)
                                {
                                    if (!SimilarMediaPids.Contains(sItem.DBId))
                                    {
                                        SimilarMediaPids.Add(sItem.DBId);
                                        SimilarMediaPids.Add(st.DBId);
                                        cacheTrackItem = new SimilarTrack();
                                        cacheTrackItem.ItemPid = sItem.DBId;
                                        cacheTrackItem.IsCDBTrack = true;
                                        cacheTrackItem.MediaObject = sItem;

                                        SimilarTrackList.Add(cacheTrackItem);
                                    }
                                }

                                // SimilarTrackCount counts groups, not tracks.
                                SimilarTrackCount += 1;

                                OnScanCDBProgressEvent(SimilarTrackCount, CalculateCount, TotalTrackCount);
                            }
                        }
                    }
                }
            }

            // The SQLite pass uses the same SimilarMediaPids as the CDB pass, so a SQLite row
            // whose Syncdbid names a CDB track already grouped is skipped.
            if (sqliteTracks != null)
            {
                int TotalTrackCount = sqliteTracks.Count;

                int SimilarTrackCount = 0;

                int CalculateCount = 0;

                SimilarTrack cacheTrackItem = null;

                foreach (var st in sqliteTracks)
                {
                    if (st.Mediakind != MediaType.Ringtone && st.Mediakind != MediaType.VoiceMemo && st.Mediakind != MediaType.PDFBooks && st.Mediakind != MediaType.Books)
                    {
                        CalculateCount += 1;

                        // A Syncdbid of 0 means the SQLite row has no CDB counterpart, so its own
                        // DBID is used as the skip key. Rows whose key was already seen in the
                        // CDB pass or in an earlier group are skipped.
                        if (st.Syncdbid != 0)
                        {
                            if (SimilarMediaPids.Contains(st.Syncdbid))
                            {
                                continue; 
                            }
                            else
                            {
                                SimilarMediaPids.Add(st.Syncdbid);
                            }
                        }
                        else 
                        {
                            if (SimilarMediaPids.Contains(st.DBID))
                            {
                                continue;
                            }
                            SimilarMediaPids.Add(st.DBID); 
                        }

                        // Matches are collected by scanning the whole list for each head, so n
                        // tracks cost n squared comparisons.
                        List<TrackFromSqlite> similarTracks = new List<TrackFromSqlite>();

                        foreach (var sItem in sqliteTracks)
                        {
                            // If either track is purchased, title, album and artist decide the
                            // match and the file path and media kind are ignored.
                            if (st.IsPurchased || sItem.IsPurchased)
                            {
                                if (sItem.Title == st.Title && sItem.Album == st.Album && sItem.Artist == st.Artist && sItem.DBID != st.DBID)
                                {
                                    similarTracks.Add(sItem);
                                }
                            }
                            else
                            {
                                if (sItem.FilePath != st.FilePath && sItem.Title == st.Title && sItem.Album == st.Album && sItem.Artist == st.Artist && sItem.Mediakind == st.Mediakind && sItem.DBID != st.DBID)
                                {
                                    similarTracks.Add(sItem);
                                }
                            }
                        }

                        // Once at least one match exists, the head and then every match are
                        // appended.
                        if (similarTracks != null && similarTracks.Count() > 0)
                        {
                            // A purchased head on a device whose version does not start with "7"
                            // is wrapped in a new Track flagged IsCDBTrack. When no CDB entry has
                            // its id, that wrapper takes CleanSimilarAndUnfixeTrack's purchase
                            // branch.
                            if (st.IsPurchased&&!iPod.DeviceInfo.Version.StartsWith("7"))
                            {
                                cacheTrackItem = new SimilarTrack();
                                cacheTrackItem.ItemPid = st.DBID;
                                cacheTrackItem.IsCDBTrack = true;

                                // Builds the Track from SQLite fields: DBId takes the SQLite DBID,
                                // AlbumTrackCount is set to 0, and the rating is converted, so a
                                // UserRating of 80 becomes IPodRating(4).
                                Track cdbCache = new Track();
                                cdbCache.IsPurchaseFile = st.IsPurchased;
                                cdbCache.DBId = st.DBID;
                                cdbCache.Composer = st.Composer;
                                cdbCache.TrackNumber = st.TrackNumber;
                                cdbCache.Year = st.Year;
                                cdbCache.DiscNumber = st.DiscNumber;
                                cdbCache.TotalDiscCount = st.DiscCount;
                                cdbCache.AlbumTrackCount = 0;
                                cdbCache.Title = st.Title;
                                cdbCache.Artist = st.Artist;
                                cdbCache.AlbumArtist = st.AlbumArtist;
                                cdbCache.Album = st.Album;
                                cdbCache.Genre = st.Genre;
                                cdbCache.DateLastPlayed = st.DatePlayed;
                                cdbCache.Rating = new DataTypes.IPodRating(ConvertRatingValue(st.UserRating));
                                cdbCache._fileSize = st.FileSize;
                                cdbCache._trackLength = st.TrackLength;
                                cdbCache.PlayCount = st.PlayCountUser;
                                cdbCache.FilePath = st.FilePath;
                                // FileIsExist is set only when the file exists on the device;
                                // otherwise the Track keeps its default.
                                if (iPod.FileSystem.FileExists(cdbCache.FilePath))
                                {
                                    cdbCache.FileIsExist = true;
                                }
                                cdbCache.MediaType = st.Mediakind;
                                cdbCache.IsVideo = st.IsVideo;


                                cacheTrackItem.MediaObject = cdbCache;
                                SimilarTrackList.Add(cacheTrackItem);
                            }
                            else
                            {
                                // Other heads stay as the SQLite object with IsCDBTrack false,
                                // which sends them to the SQLite delete branch of
                                // CleanSimilarAndUnfixeTrack.
                                cacheTrackItem = new SimilarTrack();
                                cacheTrackItem.ItemPid = st.DBID;
                                cacheTrackItem.IsCDBTrack = false;
                                cacheTrackItem.MediaObject = st;

                                SimilarTrackList.Add(cacheTrackItem);
                            }

                            foreach (var sItem in similarTracks)
                            {
                                // The key of each match is recorded so the outer loop skips it
                                // later: its Syncdbid, or its DBID when the Syncdbid is 0.
                                SimilarMediaPids.Add(sItem.Syncdbid != 0 ? sItem.Syncdbid : sItem.DBID);

                                // Each match follows the same purchased-and-version rule as the
                                // head.
                                if (sItem.IsPurchased&&!iPod.DeviceInfo.Version.StartsWith("7"))
                                {
                                    cacheTrackItem = new SimilarTrack();
                                    cacheTrackItem.ItemPid = sItem.DBID;
                                    cacheTrackItem.IsCDBTrack = true;

                                    Track cdbCache = new Track();
                                    cdbCache.IsPurchaseFile = sItem.IsPurchased;
                                    cdbCache.DBId = sItem.DBID;
                                    cdbCache.Composer = sItem.Composer;
                                    cdbCache.TrackNumber = sItem.TrackNumber;
                                    cdbCache.Year = sItem.Year;
                                    cdbCache.DiscNumber = sItem.DiscNumber;
                                    cdbCache.TotalDiscCount = sItem.DiscCount;
                                    cdbCache.AlbumTrackCount = 0;
                                    cdbCache.Title = sItem.Title;
                                    cdbCache.Artist = sItem.Artist;
                                    cdbCache.AlbumArtist = sItem.AlbumArtist;
                                    cdbCache.Album = sItem.Album;
                                    cdbCache.Genre = sItem.Genre;
                                    cdbCache.DateLastPlayed = sItem.DatePlayed;
                                    cdbCache.Rating = new DataTypes.IPodRating(ConvertRatingValue(sItem.UserRating));
                                    cdbCache._fileSize = sItem.FileSize;
                                    cdbCache._trackLength = sItem.TrackLength;
                                    cdbCache.PlayCount = sItem.PlayCountUser;
                                    cdbCache.FilePath = sItem.FilePath;
                                    if (iPod.FileSystem.FileExists(cdbCache.FilePath))
                                    {
                                        cdbCache.FileIsExist = true;
                                    }
                                    cdbCache.MediaType = sItem.Mediakind;
                                    cdbCache.IsVideo = sItem.IsVideo;


                                    cacheTrackItem.MediaObject = cdbCache;
                                    SimilarTrackList.Add(cacheTrackItem);
                                }
                                else
                                {
                                    cacheTrackItem = new SimilarTrack();
                                    cacheTrackItem.ItemPid = sItem.DBID;
                                    cacheTrackItem.IsCDBTrack = false;
                                    cacheTrackItem.MediaObject = sItem;

                                    SimilarTrackList.Add(cacheTrackItem);
                                }
                            }

                            SimilarTrackCount += 1;

                            OnScanSqliteProgressEvent(SimilarTrackCount, CalculateCount, TotalTrackCount);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// clean similar and unfixe track 
        /// </summary>
        /// <param name="mediaList">similar tracks list</param>
        /// <param name="unfixeList">unfixe tracks list</param>
        public void CleanSimilarAndUnfixeTrack(List<SimilarTrack> mediaList,List<TrackStatus> unfixeList)
        {
            // Returns silently when there is no device; a device with no track list raises the
            // error event before returning.
            if (iPod == null)
            {
                LogMessager.WriteInfo("iPod Object Is Null.");
                return;
            }
            
            if (iPod.Tracks == null)
            {
                LogMessager.WriteInfo("Device Tracks Is Null.");

                if (MediaCleanErrorMessageEvent != null)
                {
                    MediaCleanErrorMessageEvent("Cleaning Failed!", null);
                }

                return;
            }

            // When both lists are empty, nothing is opened or committed and no completion event is
            // raised.
            if ((mediaList != null && mediaList.Count > 0) || (unfixeList != null && unfixeList.Count > 0))
            {
                bool CDBChanged = false;

                bool MediaDBChanged = false;

                LogMessager.WriteInfo("Open Media DataBase");

                // The SQLite database is opened once here and released by Save or CloseDB in the
                // commit step below.
                medialibParse.OpenDB();

                // DeletedTracks is created if absent, because the purchase branch below appends to
                // it.
                if (iPod.Session.DeletedTracks == null)
                {
                    iPod.Session.DeletedTracks = new List<Track>();
                }

                if (mediaList != null && mediaList.Count > 0)
                {
                    // One try covers the whole loop, so an exception on one item skips every later
                    // item in mediaList. The unfixe loop below wraps each step separately instead.
                    try
                    {
                        if (iPod.Tracks == null)
                        {
                            return;
                        }

                        foreach (var m in mediaList)
                        {
                            // Any entry whose id is found in the loaded CDB is removed there,
                            // whatever its IsCDBTrack flag says.
                            var track = iPod.Tracks.FindByDBId(m.ItemPid);

                            if (cdbTracks != null && track != null)
                            {
                                iPod.Tracks.Remove(track);
                                CDBChanged = true;
                            }
                            else
                            {
                                string filePath = null;

                                if (m.IsCDBTrack)
                                {
                                    if (m.MediaObject != null && m.MediaObject is Track)
                                    {
                                        var cdbTrack = (Track)m.MediaObject;

                                        // Purchased wrappers built by SearchSimilarTack take this
                                        // branch. They are taken off the purchase list when it is
                                        // non-empty and recorded in the session's DeletedTracks,
                                        // and the CDB is marked changed so the save runs.
                                        if (cdbTrack.IsPurchaseFile)
                                        {
                                            if (iPod.Purchase.PurchasesTracks.Count() > 0)
                                            {
                                                iPod.Purchase.PurchasesTracks.Remove(cdbTrack);
                                            }
                                            iPod.Session.DeletedTracks.Add(cdbTrack);

                                            CDBChanged = true;
                                        }
                                    }
                                }
                                else
                                {
                                    if (m.MediaObject != null && m.MediaObject is TrackFromSqlite)
                                    {
                                        filePath = ((TrackFromSqlite)m.MediaObject).FilePath;

                                        // An ItemPid of 0 means there is no SQLite row to delete,
                                        // so only the file is removed.
                                        if (m.ItemPid != 0)
                                        {
                                            medialibParse.DeleteTrackByPid(m.ItemPid, filePath);

                                            MediaDBChanged = true;
                                        }
                                        else
                                        {
                                            iPod.FileSystem.DeleteFile(filePath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Delete File Error 1. Exception:" + ex.Message);
                    }
                }
                else
                {
                    LogMessager.WriteInfo("MediaList Is Null.");
                }

                if (unfixeList != null && unfixeList.Count > 0)
                {
                    foreach (var u in unfixeList)
                    {
                        Track track = null;

                        try
                        {
                            // The CDB is searched only when it has tracks; the SQLite and file
                            // branches below still run without it.
                            if (iPod.Tracks != null && iPod.Tracks.Count > 0)
                            {
                                track = iPod.Tracks.FindByDBId(u.ItemPid);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo("Find Track Exception:" + ex.Message);
                        }

                        // Entries found in the CDB are removed there; entries only in SQLite or
                        // only as a file go to the branches below.
                        if (cdbTracks != null && track != null)
                        {
                            try
                            {
                                iPod.Tracks.Remove(track);
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("Remove Track Exception:" + ex.Message);
                            }

                            CDBChanged = true;
                        }
                        else
                        {
                            if (u.SqliteDBID != 0)//从媒体库中清除曲目
                            {
                                try
                                {
                                    medialibParse.DeleteTrackByPid(u.SqliteDBID, u.FilePath);
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo("Delete Track Exception:" + ex.Message);
                                }

                                // MediaDBChanged is set even when the delete threw, so the save
                                // below still runs.
                                MediaDBChanged = true;
                            }
                            else//删除文件
                            {
                                try
                                {
                                    // The file is deleted only if it exists, whereas the
                                    // similar-track loop above deletes without checking.
                                    if (iPod.FileSystem.FileExists(u.FilePath))
                                    {
                                        iPod.FileSystem.DeleteFile(u.FilePath);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo("UnfixeList Exception:" + ex.Message);
                                }
                            }
                        }
                    }
                }
                else
                {
                    LogMessager.WriteInfo("UnfixeList Is Null.");
                }

                // SQLite is committed first. On AirSync a Refresh sync is started around the save
                // and stopped with StopIOS5Sync; on a wired device StartSync and EndSync bracket
                // it.
                if (iPod.DeviceInfo.IsAirSync)
                {
                    try
                    {
                        LogMessager.WriteInfo("Start AirSync Repair");

                        repairMedia = new AirSyncRepair(iPod, SyncCtrType.Refresh);
                        repairMedia.StartSync();

                        if (MediaDBChanged)
                        {
                            LogMessager.WriteInfo("Save Repair Media Data");
                            medialibParse.Save();
                        }
                        else
                        {
                            // CloseDB is used when nothing changed, so the database opened above
                            // is released on both paths.
                            medialibParse.CloseDB();
                        }

                        repairMedia.StopIOS5Sync();
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Save Repair Media Error. Exception:" + ex.Message);
                    }
                }
                else
                {
                    iPod.StartSync();

                    if (MediaDBChanged)
                    {
                        medialibParse.Save();
                    }
                    else
                    {
                        medialibParse.CloseDB();
                    }

                    iPod.EndSync();
                }

                // CDB changes are saved in a second step after SQLite. AirSync uses an Other sync
                // whose finish handler raises MediaCleanAllCompleteEvent; a wired device saves
                // synchronously, and this method raises no completion event on that path.
                if (CDBChanged)
                {
                    if (iPod.DeviceInfo.IsAirSync)
                    {
                        LogMessager.WriteInfo("CDB Changed Is Error2.");
                        repairMedia = new AirSyncRepair(iPod, SyncCtrType.Other);
                        repairMedia.SyncFinishedEvent += new AirSyncRepair.SyncFinishedHandler(OnSyncFinishedEvent);
                        repairMedia.StartSync();
                    }
                    else
                    {
                        iPod.StartSync();
                        iPod.SaveChanges();
                        iPod.EndSync();
                    }
                }
                else
                {
                    // With no CDB change the work is already committed, so completion is raised at
                    // once.
                    if (MediaCleanAllCompleteEvent != null)
                    {
                        MediaCleanAllCompleteEvent();
                    }
                }
            }
        }
        /// <summary>
        /// check trackes and playlists validity
        /// </summary>
        /// <returns>if validity return true else return false</returns>
        public bool CheckTrackPlaylistValidity()
        {
            // Starts false and turns true only after the SQLite query succeeds; the method returns
            // this value on both its failure and success paths.
            bool sqliteIsNotNull = false;

            // QueryCDBMedia catches its own errors, so a failed CDB load does not stop this
            // method; only a missing device track list does.
            QueryCDBMedia();

            if (iPod.Tracks == null)
            {
                return false;
            }

            try
            {
                QuerySqliteMedia();
                sqliteIsNotNull = true;
            }
            catch (Exception ex)
            {
                sqliteIsNotNull = false;
                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.ERROR);
            }

            if (!sqliteIsNotNull)
            {
                return sqliteIsNotNull;
            }

            // The status lists are replaced, not cleared, so callers still holding the old lists
            // keep the previous results.
            trackStatusList = new List<TrackStatus>();

            playlistStatusList = new List<PlaylistStatus>();

            // Records the CDB ids already covered, first from SQLite Syncdbids and then from
            // CDB-only tracks, so the CDB pass creates no second status for the same track.
            List<long> calculatePid = new List<long>();

            //处理Tracks
            #region Track
            TrackStatus cacheTrackStatus = null;

            //处理SQLite Track
            int TotalTrackCount = sqliteTracks.Count;

            int SearchedTrackCount = 0;

            int CalculateCount = 0;

            if (sqliteTracks != null && sqliteTracks.Count > 0)
            {
                foreach (var ts in sqliteTracks)
                {
                    // Purchased SQLite rows are excluded along with ringtones, voice memos and
                    // books, so purchased items get no status from this pass.
                    if (ts.Mediakind != MediaType.Ringtone && ts.Mediakind != MediaType.VoiceMemo && ts.Mediakind != MediaType.PDFBooks && ts.Mediakind != MediaType.Books && !ts.IsPurchased)
                    {
                        CalculateCount += 1;

                        cacheTrackStatus = new TrackStatus();
                        // ItemPid holds the row's link to the CDB, while SqliteDBID keeps the
                        // row's own id for SQLite deletes.
                        cacheTrackStatus.ItemPid = ts.Syncdbid;
                        cacheTrackStatus.SqliteDBID = ts.DBID;
                        cacheTrackStatus.SqliteTrackExsit = true;

                        var cdbTrack = iPod.Tracks.FindByDBId(ts.Syncdbid);

                        // The id is compared again after the lookup, so only an exact id match
                        // counts as present in the CDB.
                        if (cdbTrack != null && cdbTrack.DBId == ts.Syncdbid)
                        {
                            cacheTrackStatus.CdbTrackExsit = true;

                            // The file counts as present if the path from either database resolves
                            // to a file.
                            if (cdbTrack.FileIsExist || ts.FileExsit)
                            {
                                cacheTrackStatus.FileExsit = true;
                            }

                            if (!cdbTrack.FileIsExist)//cdb中的信息损坏
                            {
                                cacheTrackStatus.CDBDamage = true; 
                            }
                            else
                            {
                                cacheTrackStatus.CDBDamage = false;
                            }

                            // Example: with the CDB file missing and the SQLite file present,
                            // CDBDamage is true, SqliteDamage false, FilePath comes from SQLite,
                            // and the track is repairable. With both missing, FilePath is empty
                            // and the status is unrepairable.
                            if (!ts.FileExsit)//sqlite数据库中路径失效
                            {
                                cacheTrackStatus.SqliteDamage = true;

                                if (cdbTrack.FileIsExist)//从cdb解析文件路径
                                {
                                    cacheTrackStatus.FilePath = cdbTrack.FilePath;
                                }
                                else
                                {
                                    cacheTrackStatus.FilePath = "";
                                }
                            }
                            else
                            {
                                cacheTrackStatus.SqliteDamage = false;
                                cacheTrackStatus.FilePath = ts.FilePath;
                            }

                            cacheTrackStatus.ObjectType = MediaObjectTypeEnum.CDBTrackObjet;
                            cacheTrackStatus.MediaObject = cdbTrack;
                        }
                        else
                        {
                            // No CDB counterpart: CDBDamage is always true, so the track always
                            // needs repair, and it is repairable only if the SQLite path resolves.
                            // SqliteDamage is not set on this path.
                            cacheTrackStatus.FileExsit = ts.FileExsit;
                            if (ts.FileExsit)
                            {
                                cacheTrackStatus.FilePath = ts.FilePath;
                            }
                            cacheTrackStatus.CdbTrackExsit = false;
                            cacheTrackStatus.CDBDamage = true;
                            cacheTrackStatus.ObjectType = MediaObjectTypeEnum.SqliteTrackObject;
                            cacheTrackStatus.MediaObject = ts;
                        }

                        cacheTrackStatus.MeidaType = ts.Mediakind;
                        cacheTrackStatus.HasArtwork = ts.ArtworkStatus;
                        cacheTrackStatus.PurchasesArtworkPath = "";

                        // Fixes means a file exists to rebuild from; NeedFixes means something
                        // disagrees. Repairable is NeedFixes with Fixes, unrepairable is NeedFixes
                        // without Fixes.
                        if (cacheTrackStatus.FileExsit)
                        {
                            cacheTrackStatus.Fixes = true;
                        }
                        else
                        {
                            cacheTrackStatus.Fixes = false;
                        }

                        if (!cacheTrackStatus.FileExsit || cacheTrackStatus.CDBDamage || cacheTrackStatus.SqliteDamage)
                        {
                            cacheTrackStatus.NeedFixes = true;

                            if (cacheTrackStatus.Fixes)
                            {
                                // The replacement track description is built only for repairable
                                // tracks; the fixing methods later point its FilePath at the cache
                                // copy.
                                cacheTrackStatus.NewTrackItem = UtilTools.AnalyCreateTrack(ts, true);
                            }
                        }
                        else
                        {
                            cacheTrackStatus.NeedFixes = false;
                        }

                        if (cacheTrackStatus.NeedFixes)
                        {
                            SearchedTrackCount += 1;
                        }

                        OnScanSqliteProgressEvent(SearchedTrackCount, CalculateCount, TotalTrackCount);

                        trackStatusList.Add(cacheTrackStatus);

                        // Recorded so the CDB pass treats this CDB id as already handled.
                        calculatePid.Add(ts.Syncdbid);
                    }
                }
            }

            //处理CDB Track
            TotalTrackCount = cdbTracks != null ? cdbTracks.Count : 0;

            SearchedTrackCount = 0;

            CalculateCount = 0;

            if (cdbTracks != null && cdbTracks.Count > 0)
            {
                foreach (var track in cdbTracks)
                {
                    if (track.MediaType != MediaType.Ringtone && track.MediaType != MediaType.VoiceMemo && track.MediaType != MediaType.PDFBooks && track.MediaType != MediaType.Books)
                    {
                        CalculateCount += 1;

                        // Tracks already covered from SQLite only feed the progress counters;
                        // searchedCount rises when that earlier status marked the CDB side
                        // damaged.
                        if (calculatePid.Contains(track.DBId))
                        {
                            cacheTrackStatus = trackStatusList.Find(ts => ts.ItemPid == track.DBId);

                            if (cacheTrackStatus.CDBDamage)
                            {
                                SearchedTrackCount += 1;
                            }

                            OnScanCDBProgressEvent(SearchedTrackCount, CalculateCount, TotalTrackCount);

                            continue;
                        }

                        // A CDB track with no SQLite counterpart. SqliteDamage is always true, so
                        // it always needs repair, and it is repairable only when its file exists.
                        cacheTrackStatus = new TrackStatus();

                        cacheTrackStatus.ItemPid = track.DBId;

                        // SqliteDBID takes the CDB id here, since there is no SQLite row.
                        cacheTrackStatus.SqliteDBID = track.DBId;

                        cacheTrackStatus.FileExsit = track.FileIsExist;

                        cacheTrackStatus.CdbTrackExsit = true;

                        cacheTrackStatus.SqliteTrackExsit = false;

                        cacheTrackStatus.SqliteDamage = true;

                        if (cacheTrackStatus.FileExsit)
                        {
                            cacheTrackStatus.FilePath = track.FilePath;
                            cacheTrackStatus.CDBDamage = false;
                            cacheTrackStatus.Fixes = true;
                        }
                        else
                        {
                            cacheTrackStatus.FilePath = "";
                            cacheTrackStatus.CDBDamage = true;
                            cacheTrackStatus.Fixes = false;
                        }

                        cacheTrackStatus.ObjectType = MediaObjectTypeEnum.CDBTrackObjet;
                        cacheTrackStatus.MediaObject = track;
                        cacheTrackStatus.MeidaType = track.MediaType;
                        cacheTrackStatus.HasArtwork = track.HasArtwork;
                        cacheTrackStatus.PurchasesArtworkPath = track.PurchasesArtworkPath;
                        cacheTrackStatus.NeedFixes = true;

                        if (cacheTrackStatus.Fixes)
                        {
                            cacheTrackStatus.NewTrackItem = UtilTools.AnalyCreateTrack(track, true);
                        }

                        SearchedTrackCount += 1;

                        OnScanCDBProgressEvent(SearchedTrackCount, CalculateCount, TotalTrackCount);

                        trackStatusList.Add(cacheTrackStatus);

                        calculatePid.Add(track.DBId);
                    }
                }
            }

            //处理MediaFile
            List<string> mediaFilePath = new List<string>();

            // Lists the files of every folder that GetAllFolders returns under the control
            // folder's Music directory.
            string pathDirectory = Path.Combine(iPod.FileSystem.IPodControlPath, "Music");

            var folderList = iPod.FileSystem.GetAllFolders(pathDirectory);

            if (folderList != null)
            {
                foreach (var item in folderList)
                {
                    var fileList = iPod.FileSystem.GetAllFiles(item.FilePath);

                    if (fileList != null && fileList.Count > 0)
                    {
                        foreach (var file in fileList)
                        {
                            string path = file.FilePath;
                            // Strips the drive prefix and turns forward slashes into backslashes.
                            // With DriveLetter "E:", the path "E:/iPod_Control/Music/F01/a.mp3"
                            // becomes "\iPod_Control\Music\F01\a.mp3". Paths without the prefix
                            // are kept as they are, slashes included.
                            if (path.StartsWith(iPod.FileSystem.DriveLetter))
                            {
                                path = path.Substring(iPod.FileSystem.DriveLetter.Length).Replace("/", "\\");
                            }

                            mediaFilePath.Add(path);
                        }
                    }
                }
            }

            //Cache Media
            var cacheFileList = iPod.FileSystem.GetAllFiles(this.DeviceCacheFolderPath);

            // Parked files in the cache folder join the same list, so a parked file that no status
            // points at becomes an orphan entry like any other.
            if (cacheFileList != null && cacheFileList.Count > 0)
            {
                foreach (var file in cacheFileList)
                {
                    string path = file.FilePath;
                    if (path.StartsWith(iPod.FileSystem.DriveLetter))
                    {
                        path = path.Substring(iPod.FileSystem.DriveLetter.Length).Replace("/", "\\");
                    }

                    mediaFilePath.Add(path);
                }
            }
            TotalTrackCount = mediaFilePath.Count;

            SearchedTrackCount = 0;

            CalculateCount = 0;

            if (mediaFilePath != null && mediaFilePath.Count > 0)
            {
                foreach (string filePath in mediaFilePath)
                {
                    CalculateCount += 1;

                    // Matching is exact string equality with the statuses' FilePath, so a database
                    // path that differs in case or separators does not match, and the file becomes
                    // an orphan.
                    cacheTrackStatus = trackStatusList.Find(p => p.FilePath == filePath);

                    if (cacheTrackStatus == null || cacheTrackStatus.FilePath != filePath)
                    {
                        // Orphan file: ItemPid 0 and both databases marked damaged. It counts as
                        // repairable because the file exists, and MediaObject holds the path
                        // string itself.
                        cacheTrackStatus = new TrackStatus();
                        cacheTrackStatus.ItemPid = 0;
                        cacheTrackStatus.FileExsit = true;
                        cacheTrackStatus.SqliteTrackExsit = false;
                        cacheTrackStatus.CdbTrackExsit = false;
                        cacheTrackStatus.FilePath = filePath;
                        cacheTrackStatus.MeidaType = MediaType.AudioAndVideo;
                        cacheTrackStatus.CDBDamage = true;
                        cacheTrackStatus.SqliteDamage = true;
                        cacheTrackStatus.Fixes = true;
                        cacheTrackStatus.NeedFixes = true;
                        cacheTrackStatus.ObjectType = MediaObjectTypeEnum.MediaFileObject;
                        cacheTrackStatus.MediaObject = filePath;

                        SearchedTrackCount += 1;

                        OnScanMediaFolderProgressEvent(SearchedTrackCount, CalculateCount, TotalTrackCount);

                        trackStatusList.Add(cacheTrackStatus);
                    }
                }
            }
            #endregion

            //处理Playlist
            #region Playlist
            List<long> calculatePlaylistPid = new List<long>();
            //判断CDB中的Playlist是否已经丢失

            PlaylistStatus cachePlaylistStatus = null;

            // Every SQLite user playlist gets a status. It counts as present in the CDB only if a
            // CDB playlist has both the same id and the same name.
            foreach (var sp in sqlitePlaylist)
            {
                cachePlaylistStatus = new PlaylistStatus();

                cachePlaylistStatus.ItemPid = sp.DBID;

                cachePlaylistStatus.SqlitePlaylistExsit = true;

                var cdbPlaylist = iPod.Playlists.GetPlaylistById(sp.DBID);

                // Example: SQLite playlist 42 "Road" against CDB playlist 42 "Run" gives
                // CdbPlaylistExsit false. The CDB loop below then skips id 42, so the CDB playlist
                // gets no status of its own.
                if (cdbPlaylist != null && cdbPlaylist.Name == sp.Name)
                {
                    cachePlaylistStatus.CdbPlaylistExsit = true;
                }
                else
                {
                    cachePlaylistStatus.CdbPlaylistExsit = false;
                }

                cachePlaylistStatus.PlaylistName = sp.Name;

                cachePlaylistStatus.TrackItemList = sp.TrackItems;

                playlistStatusList.Add(cachePlaylistStatus);

                calculatePlaylistPid.Add(sp.DBID);

            }

            // CDB playlists are added only for ids no SQLite playlist used; their track list is
            // the CDB track ids.
            foreach (Playlist ip in cdbPlaylists)
            {
                if (!calculatePlaylistPid.Contains(ip.Id))
                {
                    cachePlaylistStatus = new PlaylistStatus();

                    cachePlaylistStatus.ItemPid = ip.Id;

                    cachePlaylistStatus.SqlitePlaylistExsit = false;

                    cachePlaylistStatus.CdbPlaylistExsit = true;

                    cachePlaylistStatus.PlaylistName = ip.Name;

                    cachePlaylistStatus.TrackItemList = ip.Tracks.Select(t => t.DBId).ToList();

                    playlistStatusList.Add(cachePlaylistStatus);

                    calculatePlaylistPid.Add(ip.Id);
                }
            }
            #endregion

            // Any run that reaches this point returns true.
            return sqliteIsNotNull;
        }

        /// <summary>
        /// 获取可修复的曲目列表
        /// </summary>
        /// <returns></returns>
        public List<TrackStatus> GetFixeMedia()
        {
            // Returns a new list, never null. It is empty when no scan has run or nothing is
            // repairable, and it holds the same objects as trackStatusList.
            List<TrackStatus> fixeStatusList = new List<TrackStatus>();

            if (trackStatusList != null && trackStatusList.Count > 0)
            {
                var fixeList = trackStatusList.FindAll(t => { return t.NeedFixes && t.Fixes; });

                if (fixeList != null && fixeList.Count > 0)
                {
                    fixeStatusList.AddRange(fixeList);
                }
            }

            return fixeStatusList;
        }

        /// <summary>
        /// 获取不可修复的曲目列表
        /// </summary>
        /// <returns></returns>
        public List<TrackStatus> GetUnFixeMedia()
        {
            // Same as GetFixeMedia, but for entries that need repair and have no file to rebuild
            // from.
            List<TrackStatus> unfixeStatusList = new List<TrackStatus>();

            if (trackStatusList != null && trackStatusList.Count > 0)
            {
                var unfixeList = trackStatusList.FindAll(t => { return t.NeedFixes && !t.Fixes; });

                if (unfixeList != null && unfixeList.Count > 0)
                {
                    unfixeStatusList.AddRange(unfixeList);
                }
            }

            return unfixeStatusList;
        }

        /// <summary>
        /// 执行修复曲目操作
        /// </summary>
        /// <param name="mediaList"></param>
        public void FixingInvalidTrack(List<TrackStatus> mediaList)
        {
            // Tracks come only from the entries passed in, but playlists come from the statuses
            // and SQLite playlists of the last validity scan.
            if (iPod.Tracks == null)
            {
                LogMessager.WriteInfo("iPod Tracks Is Null.");
                return;
            }

            if (mediaList != null && mediaList.Count > 0)
            {
                bool CDBChanged = false;

                bool SqliteChanged = false;

                medialibParse.OpenDB();

                // Unrepairable entries are deleted first: from the CDB when found there, else from
                // SQLite by SqliteDBID, else as a file.
                var unfixeList = mediaList.FindAll(t => { return t.NeedFixes && !t.Fixes; });

                if (unfixeList != null && unfixeList.Count > 0)
                {
                    var deleteList = unfixeList;

                    if (deleteList != null && deleteList.Count > 0)
                    {
                        foreach (var item in deleteList)
                        {
                            var track = iPod.Tracks.FindByDBId(item.ItemPid);

                            if (cdbTracks != null && track != null)
                            {
                                iPod.Tracks.Remove(track);
                                CDBChanged = true;
                            }
                            else
                            {
                                if (item.SqliteDBID != 0)
                                {
                                    medialibParse.DeleteTrackByPid(item.SqliteDBID, item.FilePath);
                                    SqliteChanged = true;
                                }
                                else
                                {
                                    iPod.FileSystem.DeleteFile(item.FilePath);
                                }
                            }
                        }
                    }
                }


                if (MediaRepairProgressEvent != null)
                {
                    // Raised between the delete and repair phases with a fixed message id and a
                    // null params array.
                    MediaRepairProgressEvent("text_id_417", null);
                }

                var fixeList = mediaList.FindAll(t => { return t.NeedFixes && t.Fixes; });

                if (fixeList != null && fixeList.Count > 0)
                {
                    // The cache folder is created on demand before the first copy.
                    if (!iPod.FileSystem.DirectoryExists(DeviceCacheFolderPath))
                    {
                        iPod.FileSystem.CreateDirectory(DeviceCacheFolderPath);
                    }

                    cacheTackMappingList = new List<MappingTrackDBID>();
                    MappingTrackDBID cacheTrackMapping = null;
                    foreach (var item in fixeList)
                    {
                        // Entries without a path are skipped, so a repairable status with an empty
                        // FilePath gets no mapping.
                        if (!string.IsNullOrEmpty(item.FilePath))
                        {
                            cacheTrackMapping = new MappingTrackDBID();
                            cacheTrackMapping.PreviousDBID = item.ItemPid;

                            var extension = Path.GetExtension(item.FilePath);

                            // The cache name is built from the current time down to milliseconds
                            // plus the original extension, so the file type is kept.
                            var newfileName = DateTime.Now.ToString("yyyymmddHHmmssfff") + extension;

                            cacheTrackMapping.CacheFilePath = Path.Combine(DeviceCacheFolderPath, newfileName);

                            iPod.FileSystem.CopyFile(item.FilePath, cacheTrackMapping.CacheFilePath);

                            // The original file is deleted only after the copy is confirmed, so a
                            // failed copy keeps the file and its entry where they were and no
                            // mapping is added for it.
                            if (iPod.FileSystem.FileExists(cacheTrackMapping.CacheFilePath))
                            {
                                cacheTrackMapping.CacheFileExsit = true;
                                cacheTackMappingList.Add(cacheTrackMapping);

                                iPod.FileSystem.DeleteFile(item.FilePath);

                                // If the ordinary delete leaves the file behind on a jailbroken
                                // device, a second delete is tried through the jailbreak file
                                // system, with the path joined under "/var/mobile/Media".
                                if (iPod.FileSystem.FileExists(item.FilePath) && iPod.IsJailbreaked)
                                {
                                    iPod.JailbreakFileSystem.DeleteFile(Path.Combine("/var/mobile/Media", item.FilePath));
                                }
                            }
                            else
                            {
                                cacheTrackMapping.CacheFileExsit = false;
                                // A failed copy also leaves the entry's database records in place,
                                // since continue skips the removals below.
                                continue;
                            }

                            cacheTrackMapping.MediaType = item.MeidaType;
                            cacheTrackMapping.HasArtwork = item.HasArtwork;
                            cacheTrackMapping.PurchasesArtworkPath = item.PurchasesArtworkPath;
                            cacheTrackMapping.NewTrackItem = item.NewTrackItem;

                            // The new track description is pointed at the cache copy, because the
                            // original path no longer holds the file.
                            if (cacheTrackMapping.NewTrackItem != null)
                            {
                                cacheTrackMapping.NewTrackItem.FilePath = cacheTrackMapping.CacheFilePath;
                            }

                            // Finds the SQLite playlists whose track id lists contain this entry's
                            // ItemPid and stores their ids on the mapping for the repair step.
                            var playlists = sqlitePlaylist.Where(sp => sp.TrackItems.Contains(item.ItemPid)).Select(sp => sp.DBID);

                            if (playlists != null && playlists.ToList().Count > 0)
                            {
                                cacheTrackMapping.PlaylisdPid = playlists.ToList();
                            }

                            var cdbTrack = iPod.Tracks.FindByDBId(item.ItemPid);

                            // After parking, the old record goes: from the CDB if found there,
                            // else from SQLite, else the path is deleted.
                            if (cdbTracks != null && cdbTrack != null)
                            {
                                iPod.Tracks.Remove(cdbTrack);
                                CDBChanged = true;
                            }
                            else
                            {
                                if (item.SqliteDBID != 0)
                                {
                                    medialibParse.DeleteTrackByPid(item.SqliteDBID, item.FilePath);
                                    SqliteChanged = true;
                                }
                                else
                                {
                                    iPod.FileSystem.DeleteFile(item.FilePath);
                                }
                            }
                        }
                    }
                }

                // The playlist mapping list is rebuilt on every call, even when no track was
                // repairable.
                cachePlaylistMappingList = new List<MappingPlaylistDBID>();

                MappingPlaylistDBID cachePlaylistMapping = null;

                if (playlistStatusList != null && playlistStatusList.Count > 0)
                {
                    foreach (var item in playlistStatusList)
                    {
                        // CDB-only playlist: it is removed from the CDB and recorded. A new CDB
                        // playlist of the same name is added only when none of that name is left,
                        // and its id is stored as AfterDBID.
                        if (item.CdbPlaylistExsit && !item.SqlitePlaylistExsit)
                        {
                            if (iPod.Playlists != null)
                            {
                                var playlist = iPod.Playlists.GetPlaylistById(item.ItemPid);

                                if (playlist != null)
                                {
                                    iPod.Playlists.Remove(playlist, false);
                                    CDBChanged = true;
                                }

                                cachePlaylistMapping = new MappingPlaylistDBID();
                                cachePlaylistMapping.PreviousDBID = item.ItemPid;
                                cachePlaylistMapping.TrackItemList = item.TrackItemList;
                                cachePlaylistMapping.PlaylistName = item.PlaylistName;
                                cachePlaylistMappingList.Add(cachePlaylistMapping);

                                if (iPod.Playlists.GetPlaylistByName(cachePlaylistMapping.PlaylistName) == null)
                                {
                                    playlist = iPod.Playlists.Add(cachePlaylistMapping.PlaylistName);
                                    cachePlaylistMapping.AfterDBID = playlist.Id;
                                }
                            }
                        }
                        else if (!item.CdbPlaylistExsit && item.SqlitePlaylistExsit)
                        {
                            // SQLite-only playlist: the SQLite copy is deleted, and a CDB playlist
                            // of the same name is added if none exists. SqliteChanged is set after
                            // the try, so it is set even when the delete threw.
                            cachePlaylistMapping = new MappingPlaylistDBID();
                            cachePlaylistMapping.PreviousDBID = item.ItemPid;
                            cachePlaylistMapping.TrackItemList = item.TrackItemList;
                            cachePlaylistMapping.PlaylistName = item.PlaylistName;

                            cachePlaylistMappingList.Add(cachePlaylistMapping);

                            try
                            {
                                medialibParse.DeletePlaylistByPid(item.ItemPid);

                                if (iPod.Playlists.GetPlaylistByName(cachePlaylistMapping.PlaylistName) == null)
                                {
                                    var addItem = iPod.Playlists.Add(cachePlaylistMapping.PlaylistName);
                                    cachePlaylistMapping.AfterDBID = addItem.Id;
                                }
                            }
                            catch (Exception ex)
                            {
                                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.ERROR);
                            }

                            SqliteChanged = true;
                        }
                    }
                }

                // SQLite is committed before the CDB, using the same bracket as the clean methods.
                if (iPod.DeviceInfo.IsAirSync)
                {
                    repairMedia = new AirSyncRepair(iPod, SyncCtrType.Refresh);
                    repairMedia.StartSync();

                    if (SqliteChanged)
                    {
                        medialibParse.Save();
                    }
                    else
                    {
                        medialibParse.CloseDB();
                    }

                    repairMedia.StopIOS5Sync();
                }
                else
                {
                    iPod.StartSync();

                    if (SqliteChanged)
                    {
                        medialibParse.Save();
                    }
                    else
                    {
                        medialibParse.CloseDB();
                    }

                    iPod.EndSync();
                }

                // Parked files force a CDB commit, so the re-add step is reached even when no CDB
                // entry was removed.
                if (cacheTackMappingList != null && cacheTackMappingList.Count > 0)
                {
                    CDBChanged = true;
                }

                if (CDBChanged)
                {
                    if (iPod.DeviceInfo.IsAirSync)
                    {
                        if (cacheTackMappingList != null && cacheTackMappingList.Count > 0)
                        {
                            // With parked files on AirSync, one AddFile sync carries both mapping
                            // lists and reports through OnRepairMessageEvent and
                            // OnRepairAllCompleteEvent; RepairTrackMapping is not called on this
                            // path.
                            repairMedia = new AirSyncRepair(iPod, cacheTackMappingList, cachePlaylistMappingList, SyncCtrType.AddFile, false);
                            repairMedia.MediaRepairMessageEvent += new AbstractRepareMeida.MediaRepairMessageHandler(OnRepairMessageEvent);
                            repairMedia.MediaRepairCompleteEvent += new AbstractRepareMeida.MediaRepairCompleteHandle(OnRepairAllCompleteEvent);
                        }
                        else
                        {
                            // Without parked files, an Other sync saves the CDB, and its finish
                            // handler calls RepairTrackMapping. That returns at once on an empty
                            // list, so no completion event follows.
                            repairMedia = new AirSyncRepair(iPod, SyncCtrType.Other);
                            repairMedia.SyncFinishedEvent += new AirSyncRepair.SyncFinishedHandler(OnRepairSyncFinishedEvent);
                        }

                        repairMedia.StartSync();
                    }
                    else
                    {
                        // On a wired device the CDB is saved before RepairTrackMapping starts, so
                        // re-adding begins after the removals are written.
                        iPod.StartSync();
                        iPod.SaveChanges();
                        iPod.EndSync();

                        //产生文件路径映射
                        RepairTrackMapping();
                    }
                }
                else
                {
                    // Nothing changed in the CDB and nothing was parked, so completion is raised
                    // at once.
                    if (MediaCleanAllCompleteEvent != null)
                    {
                        MediaCleanAllCompleteEvent();
                    }
                }
            }
        }

        /// <summary>
        /// 执行清除冗余曲目操作
        /// </summary>
        /// <param name="mediaList"></param>
        public void CleanInvalidTrack(List<TrackStatus> mediaList)
        {
            // Deletes every entry passed in without looking at its flags, so the caller chooses
            // which statuses to remove. The commit uses the same SQLite-then-CDB order as
            // CleanSimilarAndUnfixeTrack.
            if (mediaList != null && mediaList.Count > 0)
            {
                bool CDBChanged = false;

                bool SqliteChanged = false;

                medialibParse.OpenDB();

                foreach (var item in mediaList)
                {
                        var track = iPod.Tracks.FindByDBId(item.ItemPid);

                        // Items found in the loaded CDB go to the CDB Remove; the others are
                        // deleted from SQLite or as files.
                        if (cdbTracks != null && track != null)
                        {
                            iPod.Tracks.Remove(track);
                            CDBChanged = true;
                        }
                        else
                        {
                            if (item.SqliteDBID != 0)
                            {
                                medialibParse.DeleteTrackByPid(item.SqliteDBID, item.FilePath);
                                SqliteChanged = true;
                            }
                            else
                            {
                                iPod.FileSystem.DeleteFile(item.FilePath);
                            }
                        }
                }

                // SQLite first: the Refresh sync wraps the save on AirSync, and StartSync/EndSync
                // wraps it on a wired device.
                if (iPod.DeviceInfo.IsAirSync)
                {
                    repairMedia = new AirSyncRepair(iPod, SyncCtrType.Refresh);
                    repairMedia.StartSync();

                    if (SqliteChanged)
                    {
                        medialibParse.Save();
                    }
                    else
                    {
                        medialibParse.CloseDB();
                    }

                    repairMedia.StopIOS5Sync();
                }
                else
                {
                    iPod.StartSync();

                    if (SqliteChanged)
                    {
                        medialibParse.Save();
                    }
                    else
                    {
                        medialibParse.CloseDB();
                    }

                    iPod.EndSync();
                }

                // AirSync CDB saves report through OnSyncFinishedEvent; the wired save raises no
                // completion event here.
                if (CDBChanged)
                {
                    if (iPod.DeviceInfo.IsAirSync)
                    {
                        repairMedia = new AirSyncRepair(iPod, SyncCtrType.Other);
                        repairMedia.SyncFinishedEvent += new AirSyncRepair.SyncFinishedHandler(OnSyncFinishedEvent);
                        repairMedia.StartSync();
                    }
                    else
                    {
                        iPod.StartSync();
                        iPod.SaveChanges();
                        iPod.EndSync();
                    }
                }
                else
                {
                    if (MediaCleanAllCompleteEvent != null)
                    {
                        MediaCleanAllCompleteEvent();
                    }
                }
            }
        }
        /// <summary>
        /// Get Invalid Tracks From Sqlite
        /// </summary>
        private List<TrackFromSqlite> GetInvalidTrackFromSqlite()
        {
            // Runs the validity scan only if no status list exists yet. It then returns the SQLite
            // tracks whose DBID matches a status marked SqliteDamage with a nonzero ItemPid.
            List<TrackFromSqlite> invalidTrack = new List<TrackFromSqlite>();

            if (trackStatusList == null)
            {
                CheckTrackPlaylistValidity();
            }

            if (trackStatusList.Count > 0)
            {
                var sqliteDamageList =
                    trackStatusList.FindAll(
                        ts => { return ts.SqliteDamage && ts.ItemPid != 0; });

                if (sqliteDamageList != null && sqliteDamageList.Count > 0)
                {
                    // SelectMany pairs every SQLite track with every damaged status and keeps
                    // pairs with equal ids, so a track matched by two statuses appears twice. The
                    // cost is tracks times statuses.
                    var damageList = sqliteTracks.SelectMany(
                        t => sqliteDamageList, (t, sd) => new { t, sd })
                        .Where(a => a.t.DBID == a.sd.SqliteDBID)
                        .Select(a => a.t);

                    if (damageList != null && damageList.ToList().Count > 0)
                    {
                        invalidTrack = damageList.ToList();
                    }
                }
            }

            return invalidTrack;
        }
        /// <summary>
        /// Get Invalid Tracks From CDB
        /// </summary>
        private List<Track> GetInvalidTrackFromCDB()
        {
            List<Track> invalidTrack = new List<Track>();

            if (trackStatusList == null)
            {
                CheckTrackPlaylistValidity();
            }

            if (trackStatusList.Count > 0)
            {
                var cdbDamageList =
                    trackStatusList.FindAll(
                        ts => { return ts.CDBDamage && ts.ItemPid != 0; });

                if (cdbDamageList != null && cdbDamageList.Count > 0)
                {
                    // Joins CDB tracks to statuses marked CDBDamage by CDB id, using the same
                    // all-pairs method.
                    var damageList = cdbTracks.SelectMany(
                        t => cdbDamageList, (t, cd) => new { t, cd })
                        .Where(a => a.t.DBId == a.cd.ItemPid)
                        .Select(a => a.t);

                    if (damageList != null && damageList.ToList().Count > 0)
                    {
                        invalidTrack = damageList.ToList();
                    }
                }
            }

            return invalidTrack;
        }
        /// <summary>
        /// Get Invalid MediaFile
        /// </summary>
        private List<string> GetInvalidMediaFile()
        {
            List<string> invalidMedia = new List<string>();

            if (trackStatusList == null)
            {
                CheckTrackPlaylistValidity();
            }

            if (trackStatusList.Count > 0)
            {
                // ItemPid is 0 for orphan files and also for SQLite rows whose Syncdbid is 0, so
                // both kinds are returned when their file exists.
                var emptyTrackList = trackStatusList.FindAll(ts =>
                    {
                        return ts.FileExsit && ts.ItemPid == 0;
                    }).Select(f => f.FilePath);

                if (emptyTrackList != null && emptyTrackList.ToList().Count > 0)
                {
                    invalidMedia = emptyTrackList.ToList();
                }
            }

            return invalidMedia;
        }
        /// <summary>
        /// Get Invalid Playlist From Sqlite
        /// </summary>
        private void GetInvalidPlaylistFromSqlite()
        {

        }
        /// <summary>
        /// Get Invalid Playlist From CDB
        /// </summary>
        private void GetInvalidPlaylistFromCDB()
        {

        }
        /// <summary>
        /// Fixing Invalid Track And Playlist
        /// </summary>
        private void FixingInvalidTrackPlaylist()
        {
            // Repairs from the full status lists of the last scan instead of a caller's selection;
            // RebuildCDB calls it right after a fresh scan.
            if ((trackStatusList != null && trackStatusList.Count > 0) || (playlistStatusList != null && playlistStatusList.Count > 0))
            {
                bool CDBChanged = false;

                bool SqliteChanged = false;

                medialibParse.OpenDB();

                var unfixeList = trackStatusList.FindAll(t => { return t.NeedFixes && !t.Fixes; });

                if (unfixeList != null && unfixeList.Count > 0)
                {
                    var deleteList = unfixeList;

                    if (deleteList != null && deleteList.Count > 0)
                    {
                        foreach (var item in deleteList)
                        {
                            var track = iPod.Tracks.FindByDBId(item.ItemPid);

                            if (cdbTracks != null && track != null)
                            {
                                iPod.Tracks.Remove(track);
                                CDBChanged = true;
                            }
                            else
                            {
                                if (item.SqliteDBID != 0)
                                {
                                    medialibParse.DeleteTrackByPid(item.SqliteDBID, item.FilePath);
                                    SqliteChanged = true;
                                }
                                else
                                {
                                    iPod.FileSystem.DeleteFile(item.FilePath);
                                }
                            }
                        }
                    }
                }

                var fixeList = trackStatusList.FindAll(t => { return t.NeedFixes && t.Fixes; });

                if (fixeList != null && fixeList.Count > 0)
                {
                    if (!iPod.FileSystem.DirectoryExists(DeviceCacheFolderPath))
                    {
                        iPod.FileSystem.CreateDirectory(DeviceCacheFolderPath);
                    }

                    cacheTackMappingList = new List<MappingTrackDBID>();
                    MappingTrackDBID cacheTrackMapping = null;
                    // Unlike FixingInvalidTrack, there is no empty-path check before the cache
                    // name is built.
                    foreach (var item in fixeList)
                    {
                        cacheTrackMapping = new MappingTrackDBID();
                        cacheTrackMapping.PreviousDBID = item.ItemPid;

                        var extension = Path.GetExtension(item.FilePath);

                        var newfileName = DateTime.Now.ToString("yyyymmddHHmmssfff") + extension;

                        cacheTrackMapping.CacheFilePath = Path.Combine(DeviceCacheFolderPath, newfileName);

                        // Rename moves the file, so success is judged only by the parked copy
                        // existing. No separate delete of the original follows, and a failed
                        // rename keeps the entry.
                        iPod.FileSystem.Rename(item.FilePath, cacheTrackMapping.CacheFilePath);

                        if (iPod.FileSystem.FileExists(cacheTrackMapping.CacheFilePath))
                        {
                            cacheTrackMapping.CacheFileExsit = true;

                            cacheTackMappingList.Add(cacheTrackMapping);
                        }
                        else
                        {
                            cacheTrackMapping.CacheFileExsit = false;
                            continue;
                        }

                        cacheTrackMapping.MediaType = item.MeidaType;
                        cacheTrackMapping.HasArtwork = item.HasArtwork;
                        cacheTrackMapping.PurchasesArtworkPath = item.PurchasesArtworkPath;
                        cacheTrackMapping.NewTrackItem = item.NewTrackItem;

                        if (cacheTrackMapping.NewTrackItem != null)
                        {
                            cacheTrackMapping.NewTrackItem.FilePath = cacheTrackMapping.CacheFilePath;
                        }

                        // Records the SQLite playlists that held this track, as in
                        // FixingInvalidTrack.
                        var playlists = sqlitePlaylist.Where(sp => sp.TrackItems.Contains(item.ItemPid)).Select(sp => sp.DBID);

                        if (playlists != null && playlists.ToList().Count > 0)
                        {
                            cacheTrackMapping.PlaylisdPid = playlists.ToList();
                        }

                        // The old record is removed from the CDB, from SQLite, or as a file, as in
                        // FixingInvalidTrack.
                        var cdbTrack = iPod.Tracks.FindByDBId(item.ItemPid);

                        if (cdbTracks != null && cdbTrack != null)
                        {
                            iPod.Tracks.Remove(cdbTrack);
                            CDBChanged = true;
                        }
                        else
                        {
                            if (item.SqliteDBID != 0)
                            {
                                medialibParse.DeleteTrackByPid(item.SqliteDBID, item.FilePath);
                                SqliteChanged = true;
                            }
                            else
                            {
                                iPod.FileSystem.DeleteFile(item.FilePath);
                            }
                        }
                    }
                }

                // Rebuilt on every call, then filled by the same two playlist rules as
                // FixingInvalidTrack.
                cachePlaylistMappingList = new List<MappingPlaylistDBID>();

                MappingPlaylistDBID cachePlaylistMapping = null;

                if (playlistStatusList != null && playlistStatusList.Count > 0)
                {
                    foreach (var item in playlistStatusList)
                    {
                        if (item.CdbPlaylistExsit && !item.SqlitePlaylistExsit)
                        {
                            var playlist = iPod.Playlists.GetPlaylistById(item.ItemPid);

                            if (playlist != null)
                            {
                                iPod.Playlists.Remove(playlist, false);
                                CDBChanged = true;
                            }

                            cachePlaylistMapping = new MappingPlaylistDBID();
                            cachePlaylistMapping.PreviousDBID = item.ItemPid;
                            cachePlaylistMapping.TrackItemList = item.TrackItemList;
                            cachePlaylistMapping.PlaylistName = item.PlaylistName;

                            cachePlaylistMappingList.Add(cachePlaylistMapping);

                            if (iPod.Playlists.GetPlaylistByName(cachePlaylistMapping.PlaylistName) == null)
                            {
                                playlist = iPod.Playlists.Add(cachePlaylistMapping.PlaylistName);
                                cachePlaylistMapping.AfterDBID = playlist.Id;
                            }

                        }
                        else if (!item.CdbPlaylistExsit && item.SqlitePlaylistExsit)
                        {
                            cachePlaylistMapping = new MappingPlaylistDBID();
                            cachePlaylistMapping.PreviousDBID = item.ItemPid;
                            cachePlaylistMapping.TrackItemList = item.TrackItemList;
                            cachePlaylistMapping.PlaylistName = item.PlaylistName;

                            cachePlaylistMappingList.Add(cachePlaylistMapping);

                            medialibParse.DeletePlaylistByPid(item.ItemPid);

                            if (iPod.Playlists.GetPlaylistByName(cachePlaylistMapping.PlaylistName) == null)
                            {
                                var playlist = iPod.Playlists.Add(cachePlaylistMapping.PlaylistName);
                                cachePlaylistMapping.AfterDBID = playlist.Id;
                            }

                            SqliteChanged = true;
                        }
                    }
                }

                // SQLite is saved or closed here without a StartSync/EndSync bracket.
                if (SqliteChanged)
                {
                    medialibParse.Save();
                }
                else
                {
                    medialibParse.CloseDB();
                }

                // On AirSync the CDB save finishes in OnRepairSyncFinishedEvent, which then starts
                // re-adding parked files; a wired device saves and starts re-adding directly.
                if (CDBChanged)
                {
                    if (iPod.DeviceInfo.IsAirSync)
                    {
                        repairMedia = new AirSyncRepair(iPod, SyncCtrType.Other);
                        repairMedia.SyncFinishedEvent += new AirSyncRepair.SyncFinishedHandler(OnRepairSyncFinishedEvent);
                        repairMedia.StartSync();
                    }
                    else
                    {
                        iPod.StartSync();
                        iPod.SaveChanges();
                        iPod.EndSync();

                        //产生文件路径映射
                        RepairTrackMapping();
                    }
                }
                else
                {
                    // With no CDB change, parked files still go to RepairTrackMapping. Without
                    // them, a SQLite change is pushed by a Refresh sync on AirSync, or on a wired
                    // device by a StartSync/EndSync bracket with a 200 ms pause and no save call.
                    if (cacheTackMappingList == null || cacheTackMappingList.Count == 0)
                    {
                        if (SqliteChanged)
                        {
                            if (iPod.DeviceInfo.IsAirSync)
                            {
                                repairMedia = new AirSyncRepair(iPod, SyncCtrType.Refresh);
                                repairMedia.SyncFinishedEvent += new AirSyncRepair.SyncFinishedHandler(OnSyncFinishedEvent);
                                repairMedia.StartSync();
                            }
                            else
                            {
                                iPod.StartSync();

                                System.Threading.Thread.Sleep(200);

                                iPod.EndSync();
                            }
                        }
                    }
                    else
                    {
                        //产生文件路径映射
                        RepairTrackMapping();
                    }
                }
            }
        }
        /// <summary>
        /// Clean Invalid Track
        /// </summary>
        private void CleanInvalidTrack()
        {
            // Removes every status in trackStatusList. While cdbTracks is loaded, every item takes
            // the CDB Remove path, so the SQLite and file branches run only when the CDB snapshot
            // is null.
            if (trackStatusList != null && trackStatusList.Count > 0)
            {
                bool CDBChanged = false;

                bool SqliteChanged = false;

                medialibParse.OpenDB();

                foreach (var item in trackStatusList)
                {
                        var track = iPod.Tracks.FindByDBId(item.ItemPid);

                        if (cdbTracks != null)
                        {
                            iPod.Tracks.Remove(track);
                            CDBChanged = true;
                        }
                        else
                        {
                            if (item.SqliteDBID != 0)
                            {
                                medialibParse.DeleteTrackByPid(item.SqliteDBID, item.FilePath);
                                SqliteChanged = true;
                            }
                            else
                            {
                                iPod.FileSystem.DeleteFile(item.FilePath);
                            }
                        }
                }

                // SQLite is saved or closed without a sync bracket, as in
                // FixingInvalidTrackPlaylist.
                if (SqliteChanged)
                {
                    medialibParse.Save();
                }
                else
                {
                    medialibParse.CloseDB();
                }

                // With no CDB change, a SQLite change is pushed the same way as at the end of
                // FixingInvalidTrackPlaylist.
                if (CDBChanged)
                {
                    if (iPod.DeviceInfo.IsAirSync)
                    {
                        repairMedia = new AirSyncRepair(iPod, SyncCtrType.Other);
                        repairMedia.SyncFinishedEvent += new AirSyncRepair.SyncFinishedHandler(OnSyncFinishedEvent);
                        repairMedia.StartSync();
                    }
                    else
                    {
                        iPod.StartSync();
                        iPod.SaveChanges();
                        iPod.EndSync();
                    }
                }
                else
                {
                    if (SqliteChanged)
                    {
                        if (iPod.DeviceInfo.IsAirSync)
                        {
                            repairMedia = new AirSyncRepair(iPod, SyncCtrType.Refresh);
                            repairMedia.SyncFinishedEvent += new AirSyncRepair.SyncFinishedHandler(OnSyncFinishedEvent);
                            repairMedia.StartSync();
                        }
                        else
                        {
                            iPod.StartSync();

                            System.Threading.Thread.Sleep(200);

                            iPod.EndSync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finish handler for the Other syncs started by the two fixing methods; after a 200 ms
        /// pause it starts re-adding parked files.
        /// </summary>
        private void OnRepairSyncFinishedEvent()
        {
            if (iPod.DeviceInfo.IsAirSync && repairMedia != null)
            {
                // This handler is removed, so a further finish signal does not rerun the re-add.
                repairMedia.SyncFinishedEvent -= new AirSyncRepair.SyncFinishedHandler(OnRepairSyncFinishedEvent);
            }

            System.Threading.Thread.Sleep(200);

            RepairTrackMapping();
        }

        /// <summary>
        /// Starts the object that re-adds parked files: an AddFile AirSync on wireless devices,
        /// RepairMediaFile otherwise. It attaches six forwarding handlers, which
        /// OnMediaRepairCompleteEvent removes again.
        /// </summary>
        private void RepairTrackMapping()
        {
            if (cacheTackMappingList != null && cacheTackMappingList.Count > 0)
            {
                if (iPod.DeviceInfo.IsAirSync)
                {
                    repairMedia = new AirSyncRepair(iPod, cacheTackMappingList, cachePlaylistMappingList, SyncCtrType.AddFile, false);
                }
                else
                {
                    repairMedia = new RepairMediaFile(iPod, cacheTackMappingList, cachePlaylistMappingList);
                }

                // All handlers are attached before startProgress, so events raised as soon as
                // progress starts reach them.
                repairMedia.MediaRepairMessageEvent += new AbstractRepareMeida.MediaRepairMessageHandler(OnMediaRepairMessageEvent);
                repairMedia.CounterCompletedEvent += new AbstractRepareMeida.CounterCompletedHandler(OnCounterCompletedEvent);
                repairMedia.TrackCreateCompletedEvent += new AbstractRepareMeida.TrackCreateCompletedHandler(OnTrackCreateCompletedEvent);
                repairMedia.TrackFileIsExistEvent += new AbstractRepareMeida.TrackFileIsExistHandler(OnTrackFileIsExistEvent);
                repairMedia.MediaRepairCompleteEvent += new AbstractRepareMeida.MediaRepairCompleteHandle(OnMediaRepairCompleteEvent);
                repairMedia.CancelRepairEvent += new AbstractRepareMeida.CancelRepairHandler(OnCancelRepairEvent);

                repairMedia.startProgress();
            }
        }

        /// <summary>
        /// Completion of the AddFile AirSync started directly by FixingInvalidTrack. It detaches
        /// its two handlers and forwards the counts, and it pauses after notifying, whereas the
        /// other finish handlers pause before.
        /// </summary>
        private void OnRepairAllCompleteEvent(int TotalItem, int SuccessItem)
        {
            if (iPod.DeviceInfo.IsAirSync && repairMedia != null)
            {
                repairMedia.MediaRepairMessageEvent -= new AbstractRepareMeida.MediaRepairMessageHandler(OnRepairMessageEvent);
                repairMedia.MediaRepairCompleteEvent -= new AbstractRepareMeida.MediaRepairCompleteHandle(OnRepairAllCompleteEvent);
            }

            if (MediaRepairAllCompleteEvent != null)
            {
                MediaRepairAllCompleteEvent(TotalItem, SuccessItem);
            }

            System.Threading.Thread.Sleep(200);
        }

        /// <summary>
        /// Forwards the AddFile sync's messages to MediaRepairProgressEvent unchanged.
        /// </summary>
        private void OnRepairMessageEvent(string MessageID, params object[] parms)
        {
            if (MediaRepairProgressEvent != null)
            {
                MediaRepairProgressEvent(MessageID, parms);
            }
        }

        /// <summary>
        /// rebuild cdb
        /// </summary>
        public void RebuildCDB()
        {
            // Replaces the device's iTunesCDB with a copy unpacked from the program's embedded
            // resources and deletes the unpacked copy. It then rescans and repairs against the new
            // database.
            var unpackPath = GarviVo.UnpackEmbeddedResource("iTunesCDB", true);

            var devicePath = iPod.FileSystem.CombinePath(iPod.FileSystem.ITunesFolderPath, "iTunesCDB");

            iPod.FileSystem.CopyFileToDevice(unpackPath, devicePath);

            GarviVo.RemoveUnpackedEmbeddedResource("iTunesCDB", true);

            // The scan comes first because FixingInvalidTrackPlaylist reads the status lists that
            // the scan rebuilds.
            CheckTrackPlaylistValidity();

            FixingInvalidTrackPlaylist();
        }

        /// <summary>
        /// Routes the repair object's messages to ProgressMessageEvent, while counter messages
        /// below go to MediaRepairProgressEvent.
        /// </summary>
        private void OnMediaRepairMessageEvent(string MessageID, params object[] parms)
        {
            OnProgressMessageEvent(MessageID, parms);
        }

        private void OnCounterCompletedEvent(string MessageID, params object[] parms)
        {
            OnMediaRepairProgressEvent(MessageID, parms);
        }

        private void OnTrackCreateCompletedEvent(Track track, MappingTrackDBID repairMapping)
        {
            OnMediaRepairTrackCreateCompletedEvent(track, repairMapping);
        }

        private void OnTrackFileIsExistEvent(bool IsExist, int TrackId)
        {
            OnMediaRepairTrackFileIsExistEvent(IsExist, TrackId);
        }

        /// <summary>
        /// Detaches all six handlers from the current repairMedia before reporting, so the object
        /// set up by RepairTrackMapping stops forwarding once it completes.
        /// </summary>
        private void OnMediaRepairCompleteEvent(int TotalItem, int SuccessItem)
        {
            repairMedia.MediaRepairMessageEvent -= new AbstractRepareMeida.MediaRepairMessageHandler(OnMediaRepairMessageEvent);
            repairMedia.CounterCompletedEvent -= new AbstractRepareMeida.CounterCompletedHandler(OnCounterCompletedEvent);
            repairMedia.TrackCreateCompletedEvent -= new AbstractRepareMeida.TrackCreateCompletedHandler(OnTrackCreateCompletedEvent);
            repairMedia.TrackFileIsExistEvent -= new AbstractRepareMeida.TrackFileIsExistHandler(OnTrackFileIsExistEvent);
            repairMedia.MediaRepairCompleteEvent -= new AbstractRepareMeida.MediaRepairCompleteHandle(OnMediaRepairCompleteEvent);
            repairMedia.CancelRepairEvent -= new AbstractRepareMeida.CancelRepairHandler(OnCancelRepairEvent);

            OnMediaRepairAllCompleteEvent(TotalItem, SuccessItem);
        }

        private void OnCancelRepairEvent()
        {
            OnMediaRepairCancelRepairEvent();
        }

        /// <summary>
        /// OnProgressMessageEvent
        /// </summary>
        /// <param name="MessageID"></param>
        /// <param name="parms"></param>
        private void OnProgressMessageEvent(string MessageID, params object[] parms)
        {
            // Every public event is raised behind a null check like this one, so raising it with
            // no subscribers does nothing.
            if (ProgressMessageEvent != null)
            {
                ProgressMessageEvent(MessageID, parms);
            }
        }

        /// <summary>
        /// OnScanSqliteProgressEvent
        /// </summary>
        /// <param name="searchedCount"></param>
        /// <param name="currentIndex"></param>
        /// <param name="totalCount"></param>
        private void OnScanSqliteProgressEvent(int searchedCount, int currentIndex, int totalCount)
        {
            if (ScanSqliteProgressEvent != null)
            {
                ScanSqliteProgressEvent(searchedCount, currentIndex, totalCount);
            }
        }

        /// <summary>
        /// OnScanCDBProgressEvent
        /// </summary>
        /// <param name="searchedCount"></param>
        /// <param name="currentIndex"></param>
        /// <param name="totalCount"></param>
        private void OnScanCDBProgressEvent(int searchedCount, int currentIndex, int totalCount)
        {
            if (ScanCDBProgressEvent != null)
            {
                ScanCDBProgressEvent(searchedCount, currentIndex, totalCount);
            }
        }

        /// <summary>
        /// OnScanMediaFolderProgressEvent
        /// </summary>
        /// <param name="searchedCount"></param>
        /// <param name="currentIndex"></param>
        /// <param name="totalCount"></param>
        private void OnScanMediaFolderProgressEvent(int searchedCount, int currentIndex, int totalCount)
        {
            if (ScanMediaFolderProgressEvent != null)
            {
                ScanMediaFolderProgressEvent(searchedCount, currentIndex, totalCount);
            }
        }

        /// <summary>
        /// OnMediaRepairProgressEvent
        /// </summary>
        /// <param name="MessageID"></param>
        /// <param name="parms"></param>
        private void OnMediaRepairProgressEvent(string MessageID, params object[] parms)
        {
            if (MediaRepairProgressEvent != null)
            {
                MediaRepairProgressEvent(MessageID, parms);
            }
        }

        private void OnMediaRepairTrackCreateCompletedEvent(Track track, MappingTrackDBID repairMapping)
        {
            if (MediaRepairTrackCreateCompletedEvent != null)
            {
                MediaRepairTrackCreateCompletedEvent(track, repairMapping);
            }
        }

        private void OnMediaRepairTrackFileIsExistEvent(bool IsExist, int TrackId)
        {
            if (MediaRepairTrackFileIsExistEvent != null)
            {
                MediaRepairTrackFileIsExistEvent(IsExist, TrackId);
            }
        }

        private void OnMediaRepairCancelRepairEvent()
        {
            if (MediaRepairCancelRepairEvent != null)
            {
                MediaRepairCancelRepairEvent();
            }
        }

        private void OnMediaRepairAllCompleteEvent(int TotalItem, int SuccessItem)
        {
            if (MediaRepairAllCompleteEvent != null)
            {
                MediaRepairAllCompleteEvent(TotalItem, SuccessItem);
            }
        }

        /// <summary>
        /// Maps a SQLite rating to the 0–5 value passed to IPodRating: 100→5, 80→4, 60→3, 40→2,
        /// 20→1. Any other value, such as 0, 50 or 90, gives 0.
        /// </summary>
        private int ConvertRatingValue(int value)
        {
            if (value == 100)
            {
                return 5;
            }
            else if (value == 80)
            {
                return 4;
            }
            else if (value == 60)
            {
                return 3;
            }
            else if (value == 40)
            {
                return 2;
            }
            else if (value == 20)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}

/*
 * Copies media from a connected iPod into the local iTunes library and then adds the matching
 * playlists there. A constructor fixes the mode: Rebuild for the whole device or for chosen
 * playlists, Tracks for a given track list, or SinglePlaylist for one device playlist picked by
 * Id. BeforeProgress loads the parsed library file and the iTunes application object and attaches
 * progress handlers. DoProgress then runs PrepareData to fill TrackList and PlaylistDiscList,
 * PreparTransportFile to split tracks into new files to copy and ones the library already has, a
 * copy loop that imports copied files in batches of ten, and finally the playlist import. The
 * application object is static, so all exporters share it and its events; OnFinshEvent releases it
 * and detaches this instance's handlers, and several steps block on detailCollectedEvent until it
 * is signalled after a notice or popup.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ToolsHelper.Tool;
using ToolsHelper.RegisterInfo;
using GarviVo.Parsers.iTunesDB;
using iTunesAnalyze.LibraryAnalyze;
using GarviVo.CommonEnum;
using iTunesAnalyze.LibraryWriteData;
using GarviVo.Util;

namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// Progress task derived from AbstractProgress; pod, ResultList, threadBreak,
    /// detailCollectedEvent, the item counters and the success and exist counts used below are
    /// inherited members.
    /// </summary>
    public class iTunesLibExporter : AbstractProgress
    {
        #region Event
        /// <summary>
        /// MessID is a message key, such as the one PrepareData raises; parms carries format
        /// arguments and is passed as null there.
        /// </summary>
        public delegate void SystemPlaylistNoticeHandler(string MessID, params object[] parms);
        /// <summary>
        /// PrepareData raises this when the chosen playlist shares its name with a library playlist
        /// whose Distinguishedkind is above zero. It then waits on detailCollectedEvent, so the
        /// export thread stays blocked until that event is signalled.
        /// </summary>
        public event SystemPlaylistNoticeHandler SystemPlaylistNoticeEvent;
        #endregion

        #region Field

        /// <summary>
        /// Target folder for copied files. It is created when missing, and an empty value makes
        /// DoProgress use the iTunes music folder instead.
        /// </summary>
        protected string LocalSaveFolderPath = "";
        /// <summary>
        /// Static, so one application object is shared by every exporter; LoadiTunesLib and both
        /// import methods assign it, and BeforeProgress attaches this instance's handlers to its
        /// events.
        /// </summary>
        protected static iTunesAppClass itunesApp;
        /// <summary>
        /// Parsed snapshot of the iTunes Library.itl file. Its tracks drive duplicate detection and
        /// its playlists the system-playlist check; null when the file never appeared.
        /// </summary>
        protected iTunesAnalyze.LibraryAnalyze.Library iTuneslib;

        /// <summary>
        /// Tracks to export. The Tracks constructors supply it directly, otherwise PrepareData
        /// fills it; when it is null or empty DoProgress copies and imports nothing.
        /// </summary>
        List<Track> TrackList;
        /// <summary>
        /// One descriptor per playlist to create in iTunes, built by SearchAllPlaylist or
        /// PrepareData. It stays null or empty when no playlist is to be added, and DoProgress then
        /// skips the playlist import.
        /// </summary>
        List<PlaylistDiscrible> PlaylistDiscList;
        /// <summary>
        /// Device playlist Id for the single-playlist mode. Zero means none, and PrepareData then
        /// leaves TrackList as the constructor set it.
        /// </summary>
        long PlaylistId;
        protected ExportTypeEnum exportTypeEnum;
        /// <summary>
        /// Passed by reference to the playlist import and reported in the completion message.
        /// </summary>
        int PlaylistSucessCount;
        /// <summary>
        /// Read by PrepareData after the wait that follows SystemPlaylistNoticeEvent; only when
        /// true is a descriptor made for a playlist whose name clashes with a library playlist.
        /// </summary>
        bool NewCreate;
        /// <summary>
        /// Device playlists chosen by the caller; null in the whole-device constructors.
        /// </summary>
        List<Playlist> Playlists;
        /// <summary>
        /// True selects every device track and every user-defined device playlist; false limits the
        /// export to Playlists.
        /// </summary>
        bool IsRebuild;
        /// <summary>
        /// Forwarded to ImportFilesToLibrary together with each file's play count, rating and
        /// last-played date.
        /// </summary>
        protected bool ContainRatingAndPlayCount;
        /// <summary>
        /// Three states: null until the first failed file import, then fixed for the rest of this
        /// exporter's life from the installed iTunes version. It decides both whether the access
        /// popup may show and how batch results are recorded.
        /// </summary>
        private bool? PopWindow = null;
        /// <summary>
        /// Counts access-failure popups. Both import methods show the popup only while this is
        /// below one, so at most one appears per DoProgress run, which resets it to zero.
        /// </summary>
        protected int ShowAccessFailed = 0;//是否显示访问失败
        #endregion

        #region Construct
        /// <summary>
        /// 导出全部
        /// </summary>
        /// <param name="identify">序列号</param>
        /// <param name="localSaveFolderPath">保存路径</param>
        public iTunesLibExporter(string identify, string localSaveFolderPath)
        {
            // Looked up by serial number; a null device makes BeforeProgress return false.
            this.pod = CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.Playlists = null;
            // With IsRebuild true and Playlists null, PrepareData exports every device track
            // except books, ringtones and PDF books, and SearchAllPlaylist takes all user-defined
            // device playlists.
            this.IsRebuild = true;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.exportTypeEnum = ExportTypeEnum.Rebuild;
        }

        /// <summary>
        /// 导出全部
        /// </summary>
        /// <param name="identify">序列号</param>
        /// <param name="localSaveFolderPath">保存路径</param>
        /// <param name="containRatingAndPlayCount">包含评分和播放次数</param>
        public iTunesLibExporter(string identify, string localSaveFolderPath, bool containRatingAndPlayCount)
        {
            this.pod = CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.Playlists = null;
            this.IsRebuild = true;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.ContainRatingAndPlayCount = containRatingAndPlayCount;
            this.exportTypeEnum = ExportTypeEnum.Rebuild;
        }

        /// <summary>
        /// 导出指定歌单的媒体文件(单选和多选)
        /// </summary>
        public iTunesLibExporter(string identify, List<Playlist> playlists, string localSaveFolderPath)
        {
            this.pod = CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.Playlists = playlists;
            // IsRebuild false: PrepareData collects only the tracks of the given playlists, each
            // track once.
            this.IsRebuild = false;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.exportTypeEnum = ExportTypeEnum.Rebuild;
        }

        /// <summary>
        /// 导出指定歌单的媒体文件(单选和多选)
        /// </summary>
        /// <param name="containRatingAndPlayCount">包含评分和播放次数</param>
        public iTunesLibExporter(string identify, List<Playlist> playlists, string localSaveFolderPath, bool containRatingAndPlayCount)
        {
            this.pod = CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.Playlists = playlists;
            this.IsRebuild = false;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.ContainRatingAndPlayCount = containRatingAndPlayCount;
            this.exportTypeEnum = ExportTypeEnum.Rebuild;
        }

        /// <summary>
        /// 导出和多音轨一样的媒体文件
        /// </summary>
        public iTunesLibExporter(string identify, List<Track> trackList, string localSaveFolderPath)
        {
            this.pod = CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            // TrackList is taken as given; PlaylistId stays zero, so PrepareData changes nothing
            // here and no playlist descriptor is made.
            this.TrackList = trackList;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.exportTypeEnum = ExportTypeEnum.Tracks;
        }

        /// <summary>
        /// 导出和多音轨一样的媒体文件
        /// </summary>
        /// <param name="containRatingAndPlayCount">包含评分和播放次数</param>
        public iTunesLibExporter(string identify, List<Track> trackList, string localSaveFolderPath, bool containRatingAndPlayCount)
        {
            this.pod = CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.TrackList = trackList;
            this.ContainRatingAndPlayCount = containRatingAndPlayCount;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.exportTypeEnum = ExportTypeEnum.Tracks;
        }

        /// <summary>
        /// 导出iPod上特定的播放列表到iTunes
        /// </summary>
        public iTunesLibExporter(string identify, long playlistId, string localSaveFolderPath)
        {
            this.pod = CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            // When non-zero it must match a device playlist Id, because PrepareData takes the
            // match with First, which throws on an empty sequence.
            this.PlaylistId = playlistId;
            this.LocalSaveFolderPath = localSaveFolderPath;
            // PrepareData reads the playlist's tracks for SinglePlaylist as for Tracks with a
            // PlaylistId.
            this.exportTypeEnum = ExportTypeEnum.SinglePlaylist;
        }

        /// <summary>
        /// 导出iPod上特定的播放列表到iTunes
        /// </summary>
        public iTunesLibExporter(string identify, long playlistId, string localSaveFolderPath, bool containRatingAndPlayCount)
        {
            this.pod = CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.PlaylistId = playlistId;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.ContainRatingAndPlayCount = containRatingAndPlayCount;
            this.exportTypeEnum = ExportTypeEnum.SinglePlaylist;
        }
        #endregion
        #region Method

        #region Override

        #region Progress
        /// <summary>
        /// Returns true only when the device exists and is undamaged, CheckShareExporterInfo
        /// passes, and both the parsed library and the application object are available.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (pod != null)
            {
                if (pod.MediaDamage)
                {
                    // A damaged device database stops the export before any sync starts; the popup
                    // names the device.
                    OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, new object[] { pod.DeviceInfo.DeviceName });
                    return false;
                }

                if (CheckShareExporterInfo())
                {
                    // The device sync starts before the library is loaded, so every false return
                    // after this point must end it again, as the branch below does.
                    pod.StartSync();
                    OnProgressTextBoxEvent("MSG_ItunesLib_Accessing_Library");
                    // closeHandle false keeps the iTunes application open, since the imports later
                    // need it.
                    iTuneslib = LoadiTunesLib(false);

                    // Both objects are needed: the library is used for duplicate checks, and the
                    // application for the imports. Without them the sync is ended again, and the
                    // copy handlers are attached only after this check.
                    if (itunesApp == null || iTuneslib == null)
                    {
                        OnProgressTextBoxEvent("MSG_ItunesLib_Wait_For_Opening");
                        pod.EndSync();
                        return false;
                    }
                    // These device copy handlers are detached at the end of DoProgress, inside its
                    // main branch.
                    pod.FileSystem.FileCopyProgress += new IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                    pod.FileSystem.SyncCancelled += new EventHandler(OnSyncCancelled);

                    // Handlers on the shared application object; RemoveEvent detaches them from
                    // OnFinshEvent.
                    itunesApp.ProssgerMessageEvent += new iTunesAnalyze.LibraryWriteData.iTunesAppClass.ProssgerMessageHandler(OnProssgerMessageEvent);
                    itunesApp.CopyFilePrssagerEvent += new iTunesAnalyze.LibraryWriteData.iTunesAppClass.CopyFileProssgerHandler(OnCopyFilePrssagerEvent);
                    itunesApp.FinshEvent += new iTunesAnalyze.LibraryWriteData.iTunesAppClass.FinshHandler(OnFinshEvent);

                    return true;
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// EndSync runs at the end of every run that does not throw, whether or not anything was
        /// exported.
        /// </summary>
        protected override void DoProgress()
        {
            if (PrepareData())
            {
                // A fresh run, so the access-failure popup may be shown once again.
                ShowAccessFailed = 0;
                string ExportLocalPath = "";
                #region 获取导出到wondows上的那个位置
                // An explicit target folder takes precedence and is created when needed.
                if (!string.IsNullOrEmpty(LocalSaveFolderPath))
                {
                    if (!Directory.Exists(LocalSaveFolderPath))
                    {
                        Directory.CreateDirectory(LocalSaveFolderPath);
                    }
                    ExportLocalPath = LocalSaveFolderPath;
                }
                else
                {
                    // Otherwise the iTunes music folder is used. If that is empty and no library
                    // file exists yet, the library is loaded with closeHandle true, which waits
                    // for the file and, once it is parsed, closes iTunes; then the folder is read
                    // again.
                    ExportLocalPath = iTunesAppClass.GetiTunesMusicFolder();
                    if (string.IsNullOrEmpty(ExportLocalPath) &&
                        !File.Exists(iTunesAnalyze.Util.UtilTool.ReadiTunesMuiscFolder() + "\\iTunes\\iTunes Library.itl"))
                    {
                        OnFileProgressMessageEvent("MSG_ItunesLib_Init_Lib");
                        iTuneslib = LoadiTunesLib(true);
                        ExportLocalPath = iTunesAppClass.GetiTunesMusicFolder();
                    }
                }
                #endregion

                // Free space is checked on the drive holding the target. driveinfo is null only
                // for an empty path, and the block below requires a non-empty path, so it is set
                // wherever it is used.
                DriveInfo driveinfo = string.IsNullOrEmpty(ExportLocalPath) ? null : new DriveInfo(Path.GetPathRoot(ExportLocalPath).ToString());
                long AvailableFreeSpace = 0;
                // Nothing is copied or imported unless the device, a non-empty TrackList and a
                // target path are all present.
                if (pod != null && TrackList != null && TrackList.Count() > 0 && !string.IsNullOrEmpty(ExportLocalPath))
                {
                    int ImportItunesCount = 0;
                    OnFileProgressMessageEvent("MSG_COM_Detect_Data");
                    List<ImportFileDiscrible> CopyFileDiscribleList = new List<ImportFileDiscrible>();
                    List<UnitFileEntity> UnitFilePath = new List<UnitFileEntity>();
                    // Fills CopyFileDiscribleList with one entry per track to copy or per track
                    // already in the library, imports any queued library files itself and raises
                    // ImportItunesCount; UnitFilePath comes back empty.
                    PreparTransportFile(ref ExportLocalPath, ref CopyFileDiscribleList, ref UnitFilePath, ref ImportItunesCount);

                    // Copying runs only when preparation produced entries and was not cancelled;
                    // the playlist step below runs either way.
                    if (CopyFileDiscribleList != null && CopyFileDiscribleList.Count() > 0 && !threadBreak)
                    {
                        //检测列表文件大小
                        TotalItem = CopyFileDiscribleList.FindAll(p => p.IsCopy == true).Count();
                        // Only entries marked IsCopy are copied. Their FilePath was already joined
                        // with the drive letter, and Path.Combine returns the second path
                        // unchanged when it is rooted.
                        var copylist = CopyFileDiscribleList.Where(p => p.IsCopy == true).Select(
                           p => Path.Combine(pod.FileSystem.DriveLetter, p.FilePath));
                        List<string> needcopysourceFilelist = null;
                        if (copylist != null)
                        {
                            needcopysourceFilelist = copylist.ToList();
                            if (needcopysourceFilelist != null && needcopysourceFilelist.Count > 0)
                            {
                                // Total bytes for progress; a file whose length cannot be read
                                // adds nothing.
                                this.transTotalSize = 0;
                                foreach (string item in needcopysourceFilelist)
                                {
                                    try
                                    {
                                        this.transTotalSize += pod.FileSystem.GetFileLength(item);
                                    }
                                    catch
                                    {
                                        this.transTotalSize = this.transTotalSize;
                                    }
                                }
                            }
                        }
                        // Started only once the byte total is known, just before the copy loop.
                        CalculateTimer.Start();
                        long FreeSpace = 0;
                        // CurrentItem was used by PreparTransportFile for the analysis pass; from
                        // here it counts copies started, against TotalItem.
                        CurrentItem = 0;
                        foreach (ImportFileDiscrible item in CopyFileDiscribleList)
                        {
                            // Cancellation stops before the next file; files already copied but
                            // still in UnitFilePath are not imported, because the final import
                            // below is skipped too.
                            if (this.threadBreak == true)
                            {
                                break;
                            }
                            // Entries not marked IsCopy are already in the library and were
                            // handled during preparation, so only a message is shown.
                            if (item.IsCopy == false)
                            {
                                this.OnFileProgressMessageEvent("MSG_COM_File_Already_Exists", Path.GetFileName(item.FilePath));
                                continue;
                            }
                            // The device file vanished after preparation: it is counted as
                            // ignored, recorded as not existing, and CurrentItem is not advanced.
                            if (this.pod.FileSystem.FileExists(Path.Combine(pod.FileSystem.DriveLetter, item.FilePath)) == false)
                            {
                                ResultList.MediaIgnoreCount += 1;
                                var fileName = item.TrackName + new FileInfo(item.FilePath).Extension;
                                ResultList.RecordReult(fileName, ResultTypeEnum.NotExist, "MSG_TranResult_Failed_Not_Existed");
                                this.OnProgressTextBoxEvent("MSG_COM_File_Not_Exist", item.TrackName + new FileInfo(item.FilePath).Extension);
                                continue;
                            }

                            #region 判断空间是否满了
                            // Each file is checked against current free space right before its
                            // copy; FreeSpace holds the file's size. If free space is at or below
                            // it, copying stops and every file not yet started, this one included,
                            // counts as failed: with TotalItem 20 and CurrentItem 5, 15 failures
                            // are added.
                            AvailableFreeSpace = driveinfo.AvailableFreeSpace;
                            FreeSpace = pod.FileSystem.GetFileLength(Path.Combine(pod.FileSystem.DriveLetter, item.FilePath));

                            if (AvailableFreeSpace <= FreeSpace)
                            {
                                OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Remind, new object[] { driveinfo.Name });
                                faildCount += TotalItem - CurrentItem;
                                ResultList.MediaFaildCount += TotalItem - CurrentItem;
                                ResultList.RecordReult(item.TrackName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", driveinfo.Name);
                                ToolsHelper.SysLog.LogMessager.WriteDebug("Drive OutofSpace");
                                break;
                            }
                            #endregion

                            CurrentItem++;
                            OnFileProgressMessageEvent("MSG_COM_Copying_File", Path.GetFileName(item.DestFilePath));
                            OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);
                            try
                            {
                                // The destination goes through GetAvailablePath again just before
                                // the copy, after earlier files in this loop have been written.
                                item.DestFilePath = ToolsHelper.Tool.CommonTools.GetAvailablePath(item.DestFilePath.ToString());
                                this.pod.FileSystem.CopyFileFromDevice(item.FilePath.ToString(), item.DestFilePath.ToString());
                                #region 临时代码

                                // Log lines only; they do not affect the result.
                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Copy {0} to {1}", item.TrackName + new FileInfo(item.FilePath).Extension, item.DestFilePath.ToString()));
                                if (File.Exists(item.DestFilePath.ToString()))
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("local file {0} exsit", item.DestFilePath.ToString()));
                                }
                                else
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("local file {0} not exsit", item.DestFilePath.ToString()));
                                }
                                #endregion
                                // Only a file whose copy returned without an exception joins the
                                // import batch, carrying the device play count, rating and
                                // last-played date.
                                UnitFilePath.Add(new UnitFileEntity() { FileaPth = item.DestFilePath, PlayedCount = item.PlayedCount, Rating = item.Rating, PlayedDate = item.PlayedDate });
                            }
                            catch (Exception ex)
                            {
                                // A failed copy leaves no partial file behind. The byte total is
                                // lowered by the file's size and raised by the part already
                                // copied, so it matches what was actually moved.
                                if (File.Exists(item.DestFilePath))
                                {
                                    try
                                    {
                                        File.Delete(item.DestFilePath);
                                    }
                                    catch { }
                                }
                                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                                transTotalSize -= this.currentFileSize;
                                transTotalSize += this.currentFileCopidSize;
                                // One popup per failed file; the loop goes on with the next entry.
                                OnProgressPopupEvent("MSG_COM_Transfer_Failed", ErrorLevelEnum.Remind, new object[] { Path.GetFileName(item.FilePath) });
                            }

                            // Imports run once the batch holds ten files, not after each copy.
                            if (UnitFilePath.Count < 10) continue;

                            // Adds the batch size to the running count shown as count/TotalItem,
                            // hands the batch to iTunes and empties it for the next ten.
                            ImportItunesCount = ImportItunesCount + UnitFilePath.Count;
                            OnProgressTextBoxEvent("MSG_ItunesLib_Add_Item", ImportItunesCount.ToString() + "/" + TotalItem.ToString());
                            ImportFilesToiTunesLib(UnitFilePath);
                            UnitFilePath.Clear();
                            System.GC.Collect();
                        }


                        // The remainder below ten is imported after the loop unless cancelled;
                        // with 23 copied files, imports happen after the 10th and 20th copies and
                        // here for the last 3.
                        if (!this.threadBreak)
                        {
                            if (UnitFilePath.Count > 0)
                            {
                                ImportItunesCount = ImportItunesCount + UnitFilePath.Count;
                                OnFileProgressMessageEvent("MSG_ItunesLib_Add_Item", ImportItunesCount.ToString() + "/" + TotalItem.ToString());
                                ImportFilesToiTunesLib(UnitFilePath);
                                UnitFilePath.Clear();
                                System.GC.Collect();
                            }
                        }
                    }
                    OnFileProgressMessageEvent("MSG_COM_Update_DataBase");
                    // Playlists are added only when not cancelled and descriptors exist, and their
                    // outcome is then recorded. In this branch OnFinshEvent is not called here; it
                    // runs only if the application raises FinshEvent, to which BeforeProgress
                    // attached it.
                    if (!this.threadBreak && PlaylistDiscList != null && PlaylistDiscList.Count > 0)
                    {
                        OnProgressTextBoxEvent("MSG_COM_Adding_Playlist_ToItunes");
                        ImportPlaylistToiTunesLib(PlaylistDiscList, CopyFileDiscribleList, ref PlaylistSucessCount);
                        CreatePlaylistSuccessResult(PlaylistDiscList);
                    }
                    else
                    {
                        // Without a playlist step the completion handler is called directly,
                        // releasing the application object and reporting the counts.
                        OnFinshEvent();
                    }

                    // Removing with a new delegate instance works because delegates compare equal
                    // when target and method match.
                    pod.FileSystem.FileCopyProgress -= new IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                    pod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);
                }
            }
            EndSync();
        }
        #endregion
        #endregion
        /// <summary>
        /// 将所有传输的结果记录
        /// </summary>
        protected virtual void CreateSuccessResults(List<UnitFileEntity> UnitFilePath, List<UnitFileEntity> SuccessFilepath)
        {
            string filepath = "";
            // Records one result per file in a batch: files in SuccessFilepath as successes, the
            // rest of UnitFilePath as failures; an empty batch records nothing.
            if (UnitFilePath.Count > 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("unit import count is {0}, success count is {1}", UnitFilePath.Count, SuccessFilepath == null ? 0 : SuccessFilepath.Count));
                List<UnitFileEntity> FaildList = null;
                try
                {
                    // Except uses UnitFileEntity's own equality. If SuccessFilepath is null,
                    // Except throws, the catch leaves FaildList null, and no failure is recorded.
                    FaildList = UnitFilePath.Except(SuccessFilepath).ToList();
                }
                catch { }

                if (SuccessFilepath != null && SuccessFilepath.Count > 0)
                {
                    foreach (UnitFileEntity item in SuccessFilepath)
                    {
                        filepath = item.FileaPth;
                        if (filepath != null)
                        {
                            // Takes the text after the last backslash: "D:\\Music\\Song.mp3" gives
                            // "\\Song.mp3", then "Song.mp3"; a path without a backslash is kept
                            // whole.
                            string filename = filepath.Substring(filepath.LastIndexOf("\\") >= 0 ? filepath.LastIndexOf("\\") : 0).Replace("\\", "");
                            ResultList.MediaSuccessCount += 1;
                            ResultList.RecordReult(filename, ResultTypeEnum.Success, "MSG_TranResult_Success");
                        }
                    }
                }

                if (FaildList != null && FaildList.Count > 0)
                {
                    foreach (UnitFileEntity item in FaildList)
                    {
                        filepath = item.FileaPth;
                        if (filepath != null)
                        {
                            string filename = filepath.Substring(filepath.LastIndexOf("\\") >= 0 ? filepath.LastIndexOf("\\") : 0).Replace("\\", "");
                            ResultList.MediaFaildCount += 1;
                            ResultList.RecordReult(filename, ResultTypeEnum.Failed, "MSG_PlaylistResult_Failed");
                            // The file at a failed entry's path is deleted from disk when present.
                            if (File.Exists(filepath))
                            {
                                try
                                {
                                    File.Delete(filepath);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// IsSuccess is read as a three-way code: 1 counts a created playlist, 0 one that already
        /// existed, any other value a failure, so each descriptor adds to exactly one counter.
        /// </summary>
        private void CreatePlaylistSuccessResult(List<PlaylistDiscrible> PlaylisyDisc)
        {
            foreach (PlaylistDiscrible item in PlaylisyDisc)
            {
                if (item.IsSuccess == 1)
                {
                    ResultList.PlaylistSuccessCount += 1;
                    ResultList.RecordPlaylistReult(item.PlaylistName, ResultTypeEnum.Success, "MSG_PlaylistResult_Success");
                }
                else if (item.IsSuccess == 0)
                {
                    ResultList.PlaylistExsitCount += 1;
                    ResultList.RecordPlaylistReult(item.PlaylistName, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed");
                }
                else
                {
                    ResultList.PlaylistFaildCount += 1;
                    ResultList.RecordPlaylistReult(item.PlaylistName, ResultTypeEnum.Failed, "MSG_PlaylistResult_Failed");
                }
            }
        }

        #region 数据准备
        /// <summary>
        /// 数据准备
        /// </summary>
        private bool PrepareData()
        {
            // The only value returned is true, so DoProgress continues and decides by TrackList
            // whether there is anything to copy.
            if (exportTypeEnum == ExportTypeEnum.Rebuild)
            {
                // Playlist descriptors need the parsed library; without it none are built and only
                // tracks are exported.
                if (iTuneslib != null)
                {
                    SearchAllPlaylist();
                }

                if (IsRebuild)
                {
                    // Books, ringtones and PDF books are left out in every mode.
                    var temptracks = pod.Tracks.BindingList.Where(t => t.MediaType != MediaType.Books && t.MediaType != MediaType.Ringtone && t.MediaType != MediaType.PDFBooks);
                    TrackList = temptracks == null ? null : temptracks.ToList();
                }
                else if (Playlists != null && Playlists.Count() > 0)
                {
                    // The tracks of each chosen playlist are appended in turn; a playlist with no
                    // exportable track adds nothing.
                    foreach (Playlist item in Playlists)
                    {
                        var temptrack = item.Tracks.Where(t => t.MediaType != MediaType.Books && t.MediaType != MediaType.Ringtone && t.MediaType != MediaType.PDFBooks);//歌单下的播放单曲
                        if (temptrack != null && temptrack.Count() > 0)
                        {
                            if (TrackList == null)
                            {
                                TrackList = new List<Track>();
                            }
                            this.TrackList.AddRange(temptrack.ToList());
                            ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("{0} contain {1} count", item.Name, temptrack.Count()));
                        }
                    }
                    // A track found in several chosen playlists is copied only once. Distinct uses
                    // Track's own equality. With no exportable track the list stays null.
                    TrackList = TrackList?.Distinct().ToList();
                }
            }
            else if (exportTypeEnum == ExportTypeEnum.Tracks || exportTypeEnum == ExportTypeEnum.SinglePlaylist)
            {
                bool IsSystemPlaylist = false;
                // In Tracks mode PlaylistId is zero, so the constructor's TrackList stays and no
                // playlist descriptor is made.
                if (PlaylistId != 0)
                {
                    //查找下列列表
                    var items = pod.Playlists.BindingList.Where(p => p.Id == PlaylistId);
                    Playlist playlistItem = null;
                    if (items != null)
                    {
                        // First throws when no device playlist has this Id.
                        playlistItem = items.First();
                    }

                    if (playlistItem != null)
                    {
                        //1.判断是否存在
                        List<iTunesAnalyze.Entity.Playlist> itunesPlaylistList = iTuneslib.Playlists == null ? null :
                        iTuneslib.Playlists.Where(pl => pl.Distinguishedkind > 0).ToList();

                        if (itunesPlaylistList != null)
                        {
                            int count = 0;
                            // Names are compared exactly against library playlists whose
                            // Distinguishedkind is above zero, the same filter SearchAllPlaylist
                            // uses.
                            var playlists = itunesPlaylistList.Where(pl => pl.Name == playlistItem.Name);
                            if (playlists != null)
                            {
                                count = playlists.ToList().Count();
                            }
                            IsSystemPlaylist = count > 0 ? true : false;
                        }

                        // A name clash is announced first; the thread blocks on
                        // detailCollectedEvent until it is signalled, and NewCreate then decides.
                        if (IsSystemPlaylist)
                        {
                            if (SystemPlaylistNoticeEvent != null)
                            {
                                SystemPlaylistNoticeEvent("MSG_ItunesLib_Default_Playlist_Exist", null);
                            }
                            detailCollectedEvent.WaitOne();
                            // Without NewCreate no descriptor is made, PlaylistDiscList keeps its
                            // value, and only the tracks are exported.
                            if (NewCreate)
                            {
                                PlaylistDiscrible item = new PlaylistDiscrible();
                                item.IsSystemPlaylist = IsSystemPlaylist;
                                item.PlaylistID = playlistItem.Id;
                                item.PlaylistName = playlistItem.Name;
                                // Items holds every track Id of the playlist, including filtered
                                // media types, and is passed with CopyFileDiscribleList to the
                                // playlist import.
                                item.Items = playlistItem.Tracks.Select(t => t.Id).ToList();
                                this.PlaylistDiscList = new List<PlaylistDiscrible>();
                                this.PlaylistDiscList.Add(item);
                            }
                        }
                        else
                        {
                            PlaylistDiscrible item = new PlaylistDiscrible();
                            item.IsSystemPlaylist = IsSystemPlaylist;
                            item.PlaylistID = playlistItem.Id;
                            item.PlaylistName = playlistItem.Name;
                            item.Items = playlistItem.Tracks.Select(t => t.Id).ToList();
                            this.PlaylistDiscList = new List<PlaylistDiscrible>();
                            this.PlaylistDiscList.Add(item);
                        }

                        // TrackList is replaced by the playlist's exportable tracks in both
                        // branches, whatever NewCreate holds.
                        this.TrackList = playlistItem.Tracks.Where(t => t.MediaType != MediaType.Books && t.MediaType != MediaType.Ringtone && t.MediaType != MediaType.PDFBooks).ToList();
                        ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("{0} contain {1} count", playlistItem.Name, this.TrackList.Count()));
                    }
                }
            }
            return true;
        }
        #endregion






        #region 准备传送数据
        /// <summary>
        /// 准备传送数据
        /// </summary>
        private void PreparTransportFile(ref string ExportLocalPath, ref List<ImportFileDiscrible> CopyFileDiscribleList, ref List<UnitFileEntity> UnitFilePath, ref int ImportItunesCount)
        {
            //加载iTunes Library.itl文件
            if (iTuneslib == null)
            {
                // Loaded here when still null; without a library no track counts as present, so
                // every track takes the copy path.
                iTuneslib = LoadiTunesLib(false);
            }

            List<iTunesAnalyze.Entity.Track> ExportTrackList = null;
            if (iTuneslib != null)
            {
                ExportTrackList = iTuneslib.Tracks;
            }

            string FilePath = "";

            // TrackList is non-null here because DoProgress checks it first. TotalItem counts
            // device tracks for the analysis progress and is reset to the copy count in
            // DoProgress.
            TotalItem = TrackList.Count;
            CurrentItem = 0;
            int CopyCount = 0;
            // Set when an unregistered build reaches its export limit; later new tracks are then
            // skipped while tracks already in the library are still handled.
            bool tip = false;
            foreach (Track item in TrackList)
            {
                // Tracks with no path, or whose device file is missing, go to the final else
                // branch as failures.
                if (!string.IsNullOrEmpty(item.FilePath) &&
                    pod.FileSystem.FileExists(Path.Combine(pod.DriveLetter, item.FilePath)))
                {
                    // Cancellation is checked only for tracks whose file exists.
                    if (threadBreak) { break; }
                    CurrentItem++;
                    string subFileExtension = "";
                    // The extension is taken from the last dot, dot included: a path ending
                    // "a\\b.mp3" gives ".mp3"; with no dot it stays empty.
                    if (item.FilePath.Contains('.'))
                    {
                        subFileExtension = item.FilePath.Substring(item.FilePath.LastIndexOf('.'));
                    }
                    OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", item.Title + subFileExtension);
                    OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem.ToString(), TotalItem.ToString(),
                        CurrentItem, TotalItem);
                    //文件类型
                    string subfolderextention = item.FilePath;
                    string subfilextention = "";
                    if (item.FilePath.Contains('.'))
                    {
                        subfilextention = subfolderextention.Substring(subfolderextention.LastIndexOf('.'));
                    }

                    // MediaType here is a string local that hides the enum name inside this
                    // method. Media type, artist and album are cleaned, trimmed and cut to 30
                    // characters; the title is cleaned and cut to 30 characters untrimmed, then
                    // gets the extension, so a 42-character title becomes its first 30 characters
                    // plus ".m4a".
                    string MediaType = FileValidate.getInstence().ReplaceSpecialChar(item.MediaTypeName).Trim();
                    MediaType = MediaType.Length > 30 ? MediaType.Substring(0, 30) : MediaType;
                    string subfoldername = FileValidate.getInstence().ReplaceSpecialChar(item.Title);
                    subfoldername = subfoldername.Length > 30 ? subfoldername.Substring(0, 30) : subfoldername;
                    subfoldername = subfoldername + subfilextention;
                    string Artist = FileValidate.getInstence().ReplaceSpecialChar(item.Artist).Trim();
                    Artist = Artist.Length > 30 ? Artist.Substring(0, 30) : Artist;
                    string Album = FileValidate.getInstence().ReplaceSpecialChar(item.Album).Trim();
                    Album = Album.Length > 30 ? Album.Substring(0, 30) : Album;
                    #region 判断是否存在
                    List<iTunesAnalyze.Entity.Track> ExsitTrack = null;
                    if (ExportTrackList != null)
                    {
                        // A library track counts as the same when its name, album and artist equal
                        // the device track's raw values exactly; the cleaned and shortened strings
                        // serve only for paths.
                        var itracks = ExportTrackList.Where(p => p.Name == item.Title && p.Album == item.Album && p.Artist == item.Artist);
                        ExsitTrack = itracks == null ? null : itracks.ToList();
                    }
                    #endregion




                    if (ExsitTrack == null || ExsitTrack.Count == 0)
                    {
                        #region 不存在
                        // Once the limit flag is set, further tracks not in the library are
                        // skipped.
                        if (tip)
                        {
                            continue;
                        }
                        #region MediaSpace
                        // Empty parts fall back to fixed names, so the destination keeps its three
                        // folder levels.
                        if (string.IsNullOrEmpty(MediaType))
                        {
                            MediaType = "Unknowm MediaType";
                        }
                        if (string.IsNullOrEmpty(Artist))
                        {
                            Artist = "Unknown Artist";
                        }
                        if (string.IsNullOrEmpty(Album))
                        {
                            Album = "Unknown Album";
                        }
                        #endregion

                        // Layout is target\\media type\\artist\\album\\title plus extension.
                        string destinationDirectory = Path.Combine(ExportLocalPath, MediaType);
                        destinationDirectory = Path.Combine(destinationDirectory, Artist);
                        destinationDirectory = Path.Combine(destinationDirectory, Album);

                        if (!Directory.Exists(destinationDirectory))
                        {
                            Directory.CreateDirectory(destinationDirectory);
                        }
                        FilePath = Path.Combine(destinationDirectory, subfoldername);
                        // Paths longer than 255 characters go to the Unknown folder instead.
                        if (FilePath.Length > 255)
                        {
                            // The fallback keeps the same file name but puts it in a fixed folder
                            // directly below the target.
                            destinationDirectory = Path.Combine(ExportLocalPath, "Unknown");
                            if (!Directory.Exists(destinationDirectory))
                            {
                                Directory.CreateDirectory(destinationDirectory);
                            }
                            FilePath = Path.Combine(destinationDirectory, subfoldername.Trim());
                        }

                        ImportFileDiscrible copy = new ImportFileDiscrible();
                        // The source is stored with the drive letter already joined.
                        copy.FilePath = Path.Combine(pod.FileSystem.DriveLetter, item.FilePath);
                        // GetAvailablePath picks the destination now; DoProgress passes it through
                        // again right before copying.
                        copy.DestFilePath = CommonTools.GetAvailablePath(FilePath);
                        copy.IsCopy = true;
                        copy.TrackID = item.Id;
                        copy.IsExsit = false;
                        copy.TrackName = item.Title;
                        copy.TrackAlbum = item.Album;
                        copy.TrackArtist = item.Artist;
                        copy.PlayedCount = item.PlayCount;
                        // The rating is stored as the integer value of ITunesRating, and the
                        // last-played time as its DateTime.
                        copy.Rating = (int)item.Rating.ITunesRating;
                        copy.PlayedDate = item.DateLastPlayed.DateTime;
                        CopyFileDiscribleList.Add(copy);
                        // CopyCount counts only tracks queued for copying and feeds the export
                        // limit below.
                        CopyCount++;

                        #region 临时代码
                        ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("The file {0} does not exist in the itunes, ready to copy source files {1} to the destination address {2}",
                            item.Title, item.FilePath, FilePath));
                        #endregion
                        #endregion
                        #region 限制
                        // Express builds stop the analysis at the first new track when
                        // CheckSoftwareIsNotSupportiTunes is true; the entry just added stays in
                        // the list.
                        if (software.ProgramBaseInfo.AppType == ProgramType.Express)
                        {
                            if (software.CheckSoftwareIsNotSupportiTunes())
                            {
                                OnProductLimitUpdateEvent();
                                break;
                            }
                        }
                        else if (software.IsRegister == false && CopyCount + DeviceExportNum >= software.ExportNum)
                        {
                            // For unregistered builds, once CopyCount plus DeviceExportNum reaches
                            // ExportNum the notice is raised and tip set. With ExportNum 20 and
                            // DeviceExportNum 15, the fifth new track sets it, so five new tracks
                            // are copied and later ones skipped; the notice is raised once because
                            // skipped tracks never reach this check.
                            OnProductLimitShowAEvent();
                            tip = true;
                        }
                        #endregion
                    }
                    else
                    {
                        #region 存在
                        // IsExsit is true when the library lists a track with the matched Trackid.
                        bool IsExsit = false;
                        if (ExportTrackList != null)
                        {
                            IsExsit = ExportTrackList.Where(p => p.Trackid == ExsitTrack[0].Trackid).Count() > 0 ? true : false;
                        }
                        else
                        {
                            IsExsit = false;
                        }

                        ImportFileDiscrible copy = new ImportFileDiscrible();
                        copy.FilePath = pod.FileSystem.DriveLetter + item.FilePath;
                        // The destination points at the matched library track's Location; nothing
                        // is copied for this entry.
                        copy.DestFilePath = ExsitTrack[0].Location;
                        copy.IsCopy = false;
                        copy.TrackID = item.Id;
                        copy.IsExsit = IsExsit;
                        if (!IsExsit)
                        {
                            // Queued for import with the library location as its path.
                            UnitFilePath.Add(new UnitFileEntity() { FileaPth = copy.DestFilePath, PlayedCount = copy.PlayedCount, Rating = copy.Rating, PlayedDate = copy.PlayedDate });
                            copy.TrackName = item.Title;
                            copy.TrackAlbum = item.Album;
                            copy.TrackArtist = item.Artist;
                            copy.PlayedCount = item.PlayCount;
                            copy.Rating = (int)item.Rating.ITunesRating;
                            copy.PlayedDate = item.DateLastPlayed.DateTime;
                            CopyFileDiscribleList.Add(copy);
                        }
                        else
                        {
                            // Counted and recorded as existing under the cleaned title plus
                            // extension.
                            exsitCount++;
                            ResultList.MediaExsitCount += 1;
                            ResultList.RecordReult(subfoldername, ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed");
                        }

                        #region 临时代码
                        ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("The file {0} exist in the itunes, the address is {2}",
                            item.Title, item.FilePath, FilePath));
                        #endregion

                        if (UnitFilePath.Count >= 10)
                        {
                            ImportItunesCount = ImportItunesCount + UnitFilePath.Count;
                            OnFileProgressMessageEvent("MSG_ItunesLib_Add_Item", ImportItunesCount.ToString() + "/" + TotalItem.ToString());
                            ImportFilesToiTunesLib(UnitFilePath);
                            UnitFilePath.Clear();
                            System.GC.Collect();
                        }
                        #endregion
                    }
                }
                else
                {
                    // The device file is missing or the track has no path: counted as failed under
                    // its raw title.
                    ResultList.MediaFaildCount += 1;
                    ResultList.RecordReult(item.Title, ResultTypeEnum.Failed, "MSG_TranResult_Failed_Not_Existed");
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("{0} not exsit, filepath is {1}.", item.Title, item.FilePath));
                }

                // Any entry queued for this track is imported before the next track, so
                // UnitFilePath is empty when the method returns and DoProgress starts its copy
                // batches from zero.
                if (UnitFilePath.Count > 0)
                {
                    ImportItunesCount = ImportItunesCount + UnitFilePath.Count;
                    OnFileProgressMessageEvent("MSG_ItunesLib_Add_Item", ImportItunesCount.ToString() + "/" + TotalItem.ToString());
                    ImportFilesToiTunesLib(UnitFilePath);
                    UnitFilePath.Clear();
                    System.GC.Collect();
                }
            }
        }
        #endregion


        #region 加载iTunesLib
        /// <summary>
        /// 加载iTunes Library.itl文件
        /// </summary>
        protected iTunesAnalyze.LibraryAnalyze.Library LoadiTunesLib(bool closeHandle)
        {
            iTunesAnalyze.LibraryAnalyze.Library exportlibrary = null;
            int i = 0;
            // The library file is expected at the music folder plus \\iTunes\\iTunes Library.itl;
            // DoProgress checks the same path.
            string Librarypath = iTunesAnalyze.Util.UtilTool.ReadiTunesMuiscFolder() + "\\iTunes\\iTunes Library.itl";
            // When the file is missing, the application object is obtained first and the file is
            // then polled up to ten times, two seconds apart: found on the fourth check, it
            // returns after three sleeps; never found, it gives up after about 20 seconds.
            if (!File.Exists(Librarypath))
            {
                itunesApp = iTunesAppClass.getInstence();

                while (i < 10)
                {
                    i++;
                    if (File.Exists(Librarypath)) break;
                    Thread.Sleep(2000);
                }
            }
            else
            {
                itunesApp = iTunesAppClass.getInstence();
            }

            // Still missing: a popup and a null result, which BeforeProgress treats as a reason to
            // stop.
            if (!File.Exists(Librarypath))
            {
                OnProgressPopupEvent("MSG_ItunesLib_LibFile_Not_Exist", ErrorLevelEnum.Error);
                return null;
            }
            FileInfo finfo = new FileInfo(Librarypath);
            // Each call parses the file into a new Library object; changes iTunes makes afterwards
            // are not seen until the next load.
            iTunesAnalyze.LibraryAnalyze.ParseLibrary parselibrary = new ParseLibrary();
            exportlibrary = parselibrary.parse(finfo);
            // closeHandle true closes iTunes after parsing, while itunesApp stays assigned.
            if (closeHandle)
            {
                itunesApp.CloseItunes();
            }
            return exportlibrary;
        }
        #endregion

        #region 查找所有播放列表
        /// <summary>
        /// 查找指定的播放列表
        /// </summary>
        private void SearchAllPlaylist()
        {
            //获取所有播放列表
            List<iTunesAnalyze.Entity.Playlist> PlaylistList = iTuneslib.Playlists == null ? null :
                        iTuneslib.Playlists.Where(pl => pl.Distinguishedkind > 0).ToList();
            // Without a library playlist list, PlaylistDiscList keeps its earlier value and no
            // descriptors are built.
            if (PlaylistList != null)
            {
                List<Playlist> ExportPlaylist = null;
                if (IsRebuild)
                {
                    // A whole-device export takes only user-defined device playlists.
                    ExportPlaylist = pod.Playlists.BindingList.Where(p => p.IsUserDefinedPlaylist == true).ToList();
                }
                else
                {
                    ExportPlaylist = Playlists;
                }

                PlaylistDiscrible PlaylistItem = null;
                this.PlaylistDiscList = new List<PlaylistDiscrible>();
                foreach (Playlist p in ExportPlaylist)
                {
                    int PLSameCount = 0;
                    // A name shared with a library playlist whose Distinguishedkind is above zero
                    // marks the descriptor as a system playlist; unlike PrepareData, no question
                    // is raised and the descriptor is kept.
                    var samelists = PlaylistList.Where(pl => pl.Name == p.Name);
                    if (samelists != null)
                    {
                        PLSameCount = samelists.ToList().Count();
                    }
                    PlaylistItem = new PlaylistDiscrible();
                    PlaylistItem.PlaylistName = p.Name;
                    PlaylistItem.PlaylistID = p.Id;
                    PlaylistItem.IsSystemPlaylist = PLSameCount > 0 ? true : false;
                    // Items lists every track Id of the playlist, including books and ringtones,
                    // which are not copied.
                    PlaylistItem.Items = p.Tracks.Select(t => t.Id).ToList();
                    this.PlaylistDiscList.Add(PlaylistItem);
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("{0}  contain {1} count", p.Name, PlaylistItem.Items.Count));
                }
            }
        }
        #endregion

        #region 导出账务处理
        /// <summary>
        /// 导出完成的回调方法
        /// </summary>
        private void RemoveEvent()
        {
            // Detaches the three handlers BeforeProgress attached to the shared application
            // object; OnFinshEvent calls this after the COM release.
            itunesApp.ProssgerMessageEvent -= new iTunesAnalyze.LibraryWriteData.iTunesAppClass.ProssgerMessageHandler(OnProssgerMessageEvent);
            itunesApp.CopyFilePrssagerEvent -= new iTunesAnalyze.LibraryWriteData.iTunesAppClass.CopyFileProssgerHandler(OnCopyFilePrssagerEvent);
            itunesApp.FinshEvent -= new iTunesAnalyze.LibraryWriteData.iTunesAppClass.FinshHandler(OnFinshEvent);
        }

        protected void OnProssgerMessageEvent(string Message, int Totalcount, int Currcount)
        {
            // Analysis messages from the application appear as file progress; Totalcount and
            // Currcount are forwarded in the order received.
            this.OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", Message);
            this.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", Totalcount, Currcount);
        }

        protected void OnCopyFilePrssagerEvent(string Message, int Totalcount, int Currcount)
        {
            // Copy progress from the application feeds the same handler as device copies, with 0
            // as the third argument.
            this.OnFileCopyProgress(Totalcount, Currcount, 0);
        }

        protected void OnFinshEvent()
        {

            // Does nothing when no application object is set.
            if (itunesApp != null)
            {
                // Unregistered builds store successCount under the device serial number;
                // successCount grows by reference inside ImportFilesToLibrary.
                if (software.IsRegister == false)
                {
                    DeviceRegInfo deviceregInfo = DeviceRegInfo.getInstence();
                    deviceregInfo.WriteIniExportNumByKey(this.pod.DeviceInfo.SerialNumber, successCount);
                }
                // The application object is released before the handlers are detached, and the
                // final message reports the file, playlist and existing counts.
                itunesApp.ReleaseCom();
                RemoveEvent();

                OnProgressTextBoxEvent("MSG_COM_Transfer_Completed");
                OnFileProgressCompleteEvent("MSG_ItunesLib_Import_Result", false, successCount, PlaylistSucessCount, exsitCount);
            }
        }
        #endregion
        #region 传输成功文件真正到iTunes中

        protected void ImportFilesToiTunesLib(List<UnitFileEntity> files)
        {
            // The application object is obtained again when none is set.
            if (itunesApp == null)
            {
                OnProgressTextBoxEvent("MSG_ItunesLib_Wait_For_Opening");
                itunesApp = iTunesAppClass.getInstence();
            }

            List<UnitFileEntity> successfile = null;
            int count = 0;
            while (true)
            {
                try
                {
                    // Reset before each attempt so that a failed call leaves no stale list.
                    successfile = null;
                    itunesApp.ImportFilesToLibrary(files, ContainRatingAndPlayCount, ref successCount, out successfile);
                    break;
                }
                catch (Exception)
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug("ImportFilesToLibrary occur error!");
                    successfile = null;
                    string itunesVersion = GlobalTools.GetiTunesVersion();
                    if (PopWindow == null)
                    {
                        if (!string.IsNullOrEmpty(itunesVersion))
                        {
                            if (new Version(itunesVersion) >= new Version("10.7.0.21"))
                                PopWindow = false;
                            else
                                PopWindow = true;
                        }
                        else
                            PopWindow = true;
                    }

                    if (PopWindow == true && ShowAccessFailed < 1)
                    {
                        OnProgressPopupEvent("MSG_iTunesLisExporter_iTunes_Access_Failed", ErrorLevelEnum.Confrim, new object[] { software.ProgramBaseInfo.AppName });
                        ShowAccessFailed += 1;
                        detailCollectedEvent.WaitOne();
                    }

                    count += 1;
                    if (count > 3) break;
                    continue;
                }
            }
            // With PopWindow false the batch is compared with itself, so every file is recorded as
            // a success; otherwise successfile decides, and a null list after four failures
            // records no result.
            if (PopWindow == false)
                CreateSuccessResults(files, files);
            else
                CreateSuccessResults(files, successfile);
        }
        #endregion
        #region 传输成功的播放列表真正到iTunes中
        /// <summary>
        /// Adds the playlist descriptors through the application object. The first failure of a run
        /// shows the access popup and waits; IsDo then chooses another attempt or sets threadBreak
        /// and stops. Because ShowAccessFailed is shared with file imports, a popup already shown
        /// there means a playlist failure only sleeps one second and gives up.
        /// </summary>
        protected void ImportPlaylistToiTunesLib(List<PlaylistDiscrible> ExportPlaylist, List<ImportFileDiscrible> CopyFileList, ref int playlistcount)
        {
            if (itunesApp == null)
            {
                OnProgressTextBoxEvent("MSG_ItunesLib_Wait_For_Opening");
                itunesApp = iTunesAppClass.getInstence();
            }
            while (true)
            {
                try
                {
                    itunesApp.ImportPlaylistToLibaray(ExportPlaylist, CopyFileList, ref playlistcount);
                    break;
                }
                catch
                {
                    //当此时弹窗时
                    if (ShowAccessFailed < 1)
                    {
                        OnProgressPopupEvent("MSG_iTunesLisExporter_iTunes_Access_Failed", ErrorLevelEnum.Confrim, new object[] { software.ProgramBaseInfo.AppName });
                        ShowAccessFailed += 1;
                        detailCollectedEvent.WaitOne();
                        // IsDo is read after the wait; true retries with the same arguments, and
                        // later failures no longer show the popup.
                        if (IsDo)
                            continue;
                        else
                        {
                            // threadBreak also stops later steps that check it.
                            this.threadBreak = true;
                            break;
                        }
                    }
                    // A failure after the popup has been used ends the import after one second,
                    // without retry.
                    Thread.Sleep(1000);
                    break;
                }
            }
        }
        #endregion

        #endregion

    }
}

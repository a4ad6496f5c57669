/*
 * Copies media tracks from one connected device to another. BeforeProgress checks both devices and
 * opens a sync session on each. DoProgress then calls PrepareTrack, which adds any source
 * playlists and uses CreateTrack to make a record in the target database for each track, stopping
 * early on a full disk or a product limit. For an air-sync target the created tracks go to an
 * AirSync object, whose events are forwarded to this object's listeners; otherwise the target
 * database is saved and each file is copied from the source drive to the target drive. Success,
 * existing, failed and ignored counts live in the base class and ResultList and are reported in
 * one completion event.
 */
namespace GarviVo.Transfer.MediaTrans
{
    using IPhoneConnector;
    using GarviVo.CPod;
    using GarviVo.CommonEnum;
    using GarviVo.Exceptions;
    using GarviVo.IPodDevice.FileSystems;
    using GarviVo.Parsers.iTunesDB;
    using GarviVo.Transfer.Util;
    using GarviVo.Transfer.Util.MediaTag;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using ToolsHelper;
    using ToolsHelper.RegisterInfo;
    using ToolsHelper.SysLog;

    public class BetweenDevices : AbstractProgress
    {
        // Fields
        private AirSync airSync;
        /// <summary>
        /// The larger of the source device's export count and the target's import count;
        /// CreateTrack adds each successful creation to it when checking the unregistered import
        /// limit.
        /// </summary>
        protected int MaxRefNum;
        /// <summary>
        /// Passed to UtilTools.AnalyCreateTrack for every new track; false unless the five-argument
        /// constructor sets it.
        /// </summary>
        protected bool ContainRatingAndPlayCount;
        /// <summary>
        /// Handed to AirSync when an air-sync target receives the created tracks.
        /// </summary>
        protected global::GarviVo.CommonEnum.Nodes _selectedNode;
        /// <summary>
        /// Playlists to recreate on the target; PrepareTrack calls AddPlaylist only when this holds
        /// at least one.
        /// </summary>
        protected List<Playlist> _sourcePlaylists;
        /// <summary>
        /// Filled through the out parameter of CheckShareImportBetween in BeforeProgress.
        /// </summary>
        protected int SourceDeviceExportNum;
        private string sourceIdentify;
        /// <summary>
        /// Source device; the target device is base.pod.
        /// </summary>
        protected IPod spod;
        private string targetIdentify;
        /// <summary>
        /// Tracks to copy, read by index in PrepareTrack; null or empty makes DoProgress skip
        /// straight to reporting.
        /// </summary>
        protected List<Track> TransData;

        // Methods
        public BetweenDevices(string sidentify, string didentify, List<Track> copyData, global::GarviVo.CommonEnum.Nodes selectedNodes)
        {
            // Both devices are looked up through the CIPodManager singleton by their identify
            // keys, and BeforeProgress refuses to run if either is null.
            this.spod = CIPodManager.getInstence().GetCIPodByKey(sidentify);
            this.sourceIdentify = sidentify;
            base.pod = CIPodManager.getInstence().GetCIPodByKey(didentify);
            this.targetIdentify = didentify;
            base.SourceIdentify = sidentify;
            base.DesIdentify = didentify;
            base.TransType = TransTypeEnum.ToDevice;
            this.TransData = copyData;
            this.ContainRatingAndPlayCount = false;
            this._selectedNode = selectedNodes;
        }

        /// <summary>
        /// Same as the four-argument constructor, but the caller chooses whether rating and play
        /// count are carried onto the new tracks.
        /// </summary>
        public BetweenDevices(string sidentify, string didentify, List<Track> copyData, global::GarviVo.CommonEnum.Nodes selectedNodes, bool containRatingAndPlayCount)
        {
            this.spod = CIPodManager.getInstence().GetCIPodByKey(sidentify);
            this.sourceIdentify = sidentify;
            base.pod = CIPodManager.getInstence().GetCIPodByKey(didentify);
            this.targetIdentify = didentify;
            base.SourceIdentify = sidentify;
            base.DesIdentify = didentify;
            base.TransType = TransTypeEnum.ToDevice;
            this.TransData = copyData;
            this.ContainRatingAndPlayCount = containRatingAndPlayCount;
            this._selectedNode = selectedNodes;
        }

        /// <summary>
        /// Runs before DoProgress and returns true only when both devices exist, the target
        /// database isn't marked damaged and CheckShareImportBetween allows the transfer; only on
        /// true have both devices started a sync session.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if ((base.pod != null) && (this.spod != null))
            {
                // A damaged target database is reported by device name and stops the run before
                // any sync session starts.
                if (base.pod.MediaDamage)
                {
                    base.OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, new object[] { base.pod.DeviceInfo.DeviceName });
                    return false;
                }
                // CheckShareImportBetween also fills SourceDeviceExportNum, which MaxRefNum needs
                // below.
                if (base.CheckShareImportBetween(this.spod, out this.SourceDeviceExportNum))
                {
                    base.pod.StartSync();
                    this.spod.StartSync();
                    // Example: a source export count of 30 and a target import count of 12 give
                    // MaxRefNum 30.
                    this.MaxRefNum = Math.Max(this.SourceDeviceExportNum, base.DeviceImportNum);
                    // The type-name test keeps an AirSyncImporter subclass from hooking
                    // SyncCancelled; DoProgress repeats the same test when unhooking, so both
                    // places must change together.
                    if (!base.GetType().ToString().EndsWith("AirSyncImporter"))
                    {
                        // SyncCancelled is hooked only on the file system of a device that isn't
                        // air-sync.
                        if (!base.pod.DeviceInfo.IsAirSync)
                        {
                            base.pod.FileSystem.SyncCancelled += new EventHandler(this.OnSyncCancelled);
                        }
                        if (!this.spod.DeviceInfo.IsAirSync)
                        {
                            this.spod.FileSystem.SyncCancelled += new EventHandler(this.OnSyncCancelled);
                        }
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Drives the transfer in three stages: prepare target records, then either hand them to
        /// AirSync or save the database and copy files, then report and end the sessions. Each
        /// cancelled branch records the prepared tracks that were not copied as ignored.
        /// </summary>
        protected override void DoProgress()
        {
            if (((this.spod != null) && (base.pod != null)) && ((this.TransData != null) && (this.TransData.Count<Track>() > 0)))
            {
                // TotalItem counts every requested track, including those PrepareTrack later
                // skips, which is why the result formula subtracts successes, existing and ignored
                // items from it.
                base.TotalItem = this.TransData.Count<Track>();
                List<Track> CompletedTracks = this.PrepareTrack();
                // threadBreak is the cancellation flag and is tested again after each stage.
                if (!base.threadBreak)
                {
                    // The ignored media type names are joined with commas and the trailing comma
                    // trimmed, e.g. a set holding A and B gives A,B.
                    if ((base.ignoreCount > 0) && (base.ignoreMediaTypeSet.Count > 0))
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (string str in base.ignoreMediaTypeSet)
                        {
                            sb.Append(str + ",");
                        }
                        base.OnProgressPopupEvent("MSG_IMP_Device_Supported_Media", ErrorLevelEnum.Remind, new object[] { base.pod.DeviceInfo.DeviceName, sb.ToString().TrimEnd(new char[] { ',' }) });
                    }
                    if (!base.threadBreak)
                    {
                        // An air-sync target gets no file copy here; the work is delegated to an
                        // AirSync object.
                        if (base.pod.DeviceInfo.IsAirSync)
                        {
                            if (CompletedTracks.Count<Track>() > 0)
                            {
                                // When an AirSync already exists, nothing is started here.
                                if (this.airSync == null)
                                {
                                    // The size and item totals and the existing and ignored counts
                                    // built up by PrepareTrack are passed in with the created
                                    // tracks.
                                    this.airSync = new AirSync(this.sourceIdentify, this.targetIdentify, CompletedTracks, this._selectedNode, base.transTotalSize, base.TotalItem, base.exsitCount, base.ignoreCount);
                                    this.airSync.StartSync(base.CalculateTimer);
                                    // AirSync's completion event comes back through the
                                    // OnFileProgressCompleteEvent override, which detaches these
                                    // handlers and ends the source session.
                                    this.airSync.FileProgressMessageEvent += new FileProgressMessageHandler(this.OnFileProgressMessageEvent);
                                    this.airSync.FileTotalProgressMessageEvent += new FileTotalProgressMessageHandler(this.OnFileTotalProgressMessageEvent);
                                    this.airSync.FileProgressDetailEvent += new FileProgressDetailHandler(this.OnFileProgressDetailEvent);
                                    this.airSync.FileProgressCompleteEvent += new FileProgressCompleteHandle(this.OnFileProgressCompleteEvent);
                                    this.airSync.ProductLimitShowEvent += new ProductLimitShowHandle(this.OnProductLimitShowEvent);
                                    this.airSync.ProgressPopupEvent += new ProgressPopupHandler(this.OnProgressPopupEvent);
                                    this.airSync.ProgressTextBoxEvent += new ProgressTextBoxHandler(this.OnProgressTextBoxEvent);
                                }
                            }
                            else if (base.pod._musicDatabase.IsDirty)
                            {
                                // No track was created but the target database has unsaved
                                // changes, so an AirSync of type Other writes them and
                                // OnSyncFinishedEvent finishes the run.
                                this.airSync = new AirSync(base.pod, SyncCtrType.Other);
                                this.airSync.SyncFinishedEvent += new AirSync.SyncFinishedHandler(this.OnSyncFinishedEvent);
                                this.airSync.StartSync();
                            }
                            else
                            {
                                // Nothing to send and nothing to save: the source session is
                                // closed and the result reported right away.
                                if (!this.spod.DeviceInfo.IsAirSync)
                                {
                                    this.spod.FileSystem.SyncCancelled -= new EventHandler(this.OnSyncCancelled);
                                }
                                this.spod.EndSync();
                                // The fourth value is total minus successes, existing and ignored;
                                // e.g. 10 items with 6 copied, 2 existing and 1 ignored give 1.
                                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, new object[] { base.successCount.ToString(), base.exsitCount.ToString(), base.faildCount.ToString(), ((base.TotalItem - base.successCount) - base.exsitCount - base.ignoreCount).ToString(), base.ignoreCount.ToString() });
                            }
                        }
                        else if (!base.threadBreak)
                        {
                            base.OnFileProgressMessageEvent("MSG_COM_Update_DataBase", null);
                            base.OnProgressTextBoxEvent("MSG_COM_Updating_Database_Data", null);
                            try
                            {
                                // The database records created by PrepareTrack are written before
                                // any file is copied.
                                base.pod.SaveChanges();
                            }
                            catch (SQLiteOperationException ex)
                            {
                                // If saving fails, none of the prepared tracks count as copied:
                                // successCount is reset to 0, each one is marked failed, and
                                // threadBreak makes the copy stage below skip.
                                base.OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, new object[] { base.pod.DeviceInfo.DeviceName });
                                base.successCount = 0;
                                string tmpFromFileName = "";
                                string extenedName = "";
                                foreach (Track track in CompletedTracks)
                                {
                                    extenedName = Path.GetExtension(track.FilePath);
                                    tmpFromFileName = track.Title + extenedName;
                                    this.ResultList.ChangeItemStatus(tmpFromFileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                                }
                                base.threadBreak = true;
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                            }
                            // The timer starts after the save, so elapsed time is measured from
                            // the copy stage on.
                            base.CalculateTimer.Start();
                            if (!base.threadBreak)
                            {
                                base.OnProgressTextBoxEvent("MSG_COM_Copying_files", null);
                                string FromFileName = "";
                                int iCount = CompletedTracks.Count<Track>();
                                // OnFileCopyProgress is attached for the whole copy loop and
                                // removed right after it.
                                base.pod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(this.OnFileCopyProgress);
                                for (int i = 0; i < iCount; i++)
                                {
                                    Track completedTrack = CompletedTracks[i];
                                    string extenedName = "";
                                    // Once threadBreak is set mid-loop, each remaining track falls
                                    // through to the ignore recording below instead of being
                                    // copied.
                                    if (!base.threadBreak)
                                    {
                                        // CurrentItem is 1-based for the progress message, e.g.
                                        // the first track shows 1 of TotalItem.
                                        base.CurrentItem = i + 1;
                                        extenedName = Path.GetExtension(completedTrack.FilePath);
                                        FromFileName = completedTrack.Title + extenedName;
                                        base.OnFileProgressMessageEvent("MSG_COM_Copying_File", new object[] { FromFileName });
                                        base.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", new object[] { base.CurrentItem.ToString(), base.TotalItem.ToString() });
                                        try
                                        {
                                            // The file at SrcFilePath on the source drive is
                                            // copied to FilePath on the target drive, using the
                                            // source file system's provider to read it.
                                            base.pod.FileSystem.CopyFileDeviceBetween(completedTrack.SrcFilePath, completedTrack.FilePath, this.spod.DriveLetter, base.pod.DriveLetter, this.spod.FileSystem.GetProvider());
                                            // FileIsExist follows whether the target file can be
                                            // found after the copy; the track counts as a success
                                            // either way.
                                            if (base.pod.FileSystem.FileExists(Path.Combine(base.pod.FileSystem.DriveLetter, completedTrack.FilePath)))
                                            {
                                                completedTrack.FileIsExist = true;
                                            }
                                            else
                                            {
                                                completedTrack.FileIsExist = false;
                                            }
                                            base.successCount++;
                                            this.ResultList.MediaSuccessCount++;
                                            this.ResultList.RecordReult(FromFileName, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
                                        }
                                        catch (Exception ex)
                                        {
                                            // The uncopied part of this file is taken out of the
                                            // total size, e.g. a 5000-byte file failing after 2000
                                            // bytes lowers transTotalSize by 3000.
                                            base.transTotalSize -= base.currentFileSize - base.currentFileCopidSize;
                                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                                            base.OnProgressPopupEvent("MSG_COM_Transfer_Failed", ErrorLevelEnum.Remind, new object[] { FromFileName });
                                            base.faildCount++;
                                            this.ResultList.MediaFaildCount++;
                                            this.ResultList.RecordReult(FromFileName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                                        }
                                        // continue skips the ignore recording that follows, which
                                        // only runs for tracks reached after cancellation.
                                        continue;
                                    }
                                    base.ignoreCount++;
                                    extenedName = Path.GetExtension(completedTrack.FilePath);
                                    FromFileName = completedTrack.Title + extenedName;
                                    this.ResultList.MediaIgnoreCount++;
                                    this.ResultList.RecordReult(FromFileName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                                }
                                base.pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(this.OnFileCopyProgress);
                                // For an unregistered copy, the number of tracks copied in this
                                // run is written against both serial numbers, as an import count
                                // for the target and an export count for the source.
                                if (!this.software.IsRegister)
                                {
                                    DeviceRegInfo reg = DeviceRegInfo.getInstence();
                                    reg.WriteIniImportNumByKey(base.pod.DeviceInfo.SerialNumber, base.successCount);
                                    reg.WriteIniExportNumByKey(this.spod.DeviceInfo.SerialNumber, base.successCount);
                                }
                            }
                            else
                            {
                                // The save failed or the run was cancelled before copying, so
                                // every prepared track is recorded as ignored.
                                string tmpFromFileName = "";
                                string extenedName = "";
                                foreach (Track track in CompletedTracks)
                                {
                                    base.ignoreCount++;
                                    extenedName = Path.GetExtension(track.FilePath);
                                    tmpFromFileName = track.Title + extenedName;
                                    this.ResultList.MediaIgnoreCount++;
                                    this.ResultList.RecordReult(tmpFromFileName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                                }
                            }
                        }
                        else
                        {
                            // A non-air-sync target with threadBreak already set: the prepared
                            // tracks are recorded as ignored.
                            string tmpFromFileName = "";
                            string extenedName = "";
                            foreach (Track track in CompletedTracks)
                            {
                                base.ignoreCount++;
                                extenedName = Path.GetExtension(track.FilePath);
                                tmpFromFileName = track.Title + extenedName;
                                this.ResultList.MediaIgnoreCount++;
                                this.ResultList.RecordReult(tmpFromFileName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                            }
                        }
                    }
                    else
                    {
                        // Cancelled right after the media-type notice: every prepared track is
                        // recorded as ignored.
                        string tmpFromFileName = "";
                        string extenedName = "";
                        foreach (Track track in CompletedTracks)
                        {
                            base.ignoreCount++;
                            extenedName = Path.GetExtension(track.FilePath);
                            tmpFromFileName = track.Title + extenedName;
                            this.ResultList.MediaIgnoreCount++;
                            this.ResultList.RecordReult(tmpFromFileName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                        }
                    }
                }
                else
                {
                    // Cancelled during PrepareTrack: the tracks it did create are recorded as
                    // ignored here, next to the items PrepareTrack recorded itself.
                    string tmpFromFileName = "";
                    string extenedName = "";
                    foreach (Track track in CompletedTracks)
                    {
                        base.ignoreCount++;
                        extenedName = Path.GetExtension(track.FilePath);
                        tmpFromFileName = track.Title + extenedName;
                        this.ResultList.MediaIgnoreCount++;
                        this.ResultList.RecordReult(tmpFromFileName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                    }
                }
            }
            else if ((base.pod == null) || base.pod.DeviceInfo.IsAirSync)
            {
                // A non-air-sync target reports once, at the end of this method.
                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, new object[] { base.successCount.ToString(), base.exsitCount.ToString(), base.faildCount.ToString(), ((base.TotalItem - base.successCount) - base.exsitCount - base.ignoreCount).ToString(), base.ignoreCount.ToString() });
            }
            // Unhooks the SyncCancelled handlers attached in BeforeProgress, under the same
            // conditions.
            if (!base.GetType().ToString().EndsWith("AirSyncImporter"))
            {
                if (!base.pod.DeviceInfo.IsAirSync)
                {
                    base.pod.FileSystem.SyncCancelled -= new EventHandler(this.OnSyncCancelled);
                }
                if (!this.spod.DeviceInfo.IsAirSync)
                {
                    this.spod.FileSystem.SyncCancelled -= new EventHandler(this.OnSyncCancelled);
                }
            }
            // A non-air-sync run ends both sessions and reports here; an air-sync run reports
            // through AirSync's events or the branches above.
            if ((base.pod != null) && !base.pod.DeviceInfo.IsAirSync)
            {
                this.spod.EndSync();
                base.EndSync();
                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, new object[] { base.successCount.ToString(), base.exsitCount.ToString(), base.faildCount.ToString(), ((base.TotalItem - base.successCount) - base.exsitCount - base.ignoreCount).ToString(), base.ignoreCount.ToString() });
            }
        }

        /// <summary>
        /// Creates a target database record for each requested track and returns the created ones
        /// in request order. An item with an unsupported media type is recorded as ignored, and an
        /// item whose file is missing on the source is skipped without a record. A false return
        /// from CreateTrack stops the loop and records every later item as ignored.
        /// </summary>
        protected List<Track> PrepareTrack()
        {
            int iCount = 0;
            int iAnalyCount = 0;
            List<Track> CompletedTracks = new List<Track>();
            base.OnFileProgressMessageEvent("MSG_COM_Detect_Data", new object[0]);
            base.OnProgressTextBoxEvent("MSG_COM_Detecting_Database_Data", new object[0]);
            iCount = this.TransData.Count<Track>();
            // Playlists are created before any track, so a CreateTrack override finds them already
            // in place.
            if ((this._sourcePlaylists != null) && (this._sourcePlaylists.Count > 0))
            {
                this.AddPlaylist();
            }
            for (int i = 0; i < iCount; i++)
            {
                Track item = this.TransData[i];
                string tmpFromFileName = "";
                string extenedName = Path.GetExtension(item.FilePath);
                // With threadBreak set, the item drops to the end of the loop body and is recorded
                // as a cancelled failure.
                if (!base.threadBreak)
                {
                    if (!base.CheckSupportMediaType((int)item.MediaType, item.IsVideo))
                    {
                        base.ignoreCount++;
                        this.ResultList.MediaIgnoreCount++;
                        this.ResultList.RecordReult(item.Title, ResultTypeEnum.Ignore, "MSG_TranResult_Skiped_MediaTpye_NotSupport", null);
                        continue;
                    }
                    base.OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", new object[] { item.Title + extenedName });
                    base.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", new object[] { (i + 1).ToString(), iCount.ToString() });
                    // A missing source file is skipped with no counter changed and no result
                    // recorded.
                    if (!this.spod.FileSystem.FileExists(Path.Combine(this.spod.DriveLetter, item.FilePath)))
                    {
                        continue;
                    }
                    bool IsOutofSpace = false;
                    Track td = null;
                    // CreateTrack returns true to go on with the next item and false to stop;
                    // IsOutofSpace tells which stop reason to record.
                    if (this.CreateTrack(ref iCount, ref iAnalyCount, ref CompletedTracks, i, item, ref IsOutofSpace, out td))
                    {
                        continue;
                    }
                    // The item that triggered the stop was already recorded, so the loop starts
                    // after it.
                    for (int j = i + 1; j < iCount; j++)
                    {
                        // e.g. with 10 items and a stop at i = 3, items 4 through 9 are recorded
                        // as ignored.
                        base.ignoreCount++;
                        item = this.TransData[j];
                        tmpFromFileName = item.Title + extenedName;
                        this.ResultList.MediaIgnoreCount++;
                        this.ResultList.RecordReult(tmpFromFileName, ResultTypeEnum.Ignore, IsOutofSpace ? "MSG_TranResult_Failed_Device_OutofSpace" : "MSG_TranResult_Cancelled", null);
                    }
                    break;
                }
                // Reached only when threadBreak was set when this item came up.
                base.ignoreCount++;
                tmpFromFileName = item.Title + extenedName;
                this.ResultList.MediaIgnoreCount++;
                this.ResultList.RecordReult(tmpFromFileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
            }
            // ReBindListValueTool gets the target device and the media types that CreateTrack
            // gathered in _rebindSet.
            ReBindListValueTool.ResetReBindListValue(base.pod, this._rebindSet.ToArray<MediaType>());
            return CompletedTracks;
        }

        /// <summary>
        /// Gives each source playlist a counterpart on the target. A name not yet on the target is
        /// created. If the name belongs to a playlist that isn't user-defined, the same name with 1
        /// appended is used instead, e.g. Music becomes Music1, created only when Music1 isn't
        /// there yet. A user-defined playlist with the name counts as existing.
        /// </summary>
        protected virtual void AddPlaylist()
        {
            foreach (Playlist pl in this._sourcePlaylists)
            {
                Playlist playlist = base.pod.Playlists.GetPlaylistByName(pl.Name);
                if (playlist == null)
                {
                    playlist = base.pod.Playlists.Add(pl.Name);
                    this.ResultList.PlaylistSuccessCount++;
                    this.ResultList.RecordPlaylistReult(pl.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                }
                else if (!playlist.IsUserDefinedPlaylist)
                {
                    playlist = base.pod.Playlists.GetPlaylistByName(pl.Name + "1");
                    if (playlist != null)
                    {
                        this.ResultList.PlaylistExsitCount++;
                        this.ResultList.RecordPlaylistReult(pl.Name, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed", null);
                    }
                    else
                    {
                        base.pod.Playlists.Add(pl.Name + "1");
                        this.ResultList.PlaylistSuccessCount++;
                        this.ResultList.RecordPlaylistReult(pl.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                    }
                }
                else
                {
                    this.ResultList.PlaylistExsitCount++;
                    this.ResultList.RecordPlaylistReult(pl.Name, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed", null);
                }
            }
        }

        /// <summary>
        /// Builds a NewTrack from the source item, adds it to the target database and records the
        /// outcome. It returns true to let PrepareTrack go on and false to stop. A full disk sets
        /// IsOutofSpace and returns false. A duplicate returns true with the existing target track
        /// in track. Any other error returns true with track null.
        /// </summary>
        protected virtual bool CreateTrack(ref int TotalCount, ref int SuccessAnalyCount, ref List<Track> CompletedTrackList, int CurrentIndex, global::GarviVo.Parsers.iTunesDB.Track item, ref bool IsOutofSpace, out global::GarviVo.Parsers.iTunesDB.Track track)
        {
            string extenedName = Path.GetExtension(item.FilePath);
            NewTrack newTrack = UtilTools.AnalyCreateTrack(item, this.ContainRatingAndPlayCount);
            // Artwork is resolved before the add, so NewTrack carries it into the target database.
            this.GetArtworkFromTrack(item, newTrack);
            // The file size is added to the running total before the add; each failure branch
            // subtracts currentFileSize again, so the total holds only created tracks.
            base.CalculateFileSize(item.FileSize.ByteCount);
            track = null;
            try
            {
                // The add reports a full disk and a duplicate through the two exception types
                // caught below.
                track = base.pod.Tracks.Add(newTrack, false, base.transTotalSize, this.spod);
            }
            catch (OutOfDiskSpaceException ex)
            {
                // Only this item counts as failed; the caller records the later items as ignored.
                this.faildCount++;
                this.ResultList.MediaFaildCount += 1;
                this.ResultList.RecordReult(item.Title + extenedName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Device_OutofSpace", null);
                base.transTotalSize -= base.currentFileSize;
                base.OnProgressPopupEvent(ex.MessageId, ErrorLevelEnum.Error, ex.MsgParas);
                IsOutofSpace = true;
                return false;
            }
            catch (TrackAlreadyExistsException ex)
            {
                // A duplicate isn't an error: the existing target track is handed back so an
                // override can still put it into playlists, and preparation continues.
                base.exsitCount++;
                this.ResultList.MediaExsitCount += 1;
                this.ResultList.RecordReult(item.Title + extenedName, ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed", null);
                base.transTotalSize -= base.currentFileSize;
                base.OnProgressTextBoxEvent(ex.MessageId, ex.MsgParas);
                track = ex.ExistingTrack;
                return true;
            }
            catch (Exception ex)
            {
                // An unknown error fails only this item; track stays null and preparation goes on.
                base.faildCount++;
                this.ResultList.MediaFaildCount += 1;
                this.ResultList.RecordReult(item.Title + extenedName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                base.transTotalSize -= base.currentFileSize;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                return true;
            }
            // A successful add goes into the returned list, and its media type into _rebindSet,
            // before the product limits are checked, so the track that reaches a limit is still
            // copied.
            if (track != null)
            {
                CompletedTrackList.Add(track);
                base.OnTrackCreateCompletedEvent(track);
                SuccessAnalyCount++;
                base._rebindSet.Add(track.MediaType);
                // In an evaluation build, each created track stops preparation while
                // CheckSoftwareIsNotSupportiTunes is true; IsOutofSpace stays false, so the rest
                // are recorded as cancelled.
                if (this.software.ProgramBaseInfo.AppType == ProgramType.Evaluation)
                {
                    if (this.software.CheckSoftwareIsNotSupportiTunes())
                    {
                        base.OnProductLimitUpdateEvent();
                        IsOutofSpace = false;
                        return false;
                    }
                }
                else if (!this.software.IsRegister && ((SuccessAnalyCount + this.MaxRefNum) >= this.software.ImportNum))
                {
                    // The unregistered import limit was reached, e.g. MaxRefNum 30 and ImportNum
                    // 35 stop preparation at the fifth created track, since 5 + 30 reaches 35.
                    if (base.DeviceImportNum < this.SourceDeviceExportNum)
                    {
                        base.OnProductLimitShowAEvent();
                    }
                    else
                    {
                        base.OnProductLimitShowAEvent();
                    }
                    IsOutofSpace = false;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets NewTrack.ArtworkFile from one of two sources, in order. The first is the purchase
        /// artwork file on the source device, copied to a temp file. The second, used when
        /// HasArtwork is positive, is artwork extracted from the media file itself. Any exception
        /// leaves ArtworkFile empty and is logged, so artwork problems never reach CreateTrack.
        /// </summary>
        private void GetArtworkFromTrack(GarviVo.Parsers.iTunesDB.Track item, NewTrack newTrack)
        {
            try
            {
                if (!string.IsNullOrEmpty(item.PurchasesArtworkPath) && this.spod.FileSystem.FileExists(Path.Combine(this.spod.FileSystem.DriveLetter, item.PurchasesArtworkPath)))
                {
                    // The purchase artwork is copied into a new temp file, which then serves
                    // directly as the artwork file.
                    string tempFile = Path.GetTempFileName();
                    this.spod.FileSystem.CopyFileFromDevice(Path.Combine(this.spod.DriveLetter, item.PurchasesArtworkPath), tempFile);
                    if (File.Exists(tempFile))
                    {
                        newTrack.ArtworkFile = tempFile;
                        return;
                    }
                }
                if (item.HasArtwork > 0)
                {
                    // An iOS source needs the media file brought to the session's temp folder
                    // first, named by DBId plus the original extension, e.g. 1234.m4a. The
                    // intermediate copy is deleted once the artwork is taken from it, and a failed
                    // delete is ignored. An iOS source without a provider gets no artwork.
                    if (this.spod.DeviceInfo.IsIosDevice && (this.spod.FileSystem.GetProvider() != null))
                    {
                        string oriFile = Path.Combine(this.spod.Session.TempFilesPath, item.DBId.ToString() + Path.GetExtension(item.FilePath));
                        MediaFileWrapper.WrapperFileToLocal((IPhone)this.spod.FileSystem.GetProvider(), Path.Combine(this.spod.DriveLetter, item.FilePath), oriFile);
                        if (File.Exists(oriFile))
                        {
                            newTrack.ArtworkFile = UtilTools.CreateArtworkFileToTemp(oriFile);
                            try
                            {
                                File.Delete(oriFile);
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (!this.spod.DeviceInfo.IsIosDevice)
                    {
                        // Other sources are read straight from their path on the drive.
                        newTrack.ArtworkFile = UtilTools.CreateArtworkFileToTemp(Path.Combine(this.spod.DriveLetter, item.FilePath));
                    }
                }
            }
            catch (Exception ex)
            {
                newTrack.ArtworkFile = "";
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Handler for the AirSync created when the database is dirty and no track was made; it
        /// detaches itself, ends the source session and reports completion with the close flag set.
        /// </summary>
        protected void OnSyncFinishedEvent()
        {
            if (base.pod.DeviceInfo.IsAirSync && (this.airSync != null))
            {
                this.airSync.SyncFinishedEvent -= new AirSync.SyncFinishedHandler(this.OnSyncFinishedEvent);
            }
            this.spod.EndSync();
            base.OnFileProgressCompleteEvent("MSG_COM_Completed", true, null);
        }

        /// <summary>
        /// Receives AirSync's completion event and any call made through the virtual method. It
        /// detaches the forwarded AirSync handlers, ignoring errors from that, and ends the source
        /// session before the base reports. Calls written as base.OnFileProgressCompleteEvent in
        /// this class bypass this override and its EndSync.
        /// </summary>
        protected override void OnFileProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            if (this.airSync != null)
            {
                try
                {
                    this.airSync.FileProgressMessageEvent -= new FileProgressMessageHandler(this.OnFileProgressMessageEvent);
                    this.airSync.FileTotalProgressMessageEvent -= new FileTotalProgressMessageHandler(this.OnFileTotalProgressMessageEvent);
                    this.airSync.FileProgressDetailEvent -= new FileProgressDetailHandler(this.OnFileProgressDetailEvent);
                    this.airSync.FileProgressCompleteEvent -= new FileProgressCompleteHandle(this.OnFileProgressCompleteEvent);
                    this.airSync.ProductLimitShowEvent -= new ProductLimitShowHandle(this.OnProductLimitShowEvent);
                    this.airSync.ProgressPopupEvent -= new ProgressPopupHandler(this.OnProgressPopupEvent);
                    this.airSync.ProgressTextBoxEvent -= new ProgressTextBoxHandler(this.OnProgressTextBoxEvent);
                }
                catch
                {
                }
            }
            this.spod.EndSync();
            base.OnFileProgressCompleteEvent(messID, closeflag, parms);
        }

        /// <summary>
        /// Adds nothing to the base disposal.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
        }
    }
}

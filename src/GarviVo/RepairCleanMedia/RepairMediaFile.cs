/*
 * Rebuilds an iPod's media database by re-adding tracks from cached files described by
 * MappingTrackDBID entries. BeforeProgress checks the device and starts a sync. DoProgress then
 * calls PrepareTrack, which runs CreateTrack on each mapping to add a track, either from a stored
 * NewTrack or by parsing the cache file, and to attach it to its playlists. DoProgress next saves
 * the database and renames each cached file to its track's path, recording every outcome in
 * ResultList. RepairCancel is checked between phases and between items, and progress, file state
 * and completion are reported through base-class events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GarviVo.Converter.MediaInfo;
using GarviVo.Parsers.iTunesDB;
using TagLib;
using GarviVo.UFileSystem;
using ExtendedSerialPort;
using IPhoneConnector;
using GarviVo.CommonEnum;
using GarviVo.Transfer.Util.MediaTag;
using GarviVo.Converter;
using GarviVo.Transfer.Util;
using GarviVo.Exceptions;
using NamePipe;
namespace GarviVo.RepairCleanMedia
{
    /// <summary>
    /// Works on the inherited iPod, ResultList, RepairCancel, transTotalSize and currentFileSize.
    /// </summary>
    public class RepairMediaFile : AbstractRepareMeida
    {
        /// <summary>
        /// One entry per track to repair. When it is null or empty, DoProgress skips straight to
        /// ending the sync.
        /// </summary>
        protected List<MappingTrackDBID> RepairTrackList = new List<MappingTrackDBID>();
        /// <summary>
        /// Consulted only when a track's playlist id no longer exists on the device, to map the old
        /// playlist id to its new one.
        /// </summary>
        protected List<MappingPlaylistDBID> PlaylistMapping=new List<MappingPlaylistDBID>();

        #region  构造
        /// <summary>
        /// The caller's list objects are stored, not copied. AfterDBID values written during the
        /// repair are therefore visible through the caller's lists.
        /// </summary>
        public RepairMediaFile(IPod ipod, List<MappingTrackDBID> repairTrack, List<MappingPlaylistDBID> playlistMapping)
        {
            this.iPod = ipod;
            this.RepairTrackList = repairTrack;
            this.PlaylistMapping = playlistMapping;
        }
        /// <summary>
        /// Leaves both lists at their empty initial values, so DoProgress repairs nothing unless
        /// RepairTrackList is filled in later.
        /// </summary>
        public RepairMediaFile(IPod ipod)
        {
            this.iPod = ipod;
        }
        #endregion
        /// <summary>
        /// 设置进度前操作的
        /// </summary>
        /// <returns></returns>
        protected override bool BeforeProgress()
        {
            // Returns false without starting a sync when there is no device or its media is marked
            // damaged.
            if (this.iPod != null)
            {
                if (this.iPod.MediaDamage)
                {
                    return false;
                }
                this.iPod.StartSync();
                if (!this.iPod.DeviceInfo.IsAirSync)
                {
                    // AirSync devices get no SyncCancelled hook. DoProgress likewise ends the sync
                    // only for non-AirSync devices.
                    this.iPod.FileSystem.SyncCancelled += new EventHandler(base.OnSyncCancelled);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 设置进度的操作
        /// </summary>
        protected override void DoProgress()
        {
            if (this.iPod != null && this.RepairTrackList != null && RepairTrackList.Count() > 0)
            {
                // Set first to the mapping count, then reset below to the number of prepared
                // tracks. For example, 5 mappings with 1 already on the device and 1 failed add
                // give 3 prepared tracks, so progress runs to 3.
                this.TotalItem = this.RepairTrackList.Count;
                List<Track> cachedTrackList = PrepareTrack();
                if (!RepairCancel)
                {
                    bool saveFailed = false;
                    try
                    {
                        // A SQLite failure while saving lists every prepared track as failed,
                        // and no file is renamed.
                        this.iPod.SaveChanges();
                    }
                    catch (SQLiteOperationException)
                    {
                        saveFailed = true;
                    }
                    // A second check, because a cancel can arrive while the database is being
                    // saved.
                    if (!this.RepairCancel)
                    {
                        int TotalCount = cachedTrackList.Count();
                        this.TotalItem = TotalCount;
                        string trackName = "";
                        string extension = "";
                        for (int i = 0; i < TotalCount; i++)
                        {
                            Track track = cachedTrackList[i];
                            // After a cancel or a failed save, every remaining track is still
                            // listed as failed, so the result counts add up to the total.
                            if (!this.RepairCancel && !saveFailed)
                            {
                                // One-based, so progress messages run from 1 to TotalItem.
                                this.CurrentItem = i + 1;
                                extension = Path.GetExtension(track.FilePath);
                                trackName = track.Title + extension;
                                base.OnCounterCompletedEvent("MSG_COM_Total_Progress", new object[]
                                {
						            this.CurrentItem,
						            this.TotalItem
					             });
                                try
                                {
                                    // Moves the cached file from SrcFilePath to FilePath. The
                                    // existence check that follows, against the drive letter plus
                                    // FilePath, decides FileIsExist.
                                    iPod.FileSystem.Rename(track.SrcFilePath, track.FilePath);
                                    //歌曲文件修复成功,重新检查磁盘是否存在文件
                                    if (iPod.FileSystem.FileExists(Path.Combine(iPod.FileSystem.DriveLetter, track.FilePath)))
                                    {
                                        track.FileIsExist = true;
                                    }
                                    else
                                    {
                                        track.FileIsExist = false;
                                    }
                                    //更改歌曲的文件是否存在的状态
                                    base.OnTrackFileIsExistEvent(track.FileIsExist, track.Id);

                                    // Counted as a success whenever Rename and the event do not
                                    // throw, even if the existence check reported the file
                                    // missing.
                                    this.ResultList.MediaSuccessCount += 1;
                                    this.ResultList.RecordReult(trackName, ResultTypeEnum.Success, "MSG_REPAIR_SUCCESS", null);
                                }
                                catch (Exception)
                                {
                                    // Any exception from the rename, the check or the event counts
                                    // the track as failed. The loop then continues with the next
                                    // track.
                                    this.ResultList.MediaFaildCount += 1;
                                    this.ResultList.RecordReult(trackName, ResultTypeEnum.Failed, "MSG_REPAIR_FAILED", null);
                                }
                            }
                            else
                            {
                                extension = Path.GetExtension(track.FilePath);
                                trackName = track.Title + extension;
                                this.ResultList.MediaFaildCount += 1;
                                this.ResultList.RecordReult(trackName, ResultTypeEnum.Failed, saveFailed ? "MSG_REPAIR_FAILED" : "MSG_REPAIR_CANCEL", null);
                            }
                        }
                    }
                }
            }

            // Runs even when nothing was repaired or the repair was cancelled. For AirSync devices
            // neither EndSync nor the completion event is raised here.
            if (this.iPod != null && !this.iPod.DeviceInfo.IsAirSync)
            {
                base.EndSync();
                base.OnMediaRepairCompleteEvent();
            }
        }

        /// <summary>
        /// Opens MediaInfo once for the whole loop and closes it afterwards. On a cancel it stops
        /// early and returns only the tracks added so far, in mapping order.
        /// </summary>
        protected List<Track> PrepareTrack()
        {
            int TotalCount = 0;
            int SuccessAnalyCount = 0;
            List<Track> CompletedTrackList = new List<Track>();

            TotalCount = this.RepairTrackList.Count;
            Track track = null;
            MediaInfoTool mediaInfoTool = MediaInfoTool.getInstence();
            mediaInfoTool.OpenMediaInfo();
            for (int i = 0; i < TotalCount; i++)
            {
                if (this.RepairCancel)
                {
                    break;
                }
                MappingTrackDBID item = this.RepairTrackList[i];
                // The bool result and the out track are not used, since CreateTrack already adds
                // each successful track to CompletedTrackList.
                CreateTrack(ref TotalCount, ref SuccessAnalyCount, ref CompletedTrackList, i, item, out track);
            }
            // Errors from closing MediaInfo are swallowed, so the prepared list is still returned.
            try
            {
                mediaInfoTool.CloseMediaInfo();
            }
            catch
            {
            }
            return CompletedTrackList;
        }

        /// <summary>
        /// Adds one track by one of two paths, then links it to its playlists. Existing tracks are
        /// counted as Exist and failures as Failed, and neither reaches CompletedTrackList. It
        /// returns true on every path. SuccessAnalyCount rises once per playlist id handled,
        /// whether or not a playlist was found.
        /// </summary>
        protected virtual bool CreateTrack(ref int TotalCount, ref int SuccessAnalyCount, ref List<Track> CompletedTrackList, int CurrentIndex, MappingTrackDBID item, out Track track)
        {
            track = null;
            // Stored path: a non-zero old id together with an already parsed NewTrack. Artwork and
            // file size are prepared only on this path.
            if (item.PreviousDBID != 0 && item.NewTrackItem != null)
            {
                //设置歌曲图片
                GetArtworkFromMappingTrack(item);

                CalculateFileSize(item.CacheFilePath);
                try
                {
                    track = this.iPod.Tracks.AddForRepair(item.NewTrackItem);
                }
                catch (TrackAlreadyExistsException)
                {
                    // The track is already on the device, so it is recorded under its old id and
                    // the now redundant cache file is deleted.
                    this.ResultList.MediaExsitCount += 1;
                    this.ResultList.RecordReult(item.PreviousDBID.ToString(), ResultTypeEnum.Exist, "", null);
                    // Removes this file's size from the planned transfer total, since nothing will
                    // be transferred for it.
                    this.transTotalSize -= this.currentFileSize;
                    this.iPod.FileSystem.DeleteFile(item.CacheFilePath);
                    return true;
                }
                catch (Exception)
                {
                    // Any other add failure keeps the cache file on the device.
                    this.ResultList.MediaFaildCount += 1;
                    this.ResultList.RecordReult(item.PreviousDBID.ToString(), ResultTypeEnum.Failed, "", null);
                    this.transTotalSize -= this.currentFileSize;
                    return true;
                }
            }
            else
            {
                // Parse path: the NewTrack is rebuilt from the cache file. No artwork or size
                // bookkeeping happens here.
                CreateNewTrackByMappingTrackDBID(item);
                if (item.NewTrackItem != null)
                {
                    try
                    {
                        track = this.iPod.Tracks.AddForRepair(item.NewTrackItem);
                    }
                    catch (TrackAlreadyExistsException)
                    {
                        this.ResultList.MediaExsitCount += 1;
                        this.ResultList.RecordReult(item.PreviousDBID.ToString(), ResultTypeEnum.Exist, "", null);
                        this.iPod.FileSystem.DeleteFile(item.CacheFilePath);
                        return true;
                    }
                    catch (Exception)
                    {
                        this.ResultList.MediaFaildCount += 1;
                        this.ResultList.RecordReult(item.PreviousDBID.ToString(), ResultTypeEnum.Failed, "", null);
                        return true;
                    }
                }
                else
                {
                    // No track could be parsed, for example because the file was not found. The
                    // cache file is deleted, nothing is counted, and track stays null, so the
                    // playlist step is skipped.
                    this.iPod.FileSystem.DeleteFile(item.CacheFilePath);
                }
            }
            if (track != null)
            {

                foreach (long playlistPid in item.PlaylisdPid)
                {
                    // A playlist that is not found directly or through the mapping is skipped
                    // without error. For example, old playlist 77 is gone, but a mapping with
                    // PreviousDBID 77 and AfterDBID 105 sends the track to playlist 105.
                    Playlist repairPlaylist = this.iPod.Playlists.GetPlaylistById(playlistPid);
                    if (repairPlaylist != null)
                    {
                        repairPlaylist.AddTrack(track);
                    }
                    else
                    {
                        if (this.PlaylistMapping != null && this.PlaylistMapping.Count > 0)
                        {
                            MappingPlaylistDBID mPlaylist = this.PlaylistMapping.Find(pm => { return pm.PreviousDBID == playlistPid; });
                            if (mPlaylist != null && mPlaylist.AfterDBID != 0)
                            {
                                repairPlaylist = this.iPod.Playlists.GetPlaylistById(mPlaylist.AfterDBID);
                                if (repairPlaylist != null)
                                {
                                    repairPlaylist.AddTrack(track);
                                }
                            }
                        }
                    }
                    SuccessAnalyCount++;
                }

                // The track is kept for the rename stage in DoProgress, and its new id is written
                // back onto the shared mapping entry.
                CompletedTrackList.Add(track);
                item.AfterDBID = track.DBId;

                base.OnTrackCreateCompletedEvent(track, item);
            }
            return true;
        }

        /// <summary>
        /// 根据MappingTrackDBID创建新的曲目
        /// </summary>
        /// <param name="item"></param>
        private void CreateNewTrackByMappingTrackDBID(MappingTrackDBID item)
        {
            // On iOS the copy is named after the old id plus the cache file's extension. For
            // example, PreviousDBID 12345 with an .mp3 cache file gives 12345.mp3 in the session
            // temp folder.
            string newFilePath ="";
            //如果是IOS设备，需要先把文件复制到临时文件夹中，才进行解析
            if (this.iPod.DeviceInfo.IsIosDevice && this.iPod.FileSystem.GetProvider()!=null)
            {
                newFilePath =Path.Combine(this.iPod.Session.TempFilesPath,item.PreviousDBID.ToString()+Path.GetExtension(item.CacheFilePath));
                MediaFileWrapper.WrapperFileToLocal((IPhone)this.iPod.FileSystem.GetProvider(), Path.Combine(this.iPod.DriveLetter, item.CacheFilePath), newFilePath);
            }
            else
            {
                newFilePath = item.CacheFilePath;
            }
            // When the file is not found, NewTrackItem keeps whatever value it already had.
            if (File.Exists(newFilePath))
            {                
                try
                {
                    TagLib.File tagLibFile = TagLib.File.Create(newFilePath);
                    item.NewTrackItem = UtilTools.AnalyCreateTrack(tagLibFile, newFilePath);
                    // Reset to the device path so the track refers to the cache file on the device
                    // rather than to the temp copy.
                    item.NewTrackItem.FilePath = item.CacheFilePath;
                    try
                    {
                        //如果是ios设备，那么临时文件已复制到临时文件夹中，那么要把临时文件从临时文件夹中删除
                        File.Delete(newFilePath);
                    }
                    catch { }
                }
                catch
                {
                    // If tag parsing fails, a parse without TagLib is tried, and after that a
                    // blank track, so some track is always created for an existing file. As
                    // above, the track points to the path on the device, and the temp copy of an
                    // iOS device is deleted.
                    try
                    {
                        item.NewTrackItem = UtilTools.AnalyCreateTrack(newFilePath);
                    }
                    catch
                    {
                        item.NewTrackItem = UtilTools.CreateBlankTrack(newFilePath);
                    }
                    item.NewTrackItem.FilePath = item.CacheFilePath;
                    if (newFilePath != item.CacheFilePath)
                    {
                        try
                        {
                            File.Delete(newFilePath);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// 设置Artwork中的图片，
        /// </summary>
        /// <param name="item"></param>
        private void GetArtworkFromMappingTrack(MappingTrackDBID item)
        {
            // Sources are tried in order: purchase artwork copied from the device, then, when
            // HasArtwork is above zero, artwork extracted from the media file. The media file is
            // read through a temp copy on iOS and directly from the drive otherwise. An iOS device
            // without a provider gets no artwork. NewTrackItem must be non-null, which CreateTrack
            // ensures on the only path that calls this.
            try
            {
                if (!string.IsNullOrEmpty(item.PurchasesArtworkPath) && iPod.FileSystem.FileExists(Path.Combine(iPod.FileSystem.DriveLetter, item.PurchasesArtworkPath)))
                {
                    // GetTempFileName creates an empty file, so the copy counts only when the file
                    // is no longer empty; otherwise the embedded-artwork fallback below is used.
                    string newPath = Path.GetTempFileName();
                    iPod.FileSystem.CopyFileFromDevice(Path.Combine(iPod.DriveLetter, item.PurchasesArtworkPath), newPath);
                    if (File.Exists(newPath) && new FileInfo(newPath).Length > 0)
                    {
                        item.NewTrackItem.ArtworkFile = newPath;
                    }
                    else
                    {
                        if (item.HasArtwork > 0)
                        {
                            //如果是IOS设备，需要先把文件复制到临时文件夹中，才进行解析
                            if (this.iPod.DeviceInfo.IsIosDevice && this.iPod.FileSystem.GetProvider() != null)
                            {
                                // Same temp naming as in CreateNewTrackByMappingTrackDBID, keyed
                                // by the old id.
                                string newFilePath = Path.Combine(this.iPod.Session.TempFilesPath, item.PreviousDBID.ToString() + Path.GetExtension(item.CacheFilePath));
                                MediaFileWrapper.WrapperFileToLocal((IPhone)this.iPod.FileSystem.GetProvider(), Path.Combine(this.iPod.DriveLetter, item.CacheFilePath), newFilePath);
                                if (File.Exists(newFilePath))
                                {
                                    item.NewTrackItem.ArtworkFile = UtilTools.CreateArtworkFileToTemp(newFilePath);
                                    try
                                    {
                                        //如果是ios设备，那么临时文件已复制到临时文件夹中，那么要把临时文件从临时文件夹中删除
                                        File.Delete(newFilePath);
                                    }
                                    catch { }
                                }
                            }
                            else if (!this.iPod.DeviceInfo.IsIosDevice)
                            {
                                item.NewTrackItem.ArtworkFile = UtilTools.CreateArtworkFileToTemp(Path.Combine(iPod.DriveLetter, item.CacheFilePath));
                            }
                            
                        }
                    }
                }
                else
                {
                    if (item.HasArtwork > 0)
                    {
                        //如果是IOS设备，需要先把文件复制到临时文件夹中，才进行解析
                        if (this.iPod.DeviceInfo.IsIosDevice && this.iPod.FileSystem.GetProvider() != null)
                        {
                            string newFilePath = Path.Combine(this.iPod.Session.TempFilesPath, item.PreviousDBID.ToString() + Path.GetExtension(item.CacheFilePath));
                            MediaFileWrapper.WrapperFileToLocal((IPhone)this.iPod.FileSystem.GetProvider(), Path.Combine(this.iPod.DriveLetter, item.CacheFilePath), newFilePath);
                            if (File.Exists(newFilePath))
                            {
                                item.NewTrackItem.ArtworkFile = UtilTools.CreateArtworkFileToTemp(newFilePath);
                                try
                                {
                                    //如果是ios设备，那么临时文件已复制到临时文件夹中，那么要把临时文件从临时文件夹中删除
                                    File.Delete(newFilePath);
                                }
                                catch { }
                            }
                        }
                        else if (!this.iPod.DeviceInfo.IsIosDevice)
                        {
                            item.NewTrackItem.ArtworkFile = UtilTools.CreateArtworkFileToTemp(Path.Combine(iPod.DriveLetter, item.CacheFilePath));
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves the track with no artwork and is logged, rather than stopping
                // the track from being added.
                item.NewTrackItem.ArtworkFile = "";
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
        }
    }
}

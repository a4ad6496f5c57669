/*
 * Copies book tracks, epub folders and pdf files, from the source device spod to the target device
 * pod, and records a result for each title. DoProgress reads the target's book plist and calls
 * PrepareTrack, which creates the database tracks through CreateTrack and appends plist entries.
 * It then saves the database and the plist, and copies files only after both saves succeed. The
 * success, exist, failed and ignored counters and transTotalSize are updated across these methods.
 * Once threadBreak is set, each stage records its remaining items as ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Xml;

using GarviVo.Parsers.iTunesDB;
using GarviVo.Transfer.Util;


namespace GarviVo.Transfer.MediaTrans
{
	public class BookBetweenDevice : BetweenDevices
	{
		public BookBetweenDevice(string sidentify, string didentify, List<Track> copyData, CommonEnum.Nodes selectedNodes)
			: base(sidentify, didentify, copyData, selectedNodes)
		{
        }

		protected override void DoProgress()
		{
            // Holds the title of the item being worked on, so the catch blocks and result records
            // can name it.
            string strFileName = "";
			if (!threadBreak)
			{
                // Counts every input track, including ones skipped later. The last figure of the
                // final summary is TotalItem minus the success, exist and ignored counts. Example:
                // 10 items with 6 successes, 1 existing and 2 ignored give 1.
                TotalItem = TransData.Count;

                Dictionary<string, object> GlobaliBookPlistDic = null;
                iBookPlistParse BookPlist = new iBookPlistParse();

                if (!threadBreak)
                {
                    try
                    {
                        // An XmlException leaves the dictionary null, so the fallback below
                        // replaces it.
                        GlobaliBookPlistDic = BookPlist.ParsePlist(pod);
                    }
                    catch (XmlException)
                    {
                        OnFileProgressMessageEvent("MSG_iBook_Cannot_Read_Plist");
                    }
                    // The fallback holds a single empty "Books" list. Both plist helpers cast that
                    // entry and append to it, so they need the key to exist.
                    if (GlobaliBookPlistDic == null)
                    {
                        GlobaliBookPlistDic = new Dictionary<string, object>();
                        List<object> list = new List<object>();
                        GlobaliBookPlistDic.Add("Books", list);
                    }
                }

				List<Track> tmpTrackList = new List<Track>();
				if (!threadBreak)
				{
                    // Tracks are created and plist entries appended in memory here, before
                    // anything is saved.
                    tmpTrackList = PrepareTrack(ref GlobaliBookPlistDic);

                    try
                    {
                        // The database is saved before the plist. If either save throws, the catch
                        // marks every prepared track failed, resets successCount and sets
                        // threadBreak, so no files are copied. The else branch below then also
                        // records those tracks as ignored.
                        pod.SaveChanges();
                        BookPlist.SaveiBookPlist(pod, ref GlobaliBookPlistDic);
                    }
                    catch (Exception ex)
                    {
                        OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", CommonEnum.ErrorLevelEnum.Error, pod.DeviceInfo.DeviceName);
                        successCount = 0;
                        foreach (Track track in tmpTrackList)
                        {
                            // The title is the key the results were recorded under.
                            strFileName = track.Title;
                            ResultList.ChangeItemStatus(strFileName, CommonEnum.ResultTypeEnum.Failed, "MSG_TranResult_Cancelled");
                        }
                        threadBreak = true;
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    }
				    
                    CalculateTimer.Start();

					if (!threadBreak)
					{
                        // The progress handler is attached only for the copy loop and is removed
                        // again after it.
                        pod.FileSystem.FileCopyProgress += new IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                        OnProgressTextBoxEvent("MSG_COM_Copying_files");

						int count = tmpTrackList.Count();
						// If threadBreak becomes set part-way through, each remaining item goes to
						// the else branch and is recorded as ignored.
						for (int i = 0; i < count; i++)
						{
							Track t = tmpTrackList[i];

							if (!threadBreak)
							{
								CurrentItem = i + 1;
								strFileName = t.Title;
								OnFileProgressMessageEvent("MSG_COM_Copying_File", strFileName);
								OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem.ToString(), TotalItem.ToString());

                                try
                                {
                                    // A false result means the source provider was null, and the
                                    // item is recorded as ignored rather than failed.
                                    bool copyResult = CopyiBookFileDeviceBetween(t);
                                    if (copyResult)
                                    {
                                        // FileIsExist records whether the target path exists after
                                        // the copy. The item counts as a success either way.
                                        if (pod.FileSystem.FileExists(System.IO.Path.Combine(pod.FileSystem.DriveLetter, t.FilePath)))
                                        {
                                            t.FileIsExist = true;
                                        }
                                        else
                                        {
                                            t.FileIsExist = false;
                                        }
                                        successCount++;
                                        ResultList.MediaSuccessCount += 1;
                                        ResultList.RecordReult(strFileName, CommonEnum.ResultTypeEnum.Success, "MSG_TranResult_Success");
                                    }
                                    else
                                    {
                                        ignoreCount++;
                                        strFileName = t.Title;
                                        ResultList.MediaIgnoreCount += 1;
                                        ResultList.RecordReult(strFileName, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Removes the uncopied part of the current file from
                                    // transTotalSize. Example: a file of 100 with 40 copied lowers
                                    // the total by 60.
                                    transTotalSize -= currentFileSize - currentFileCopidSize;
                                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                                    OnProgressPopupEvent("MSG_COM_Transfer_Failed", CommonEnum.ErrorLevelEnum.Remind, strFileName);
                                    faildCount++;
                                    ResultList.MediaFaildCount += 1;
                                    ResultList.RecordReult(strFileName, CommonEnum.ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                                }
							}
							else
							{
								ignoreCount++;
                                strFileName = t.Title;
                                ResultList.MediaIgnoreCount += 1;
                                ResultList.RecordReult(strFileName, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
							}
						}

                        pod.FileSystem.FileCopyProgress -= new IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
					}
					else
					{
						foreach (Track t in tmpTrackList)
						{
							ignoreCount++;
                            strFileName = t.Title;
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult(strFileName, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
						}
					}

                    // For unregistered software, successCount is written as the import count under
                    // the target serial number and as the export count under the source serial
                    // number.
                    if (!software.IsRegister)
                    {
                        ToolsHelper.RegisterInfo.DeviceRegInfo deviceInfo = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                        deviceInfo.WriteIniImportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                        deviceInfo.WriteIniExportNumByKey(spod.DeviceInfo.SerialNumber, successCount);
                    }

 				}
                else
                {
                    // Reached when threadBreak was set while the plist was being read. No tracks
                    // were prepared, so every input track is recorded as ignored.
                    foreach (Track t in TransData)
                    {
                        ignoreCount++;
                        strFileName = t.Title;
                        ResultList.MediaIgnoreCount += 1;
                        ResultList.RecordReult(strFileName, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                    }
                }
			}
			else
			{
				// Reached when threadBreak was set before any work started.
				foreach (Track t in TransData)
				{
					ignoreCount++;
                    strFileName = t.Title;
                    ResultList.MediaIgnoreCount += 1;
                    ResultList.RecordReult(strFileName, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
				}
			}

			// OnSyncCancelled is removed from each device that is not AirSync. This is skipped
			// when the runtime type name ends in "AirSyncImporter".
			if(!this.GetType().ToString().EndsWith("AirSyncImporter"))
			{
				if (!pod.DeviceInfo.IsAirSync)
                {
					pod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);
				}
				
				if(!spod.DeviceInfo.IsAirSync)
				{
					spod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);
				}
			}

			EndSync();
			OnFileProgressCompleteEvent("MSG_COM_Transfer_Result",false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), (TotalItem - successCount - exsitCount - ignoreCount).ToString(), ignoreCount.ToString());
		}

		/// <summary>
		/// PDF books are single files copied directly. Epub books are directory trees copied
		/// recursively. Any other media type copies nothing but still returns true. Returns false
		/// only when the source provider is null.
		/// </summary>
		private bool CopyiBookFileDeviceBetween(Track iBookTrack)
		{
			IPhoneConnector.IPhone iPhoneHandle = (IPhoneConnector.IPhone)spod.FileSystem.GetProvider();
			if (iPhoneHandle != null)
			{
				if (iBookTrack.MediaType == MediaType.PDFBooks)
				{
                    pod.FileSystem.CopyFileDeviceBetween(iBookTrack.SrcFilePath, iBookTrack.FilePath, spod.DriveLetter, pod.DriveLetter, iPhoneHandle);
				}
				else if(iBookTrack.MediaType == MediaType.Books)
				{
                    RecursiveCopyiBookFile(iBookTrack.SrcFilePath, iBookTrack.FilePath, iPhoneHandle);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies nothing if SrcFilePath is not a directory on the source. Otherwise it creates the
		/// destination directory, copies the files at this level, then recurses into each
		/// subdirectory, so every destination directory exists before its files are written.
		/// </summary>
		private void RecursiveCopyiBookFile(string SrcFilePath, string DesFilePath, IPhoneConnector.IPhone iPhoneHandle)
		{
			if (spod.FileSystem.DirectoryExists(SrcFilePath))
			{
				if (!pod.FileSystem.DirectoryExists(DesFilePath))
				{
					pod.FileSystem.CreateDirectory(DesFilePath);
				}

				List<IPhoneConnector.IPhoneFileInfo> totalFiles = iPhoneHandle.GetItemsInDirectory(SrcFilePath, IPhoneConnector.DirectoryItems.None);
				List<IPhoneConnector.IPhoneFileInfo> files = totalFiles.FindAll(f=>f.Type != IPhoneConnector.FileType.Directory);

				string strSrcBookFilePath;
				string strDesBookFilePath ="";
				foreach (IPhoneConnector.IPhoneFileInfo file in files)
				{
					strSrcBookFilePath = Path.Combine(SrcFilePath, file.Name);
					strDesBookFilePath = Path.Combine(DesFilePath, file.Name);

					pod.FileSystem.CopyFileDeviceBetween(strSrcBookFilePath, strDesBookFilePath, spod.DriveLetter, pod.DriveLetter, iPhoneHandle);
				}
					
				List<IPhoneConnector.IPhoneFileInfo> dirs = totalFiles.FindAll(f => f.Type == IPhoneConnector.FileType.Directory);
				foreach (IPhoneConnector.IPhoneFileInfo dir in dirs)
				{
					strSrcBookFilePath = Path.Combine(SrcFilePath, dir.Name);
					strDesBookFilePath = Path.Combine(DesFilePath, dir.Name);

					RecursiveCopyiBookFile(strSrcBookFilePath, strDesBookFilePath, iPhoneHandle);
				}
			}
		}

        /// <summary>
        /// For each input item, this computes the book size and, if the source path exists, creates
        /// a track and adds its plist entry. An item whose source path does not exist gets neither
        /// a track nor a result entry here. The returned list holds only newly created tracks,
        /// which are the ones DoProgress copies.
        /// </summary>
        protected List<Track> PrepareTrack(ref Dictionary<string, object> GlobaliBookPlistDic)
		{
            int TotalAnalyzeCount = 0;
			int SuccessAnlyCount = 0;
			List<Track> tmpTrackList = new List<Track>();
            string trackFieName = "";
			OnFileProgressMessageEvent("MSG_COM_Detect_Data");
			OnProgressTextBoxEvent("MSG_COM_Detecting_Database_Data");

			TotalAnalyzeCount = TransData.Count();
			for (int i = 0; i < TotalAnalyzeCount; i++)
			{
				Track item = TransData[i];
                string trackTitle = "";
				if (!threadBreak)
				{
                    // The size is set before CreateTrack, which passes ReviseSize to
                    // CalculateFileSize.
                    item.FileSize.ReviseSize = GetBookTotalSize(item.FilePath);

                    trackTitle = item.Title;
					OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", trackTitle );
					OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", (i + 1).ToString(), TotalAnalyzeCount.ToString());

                    bool IsOutofSpace = false;
                    if (this.spod.FileSystem.FileExists(Path.Combine(spod.DriveLetter, item.FilePath)))
                    {
                        Track track = null;
                        if (!CreateTrack(ref TotalAnalyzeCount , ref SuccessAnlyCount, ref tmpTrackList,i, item, ref IsOutofSpace, out track))
                        {
                            //整理剩余删除项
                            // The item that stopped the batch was already recorded, so the loop
                            // starts after it.
                            for (int j = i + 1; j < TotalAnalyzeCount; j++)
                            {
                                ignoreCount++;
                                item = TransData[j];
                                trackFieName = item.Title;
                                ResultList.MediaIgnoreCount += 1;
                                // The reason depends on what stopped the batch. Running out of
                                // device space gives the out-of-space message, and a product limit
                                // gives cancelled.
                                ResultList.RecordReult(trackFieName, CommonEnum.ResultTypeEnum.Ignore, 
                                        IsOutofSpace? "MSG_TranResult_Failed_Device_OutofSpace" : "MSG_TranResult_Cancelled");
                            }
                            break;
                        }
               
                        //更新Plist文件，写入iBook相关信息
                        if (track != null && track.MediaType == MediaType.Books)
                        {
                            AddiBookInfoToPlist(ref GlobaliBookPlistDic, track);
                        }
                        else if (track != null && track.MediaType == MediaType.PDFBooks)
                        {
                            AddPdfiBookInfoToPlist(ref GlobaliBookPlistDic, track);
                        }
                    }
				} 
                else
                {
                    ignoreCount++;
                    trackTitle = item.Title;
                    ResultList.MediaIgnoreCount += 1;
                    ResultList.RecordReult(trackTitle, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                }
			}
            return tmpTrackList;
        }

        /// <summary>
        /// Returns false only to stop the whole batch, on lack of disk space or a product limit. It
        /// returns true for a new track, a duplicate (track set to the existing one, not added to
        /// the list, so not copied) and an unknown error (track null, counted as failed).
        /// </summary>
        protected virtual bool CreateTrack(ref int TotalCount, ref int SuccessAnalyCount, ref List<Track> CompletedTrackList, int CurrentIndex, Track item,ref bool IsOutofSpace, out Track track)
        {
            NewTrack nTrack = Transfer.Util.UtilTools.AnalyCreateTrack(item,ContainRatingAndPlayCount);
            // Example: a Books item titled "Guide" gets "Guide.epub". Any other media type gets
            // ".pdf".
            nTrack.BookFileName = item.Title + (item.MediaType == MediaType.Books ? ".epub" : ".pdf"); 
            // Each catch below subtracts currentFileSize from transTotalSize, the running total
            // passed to Tracks.Add.
            CalculateFileSize(item.FileSize.ReviseSize);
            track = null;
            try
            {
                track = pod.Tracks.Add(nTrack, false,transTotalSize, spod);
            }
            catch (Exceptions.OutOfDiskSpaceException ex)
            {
                // Counts only this item as failed; the caller records the remaining ones as
                // ignored, because the batch stops here.
                faildCount++;
                ResultList.MediaFaildCount += 1;
                ResultList.RecordReult(item.Title, CommonEnum.ResultTypeEnum.Error, "MSG_TranResult_Failed_Device_OutofSpace");
                transTotalSize -= currentFileSize;

                //弹出警告对话框
                OnProgressPopupEvent(ex.MessageId, CommonEnum.ErrorLevelEnum.Error, ex.MsgParas);
                IsOutofSpace = true;
                return false;
            }
            catch (Exceptions.TrackAlreadyExistsException ex)
            {
                exsitCount++;
                ResultList.MediaExsitCount += 1;
                ResultList.RecordReult(item.Title, CommonEnum.ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed");
                transTotalSize -= currentFileSize;

                OnProgressTextBoxEvent(ex.MessageId, ex.MsgParas);
                track = ex.ExistingTrack;
                return true;
            }
            catch (Exception ex)
            {
                faildCount++;
                ResultList.MediaFaildCount += 1;
                ResultList.RecordReult(item.Title, CommonEnum.ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                transTotalSize -= currentFileSize;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                return true;
            }

            if (track != null)
            {
                CompletedTrackList.Add(track);
                OnTrackCreateCompletedEvent(track);
                SuccessAnalyCount++;

                //添加影响数据库重建的项
                _rebindSet.Add(track.MediaType);

                //判断免费限制
                if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.iNoteTime)
                {
                    // For the iNoteTime program type, the batch stops once
                    // CheckSoftwareIsNotSupportiTunes returns true. The track just created stays
                    // in the list.
                    if (software.CheckSoftwareIsNotSupportiTunes())
                    {
                        OnProductLimitUpdateEvent();
                        IsOutofSpace = false;
                        return false;
                    }
                }
                else
                {
                    if (!software.IsRegister)
                    {
                        // For unregistered software, the batch stops once SuccessAnalyCount plus
                        // MaxRefNum reaches ImportNum. Example: with ImportNum 20 and MaxRefNum
                        // 18, it stops after the second created track, which is still copied.
                        // IsOutofSpace is false, so the remaining items are recorded as cancelled.
                        if (SuccessAnalyCount + MaxRefNum >= software.ImportNum)
                        {
                            if (this.DeviceImportNum < SourceDeviceExportNum)
                            {
                                OnProductLimitShowAEvent();
                            }
                            else
                            {
                                OnProductLimitShowAEvent();
                            }
                            IsOutofSpace = false;
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 0 when the path is empty, does not exist on the source, or the provider is null.
        /// A directory is treated as an epub and summed recursively. Otherwise the path is treated
        /// as a pdf and its single file size is used.
        /// </summary>
        private uint  GetBookTotalSize(string BookPath)
        {
            uint Size = 0;
            if (!string.IsNullOrEmpty(BookPath) && this.spod.FileSystem.FileExists(BookPath))
            {
                IPhoneConnector.IPhone iPhoneHandle = (IPhoneConnector.IPhone)spod.FileSystem.GetProvider();
                if (iPhoneHandle != null)
                {
                    if (this.spod.FileSystem.DirectoryExists(BookPath))//epub
                    {
                        RecursionGetBookSize(BookPath, iPhoneHandle,ref Size);
                    }
                    else//pdf
                    {
                        Size = (uint)iPhoneHandle.GetFileInfo(BookPath).Size ;
                    }
                }
            }
            return Size;
        }

        /// <summary>
        /// Adds the sizes of the files and of the directory entries at this level, then descends
        /// into each subdirectory by its Path. Example: files of 100 and 50 plus a subfolder entry
        /// of size 4 that holds a 30-byte file give 100 + 50 + 4 + 30 = 184.
        /// </summary>
        private void  RecursionGetBookSize(string FolderPath, IPhoneConnector.IPhone iPhoneHandle,ref uint BookSize)
        {
            List<IPhoneConnector.IPhoneFileInfo> totalFiles = iPhoneHandle.GetItemsInDirectory(FolderPath, IPhoneConnector.DirectoryItems.None);
            if (totalFiles != null)
            {
                List<IPhoneConnector.IPhoneFileInfo> folders= totalFiles.FindAll(f => f.Type == IPhoneConnector.FileType.Directory);
                List<IPhoneConnector.IPhoneFileInfo> files = totalFiles.FindAll(f => f.Type != IPhoneConnector.FileType.Directory);                

                if (files != null)
                {
                    BookSize += (uint)files.ToList().Sum(f => f.Size);
                }

                if (folders != null)
                {
                    BookSize+= (uint)folders.ToList().Sum(f => f.Size);
                    if (folders.Count > 0)
                    {
                        foreach (IPhoneConnector.IPhoneFileInfo folderItem in folders)
                        {
                            this.RecursionGetBookSize(folderItem.Path, iPhoneHandle,ref BookSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one epub entry to the "Books" list. Album repeats the title. Path is the title
        /// plus ".epub", which matches the BookFileName set in CreateTrack. Persistent ID is DBId
        /// in uppercase hex, for example 255 gives "FF".
        /// </summary>
        private void AddiBookInfoToPlist(ref Dictionary<string, object> GlobaliBookPlistDic, Track trackItem)
        {
            List<object> list = (List<object>)GlobaliBookPlistDic["Books"];
            Dictionary<string, object> bookInfo = new Dictionary<string, object>();
            bookInfo.Add("Name", trackItem.Title);
            bookInfo.Add("Artist", trackItem.Artist);
            bookInfo.Add("Album", trackItem.Title);
            bookInfo.Add("Genre", trackItem.Genre);
            bookInfo.Add("Has Artwork", true);
            bookInfo.Add("Kind", "ebook");
            bookInfo.Add("Path", trackItem.Title + ".epub");
            bookInfo.Add("Persistent ID", trackItem.DBId.ToString("X"));
            list.Add(bookInfo);
        }

        /// <summary>
        /// Appends one pdf entry to the "Books" list with fixed artwork, kind, protection and MIME
        /// values. Path is the title plus ".pdf" and Persistent ID is DBId in uppercase hex.
        /// </summary>
        private static void AddPdfiBookInfoToPlist(ref Dictionary<string, object> GlobaliBookPlistDic, Track trackItem)
        {
            List<object> list = (List<object>)GlobaliBookPlistDic["Books"];
            Dictionary<string, object> pdfInfo = new Dictionary<string, object>();
            pdfInfo.Add("Name", trackItem.Title);
            pdfInfo.Add("Persistent ID", trackItem.DBId.ToString("X"));
            pdfInfo.Add("Has Artwork", false);
            pdfInfo.Add("Kind", "unknown");
            pdfInfo.Add("Is Protected", false);
            pdfInfo.Add("Path", trackItem.Title + ".pdf");
            pdfInfo.Add("Extension", "pdf");
            pdfInfo.Add("MIME Type", "application/pdf");
            list.Add(pdfInfo);
        }

        #region 事件
        protected override void OnDispose()
        {
            base.OnDispose();
        }
        #endregion
    }
}

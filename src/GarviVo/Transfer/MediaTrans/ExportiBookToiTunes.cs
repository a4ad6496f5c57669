/*
 * Copies books (ePub packages and PDF files) from a connected device to a local folder and adds
 * them to the iTunes library. BeforeProgress checks the device, starts a sync, loads the library
 * and attaches progress handlers. DoProgress then walks the selected tracks and calls
 * ExporterBooks for each one. ExporterBooks skips titles already in the library, copies a PDF
 * directly, or rebuilds an ePub folder locally, zips it and deletes the folder. Each file ready
 * for import is queued in UnitFilePath, which DoProgress hands to iTunes ten at a time and once
 * more at the end, while counters and ResultList record every processed item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo.IPodDevice.FileSystems;
using System.IO;
using GarviVo.Parsers.iTunesDB;
using iTunesAnalyze.LibraryWriteData;
using GarviVo.CommonEnum;
using GarviVo.Parsers;
using IPhoneConnector;
using ToolsHelper;
using iTunesAnalyze;
using iTunesAnalyze.Util;
using iTunesAnalyze.Entity;



namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// Export job built on iTunesLibExporter; it overrides BeforeProgress, which returns false to
    /// stop the job, and DoProgress, which does the copying and importing.
    /// </summary>
    public class ExportiBookToiTunes : iTunesLibExporter
    {
        /// <summary>
        /// Tracks chosen for export, set by the constructor; DoProgress does no copying when this
        /// list is null or empty.
        /// </summary>
        private List<GarviVo.Parsers.iTunesDB.Track> ExportTrack;

        /// <summary>
        /// iTunes主播放列表
        /// </summary>
        private iTunesAnalyze.Entity.Playlist MasterPlaylist = null;

        /// <summary>
        /// iTunes媒体库音乐列表
        /// </summary>
        private List<iTunesAnalyze.Entity.Track> iTunesTrackList = null;

        /// <summary>
        /// iTunes媒体库播放列表
        /// </summary>
        private List<iTunesAnalyze.Entity.Playlist> iTunesPlaylistList = null;

        /// <summary>
        /// Queue of local files waiting to be imported. ExporterBooks adds at most one entry per
        /// book, and DoProgress compares its count before and after each call to tell whether the
        /// current item was queued, then clears it after each import.
        /// </summary>
        private List<UnitFileEntity> UnitFilePath = new List<UnitFileEntity>();

        /// <summary>
        /// An empty localSaveFolderPath is allowed; DoProgress then falls back to the iTunes music
        /// folder.
        /// </summary>
        public ExportiBookToiTunes(string identify, List<GarviVo.Parsers.iTunesDB.Track> trackList, string localSaveFolderPath)
            : base(identify, localSaveFolderPath)
        {
            // These values are assigned here as well as passed to the base constructor.
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.ExportTrack = trackList;
            this.LocalSaveFolderPath = localSaveFolderPath;
        }

        /// <summary>
        /// 进度条前处理
        /// </summary>
        /// <returns>true 继续执行，false 退出</returns>
        protected override bool BeforeProgress()
        {
            // Without a device there is nothing to export, so the job stops before any sync is
            // started.
            if (pod != null)
            {
                //如果手机数据不完整
                if (pod.MediaDamage)
                {
                    // A damaged media database stops the job before StartSync, so no EndSync is
                    // needed on this path.
                    base.OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, pod.DeviceInfo.DeviceName);
                    return false;
                }

                // When CheckShareExporterInfo fails, the method returns false without starting a
                // sync or loading the library.
                if (CheckShareExporterInfo())
                {
                    // Sync is started before the library is loaded; if iTunes is not open it is
                    // ended again before this method returns false.
                    pod.StartSync();

                    // Shown while LoadiTunesLib reads the configuration and loads the library.
                    base.OnProgressTextBoxEvent("MSG_ItunesLib_Accessing_Library");

                    //读取配置文件，加载itunes
                    iTuneslib = LoadiTunesLib(false);

                    // The copy handlers are attached only after this check, so none stay attached
                    // if iTunes is not open.
                    if (itunesApp == null || iTuneslib == null)
                    {
                        // Asks the user to open iTunes; the job ends here and the sync started
                        // above is ended again.
                        base.OnProgressTextBoxEvent("MSG_ItunesLib_Wait_For_Opening");
                        pod.EndSync();
                        return false;
                    }
                    // The two file-system handlers are detached again at the end of DoProgress.
                    pod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(OnFileCopyProgress);
                    pod.FileSystem.SyncCancelled += new EventHandler(OnSyncCancelled);
                    // These three handlers relay progress and completion messages from the iTunes
                    // application object.
                    itunesApp.ProssgerMessageEvent += new iTunesAppClass.ProssgerMessageHandler(OnProssgerMessageEvent);
                    itunesApp.CopyFilePrssagerEvent += new iTunesAppClass.CopyFileProssgerHandler(OnCopyFilePrssagerEvent);
                    itunesApp.FinshEvent += new iTunesAppClass.FinshHandler(OnFinshEvent);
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
        /// <summary>
        /// 执行进度条
        /// </summary>
        protected override void DoProgress()
        {
            // Runs after BeforeProgress has returned true; it copies each book, queues it for
            // import and records one result per processed item.
            if (pod != null )
            {
                // With no tracks, the method only detaches the file-system handlers and ends the
                // sync.
                if (ExportTrack != null && ExportTrack.Count > 0)
                {
                    // A folder given by the caller is created if it does not exist yet.
                    if (!string.IsNullOrEmpty(LocalSaveFolderPath))
                    {
                        if (!Directory.Exists(LocalSaveFolderPath))
                        {
                            Directory.CreateDirectory(LocalSaveFolderPath);
                        }
                    }
                    else
                    {
                        // Without a given folder, the iTunes music folder is used.
                        LocalSaveFolderPath = iTunesAppClass.GetiTunesMusicFolder();

                        if (string.IsNullOrEmpty(LocalSaveFolderPath))
                        {
                            //第一次使用iTunes，不知道iTunes媒体库安装路径，自动初始化iTunes媒体库
                            if (!System.IO.File.Exists(UtilTool.ReadiTunesMuiscFolder() + "\\iTunes\\iTunes Library.itl"))
                            {
                                // No library file exists yet, so a new library is created with
                                // LoadiTunesLib(true) and its music folder is read again.
                                base.OnFileProgressMessageEvent("MSG_ItunesLib_Init_Lib");
                                //生成新的ITM文件
                                iTuneslib = LoadiTunesLib(true);
                                LocalSaveFolderPath = iTunesAppClass.GetiTunesMusicFolder();

                            }
                            else
                            {
                                // The library exists but its music folder is unknown, so the
                                // folder that holds the library is used.
                                LocalSaveFolderPath = UtilTool.ReadiTunesMuiscFolder();
                            }
                        }
                    }
                    // TotalItem is the denominator of the "current/total" progress messages.
                    TotalItem = ExportTrack.Count();

                    // The disk holding the save folder; ExporterBooks checks its free space and
                    // its name appears in out-of-space messages.
                    DriveInfo driveRoot = new DriveInfo(Path.GetPathRoot(LocalSaveFolderPath).ToString());

                    // A copy of the export list used only to sum file sizes.
                    List<GarviVo.Parsers.iTunesDB.Track> tracks = ExportTrack.Cast<GarviVo.Parsers.iTunesDB.Track>().Select(t => t).ToList<GarviVo.Parsers.iTunesDB.Track>();
                    // Total bytes to transfer; skipped and existing items add their size to
                    // CopidByte so byte progress can still reach this total.
                    transTotalSize = tracks.Sum(p => p.FileSize.ByteCount);


                    CalculateTimer.Start();

                    // Counts items handled in this run; together with DeviceExportNum it is
                    // checked against the export limit of an unregistered copy.
                    int currentCopyCount = 0;
                    string fileName = "";
                    string extension = "";
                    // Becomes false once ExporterBooks reports a lack of space and never turns
                    // true again. Example: with ten tracks and no room at the third, items four to
                    // ten all take the ignore branch below.
                    bool isGetFilePath = true;

                    // Running number of files handed to iTunes, shown as "n/TotalItem".
                    int totalCount = 0;
                    foreach (GarviVo.Parsers.iTunesDB.Track item in ExportTrack)
                    {
                        // Once threadBreak is set, each remaining item is recorded as cancelled
                        // instead of copied.
                        if (!threadBreak)
                        {
                            // Incremented before processing, so progress shows the 1-based
                            // position of the current item.
                            CurrentItem++;
                            try
                            {
                                //获取数据成功
                                if (isGetFilePath)
                                {

                                    //导出书籍
                                    int queuedCount = UnitFilePath.Count();
                                    // ExporterBooks returns false only when the local disk lacks
                                    // space; it records existing, failed and skipped items itself.
                                    isGetFilePath = ExporterBooks(driveRoot, item);

                                    //主要是提示进度
                                    base.OnFileProgressMessageEvent("MSG_COM_Copying_File", item.Title);
                                    base.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);

                                    successCount++;
                                    currentCopyCount++;

                                    // Builds the report name from the title plus the extension of
                                    // the device path unless the title already ends with it.
                                    // Example: Title "Guide" and FilePath "Books/ab.pdf" give
                                    // "Guide.pdf"; Path.GetFileName also drops any folder part
                                    // contained in the title.
                                    extension = Path.GetExtension(item.FilePath);
                                    if (!string.IsNullOrEmpty(extension))
                                    {
                                        if (!item.Title.EndsWith(extension))
                                        {
                                            fileName = Path.GetFileName(item.Title + Path.GetExtension(item.FilePath));
                                        }
                                        else
                                        {
                                            fileName = item.Title;
                                        }
                                    }
                                    else
                                    {
                                        fileName = item.Title;
                                    }

                                    // Only a book queued for the import is recorded as a success;
                                    // ExporterBooks records the others.
                                    if (UnitFilePath.Count() > queuedCount)
                                    {
                                        ResultList.MediaSuccessCount++;
                                        ResultList.RecordReult(fileName, ResultTypeEnum.Success, "MSG_TranResult_Success");
                                    }

                                    //导入iTunes
                                    if (UnitFilePath.Count() >= 10)
                                    {
                                        totalCount += UnitFilePath.Count();
                                        base.OnProgressTextBoxEvent("MSG_ItunesLib_Add_Item", totalCount + "/" + TotalItem);

                                        ImportFilesToiTunesLib(UnitFilePath);

                                        // Clearing after the import keeps the same files from
                                        // being imported twice.
                                        UnitFilePath.Clear();
                                        GC.Collect();
                                    }

                                }
                                else
                                {
                                    // Reached for every item after the disk ran out of space; the
                                    // item is recorded as ignored with the disk name.
                                    ignoreCount++;
                                    extension = Path.GetExtension(item.FilePath);
                                    if (!string.IsNullOrEmpty(extension))
                                    {
                                        if (!item.Title.EndsWith(extension))
                                        {
                                            fileName = Path.GetFileName(item.Title + Path.GetExtension(item.FilePath));
                                        }
                                        else
                                        {
                                            fileName = item.Title;
                                        }
                                    }
                                    else
                                    {
                                        fileName = item.Title;
                                    }
                                    // The skipped size is counted as transferred so byte progress
                                    // still reaches transTotalSize.
                                    CopidByte += item.FileSize.ByteCount;
                                    ResultList.MediaIgnoreCount++;
                                    ResultList.RecordReult(fileName, ResultTypeEnum.Ignore, "MSG_TranResult_Failed_Driver_OutofSpace", driveRoot.Name);
                                }
                            }
                            catch
                            {
                                // Any exception in copying, zipping or importing lands here,
                                // including the IOException CombineInFolder throws for a title
                                // that would lead outside the save folder; the item is recorded as
                                // an unknown error.
                                faildCount++;
                                extension = Path.GetExtension(item.FilePath);
                                if (!string.IsNullOrEmpty(extension))
                                {
                                    if (!item.Title.EndsWith(extension))
                                    {
                                        fileName = Path.GetFileName(item.Title + Path.GetExtension(item.FilePath));
                                    }
                                    else
                                    {
                                        fileName = item.Title;
                                    }
                                }
                                else
                                {
                                    fileName = item.Title;
                                }
                                ResultList.MediaFaildCount++;
                                ResultList.RecordReult(fileName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                            }

                            // Product limits are checked after every item; breaking out leaves the
                            // loop but still runs the final import of queued files.
                            if (software.ProgramBaseInfo.AppType == RegisterInfo.ProgramType.iMedia)
                            {
                                if (software.CheckSoftwareIsNotSupportiTunes())
                                {
                                    base.OnProductLimitUpdateEvent();
                                    break;
                                }
                            }
                            else
                            {
                                // Example: with ExportNum 20 and DeviceExportNum 18, the loop
                                // stops after the second item, because 2 + 18 >= 20.
                                if (!software.IsRegister && (currentCopyCount + DeviceExportNum >= software.ExportNum))
                                {
                                    base.OnProductLimitShowAEvent();
                                    break;
                                }
                            }


                        }
                        else
                        {
                            // Cancelled before this item started; the item is recorded as ignored
                            // with the cancel message.
                            ignoreCount++;
                            extension = Path.GetExtension(item.FilePath);
                            if (!string.IsNullOrEmpty(extension))
                            {
                                if (!item.Title.EndsWith(extension))
                                {
                                    fileName = Path.GetFileName(item.Title + Path.GetExtension(item.FilePath));
                                }
                                else
                                {
                                    fileName = item.Title;
                                }
                            }
                            else
                            {
                                fileName = item.Title;
                            }
                            ResultList.MediaIgnoreCount++;
                            ResultList.RecordReult(fileName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                        }
                    }

                    //最后导入iTunes
                    if (UnitFilePath.Count() > 0)
                    {
                        // Imports the remaining fewer than ten queued files.
                        totalCount += UnitFilePath.Count();
                        base.OnProgressTextBoxEvent("MSG_ItunesLib_Add_Item", totalCount + "/" + TotalItem);

                        ImportFilesToiTunesLib(UnitFilePath);

                        UnitFilePath.Clear();
                        GC.Collect();
                    }
                    if (this.software.IsNeedRegister && !this.software.IsRegister)
                    {
                        // An unregistered copy stores this run's success count under the device
                        // serial number.
                        RegisterInfo.DeviceRegInfo deviceRegEntity = RegisterInfo.DeviceRegInfo.getInstence();
                        deviceRegEntity.WriteIniExportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                    }

                    base.OnProgressTextBoxEvent("MSG_COM_Transfer_Completed");
                    // Reports success, existing, failed and ignored counts in that order.
                    base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
                }
            }
            // Detaches the handlers attached in BeforeProgress, even when there was nothing to
            // export.
            pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
            pod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);

            this.EndSync();
        }

        /// <summary>
        /// 获取 ePub 电子书籍包下的相关数据信息。并建立文件夹结构
        /// </summary>
        /// <param name="bookPath">ePub 书籍包文件</param>
        /// <returns>返回该ePub 文件信息列表</returns>
        private List<IPhoneFileInfo> GetEpubBookFile(string bookPath)
        {
            // Lists the direct entries of a directory on the device. It returns null for an empty
            // path or when the provider is not an IPhone; CreateDirectory calls it again for each
            // subfolder.
            if (!string.IsNullOrEmpty(bookPath))
            {
                IPhone Iphone = pod.FileSystem.GetProvider() as IPhone;
                if (Iphone != null)
                {
                    // default(DirectoryItems) is passed as the listing option.
                    List<IPhoneFileInfo> fileInfoList = Iphone.GetItemsInDirectory(bookPath, default(DirectoryItems));
                    return fileInfoList;
                }
            }
            return null;
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="FileInfoList">文件信息列表</param>
        /// <param name="FolderPath">文字夹路径</param>
        private void CreateDirectory(List<IPhoneFileInfo> FileInfoList, string FolderPath)
        {
            // Rebuilds the device folder tree below FolderPath and copies each file to the same
            // relative place; a null or empty list does nothing.
            if (FileInfoList != null && FileInfoList.Count > 0)
            {
                foreach (var item in FileInfoList)
                {
                    if (item.Type == FileType.Directory)
                    {
                        string DirPath = CombineInFolder(FolderPath, item.Name);
                        List<IPhoneFileInfo> items = GetEpubBookFile(item.Path);
                        // Only folders that contain entries are created and descended into, so
                        // empty device folders have no local copy.
                        if (items != null && items.Count > 0)
                        {
                            if (!System.IO.Directory.Exists(DirPath))
                            {
                                System.IO.Directory.CreateDirectory(DirPath);
                            }
                            CreateDirectory(items, DirPath);
                        }
                    }
                    else
                    {
                        //产生进度
                        base.OnFileProgressMessageEvent("MSG_iBook_Copy", item.Name);
                        // Each local name goes through CombineInFolder, so a device entry name
                        // that leads outside FolderPath throws instead of being written.
                        string fileFullName = CombineInFolder(FolderPath, item.Name);
                        pod.FileSystem.CopyFileFromDevice(item.Path, fileFullName);
                    }
                }

            }
        }

        /// <summary>
        /// 组合路径，并确认结果位于指定文件夹之内
        /// </summary>
        /// <param name="folderPath">文件夹路径</param>
        /// <param name="name">文件或文件夹名称</param>
        /// <returns>组合后的路径</returns>
        private static string CombineInFolder(string folderPath, string name)
        {
            // A null folder is treated as empty, which resolves to the current directory.
            string baseFolder = folderPath ?? string.Empty;
            // The trailing separator makes the prefix test match whole folder names, so "C:\Books"
            // does not accept "C:\BooksOld\x".
            string baseFull = Path.GetFullPath(baseFolder.Length == 0 ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // When name is rooted, Path.Combine returns name itself, which then fails the check
            // unless it lies inside the folder.
            string combined = Path.Combine(baseFolder, name);
            string fullPath = Path.GetFullPath(combined.Length == 0 ? "." : combined);
            // Example: folder "C:\Books" and name "..\x" resolve to "C:\x", which does not start
            // with "C:\Books\", so an IOException is thrown. The comparison ignores case.
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("The path is outside the target folder: " + name);
            }
            // The combined path is returned as built, not the full path used for the check.
            return combined;
        }



        /// <summary>
        /// 从设备导出书籍
        /// </summary>
        /// <param name="driveRoot">本地保存路径所在磁盘</param>
        /// <param name="bookItem">iTunesDB对象</param>
        private bool ExporterBooks(DriveInfo driveRoot, GarviVo.Parsers.iTunesDB.Track bookItem)
        {
            // Returns false only when the local disk lacks space; every other outcome, including
            // existing titles, failures and unknown media types, returns true so the caller goes
            // on with the next item.
            string iPodFileName = "";
            string localFileName = string.Empty;
            long AvailableFreeSpace = 0;
            // First check: the free space of the save disk must exceed the book's size.
            AvailableFreeSpace = driveRoot.AvailableFreeSpace;
            if (!CheckTrackExsit(bookItem))
            {
                if (AvailableFreeSpace > bookItem.FileSize.ByteCount)
                {
                    if (!string.IsNullOrEmpty(bookItem.FilePath))
                    {
                        //显示搜索进度
                        base.OnFileProgressMessageEvent("MSG_COM_Detect_Data");

                        base.OnFileProgressMessageEvent("MSG_COM_Detecting_Database_Data");
                        // An ePub book sits on the device as a folder of files, so it is copied
                        // file by file and zipped into one .epub locally.
                        if (bookItem.MediaType == GarviVo.Parsers.iTunesDB.MediaType.Books)
                        {
                            iPodFileName = Path.Combine(pod.DriveLetter, bookItem.FilePath);
                            List<IPhoneFileInfo> items = GetEpubBookFile(iPodFileName);
                            // An empty or unreadable book folder queues nothing and the method
                            // still returns true.
                            if (items != null && items.Count > 0)
                            {
                                base.OnProgressTextBoxEvent("MSG_COM_Copying_files");
                                // The working folder is named after the title and marked hidden
                                // while it exists.
                                string LocalBookForder = CombineInFolder(LocalSaveFolderPath, bookItem.Title);
                                Directory.CreateDirectory(LocalBookForder);
                                FileAttributes attributes = File.GetAttributes(LocalBookForder);
                                File.SetAttributes(LocalBookForder, attributes | FileAttributes.Hidden);

                                DriveInfo localBookDrive = new DriveInfo(Path.GetPathRoot(LocalBookForder));
                                AvailableFreeSpace = localBookDrive.AvailableFreeSpace;
                                // Twice the book size is required because the unpacked folder and
                                // the new zip are on disk together until the folder is deleted.
                                if (AvailableFreeSpace > bookItem.FileSize.ByteCount * 2)
                                {
                                    CreateDirectory(items, LocalBookForder);

                                    string epubPath = bookItem.Title + ".epub";
                                    string[] files = ZipClass.GetFiles(LocalBookForder);
                                    // The .epub is written beside the working folder, directly in
                                    // the save folder.
                                    string tempPath = CombineInFolder(LocalSaveFolderPath, epubPath);
                                    base.OnProgressTextBoxEvent("MSG_iBook_Delete_Temp");

                                    ZipClass.MakeZipFile(files, tempPath, 6, null, "");

                                    //删除之前的目录
                                    if (Directory.Exists(LocalBookForder))
                                    {
                                        // The unpacked folder is removed once the zip has been
                                        // made.
                                        Directory.Delete(LocalBookForder, true);
                                    }

                                    // Only a zip that really exists is queued for import.
                                    if (File.Exists(tempPath))
                                    {
                                        UnitFilePath.Add(new UnitFileEntity { FileaPth = tempPath, PlayedCount = 0, Rating = ItemRamting.NoRating });
                                    }
                                }
                                else
                                {
                                    //磁盘剩余空间不足
                                    base.OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Error, driveRoot.Name);

                                    // Running out of space ends the run in practice: this item
                                    // counts as failed, and the caller records every item not yet
                                    // processed as ignored.
                                    faildCount++;
                                    ResultList.MediaFaildCount++;
                                    ResultList.RecordReult(bookItem.Title + ".epub", ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", driveRoot.Name);
                                    //已筛选过，不需要再检测notracks
                                    return false;
                                }
                            }
                        }
                        else if (bookItem.MediaType == GarviVo.Parsers.iTunesDB.MediaType.PDFBooks)
                        {
                            iPodFileName = Path.Combine(pod.DriveLetter, bookItem.FilePath);
                            // Index must be above zero, so a path with no dot or one starting with
                            // a dot is skipped and recorded as failed.
                            int Index = bookItem.FilePath.LastIndexOf(".");
                            if (Index > 0)
                            {
                                // Keeps the extension with its dot. Example: FilePath
                                // "Books/ab.pdf" gives Index pointing at ".pdf", so Title "Guide"
                                // becomes "Guide.pdf" and a Title "Guide.pdf" stays as it is.
                                string extion = bookItem.FilePath.Substring(Index, bookItem.FilePath.Length - Index);
                                string fileName = bookItem.Title.EndsWith(extion) ? bookItem.Title : bookItem.Title + extion;
                                string LocalBookForder = CombineInFolder(LocalSaveFolderPath, fileName);

                                DriveInfo localBookDrive = new DriveInfo(Path.GetPathRoot(LocalBookForder));
                                AvailableFreeSpace = localBookDrive.AvailableFreeSpace;
                                // A PDF is copied in one piece, so 1.5 times its size in free
                                // space is required.
                                if (AvailableFreeSpace > bookItem.FileSize.ByteCount * 1.5)
                                {
                                    base.OnProgressTextBoxEvent("MSG_COM_Copying_files");
                                    pod.FileSystem.CopyFileFromDevice(iPodFileName, LocalBookForder);
                                    if (File.Exists(LocalBookForder))
                                    {
                                        // Queued only once the copy exists on disk.
                                        UnitFilePath.Add(new UnitFileEntity { FileaPth = LocalBookForder, PlayedCount = 0, Rating = ItemRamting.NoRating });
                                    }
                                }
                                else
                                {
                                    //磁盘剩余空间不足
                                    base.OnProgressPopupEvent("MSG_COM_System_Out_Of_Space", ErrorLevelEnum.Error, driveRoot.Name);

                                    faildCount++;

                                    ResultList.MediaFaildCount++;
                                    ResultList.RecordReult(bookItem.Title, ResultTypeEnum.Error, "MSG_TranResult_Failed_Device_OutofSpace");
                                    //已筛选过，不需要再检测nomedia
                                    return false;
                                }
                            }
                            else
                            {
                                // The item is recorded as an unknown error and the method returns
                                // true, so later items are still copied.
                                ResultList.MediaFaildCount++;
                                ResultList.RecordReult(bookItem.Title, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                            }
                        }
                    }
                }
                else
                {
                    //磁盘剩余空间不足
                    base.OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Error, driveRoot.Name);

                    // The first space check failed; the item is recorded as failed under its
                    // report name.
                    faildCount++;
                    string extension = Path.GetExtension(bookItem.FilePath);
                    string fileName = "";
                    if (!string.IsNullOrEmpty(extension))
                    {
                        if (!bookItem.Title.EndsWith(extension))
                        {
                            fileName = Path.GetFileName(bookItem.Title + Path.GetExtension(bookItem.FilePath));
                        }
                        else
                        {
                            fileName = bookItem.Title;
                        }
                    }
                    else
                    {
                        fileName = bookItem.Title;
                    }

                    ResultList.MediaFaildCount++;
                    ResultList.RecordReult(fileName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", driveRoot.Name);
                    //已筛选过，不需要再检测noTracks
                    return false;
                }
            }
            else
            {
                string fileName = "";
                if (bookItem.MediaType == GarviVo.Parsers.iTunesDB.MediaType.Books)
                {
                    // An ePub is reported under its title with ".epub", the name its zip would
                    // have had.
                    fileName = bookItem.Title + ".epub";
                }
                else
                {
                    string extension = Path.GetExtension(bookItem.FilePath);
                    if (!bookItem.Title.EndsWith(extension))
                    {
                        fileName = Path.GetFileName(bookItem.Title + Path.GetExtension(bookItem.FilePath));
                    }
                    else
                    {
                        fileName = bookItem.Title;
                    }
                }

                // Existing titles count as transferred bytes so byte progress still reaches its
                // total.
                exsitCount++;
                ResultList.MediaExsitCount++;
                CopidByte += bookItem.FileSize.ByteCount;
                ResultList.RecordReult(fileName, ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed");


            }
            return true;
        }


        /// <summary>
        /// iTunes 媒体库中是否已存在此歌曲
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        private bool CheckTrackExsit(GarviVo.Parsers.iTunesDB.Track track)
        {
            // Loads the library on first use; when it cannot be loaded, no track is found, so
            // every book is treated as new.
            if (iTuneslib == null)
            {
                iTuneslib = LoadiTunesLib(false);
            }
            // Tracks and playlists are read once and kept for the rest of the run; the master
            // playlist is cached from them.
            if ((iTunesTrackList == null || iTunesPlaylistList == null) && iTuneslib != null)
            {
                //获取曲目和播放列表
                iTunesTrackList = iTuneslib.Tracks;
                iTunesPlaylistList = iTuneslib.Playlists;

                if (iTunesPlaylistList != null && iTunesPlaylistList.Count > 0)
                {
                    MasterPlaylist = iTunesPlaylistList.Where(p => p.Master == true).First();
                }
            }

            List<iTunesAnalyze.Entity.Track> trackItem = null;
            if (iTunesTrackList != null)
            {
                // A library track matches only when name, album and artist all equal the book's
                // title, album and artist, compared with ordinal, case-sensitive string equality.
                var itrack = from p in iTunesTrackList
                             where p.Name == track.Title && p.Album == track.Album && p.Artist == track.Artist
                             select p;
                trackItem = itrack != null ? itrack.ToList() : null;
            }
            if (trackItem == null || trackItem.Count == 0)
            {
                return false;
            }
            return true;
        }
    }
}

/*
 * Imports local epub and pdf files onto a connected device as book tracks. After BeforeProgress
 * checks the device and hooks its copy events, DoProgress sorts the paths by type, loads the
 * device's global book plist and runs two passes: PrepareTrack adds a database track and a plist
 * entry per book, both are saved, and only then does ImportiBookToDevice copy the files. Epubs are
 * unzipped to a session temp folder and copied as folder trees, while pdfs go as single files
 * under a random name. Both passes share CurrentItem, transTotalSize, the result counters and
 * threadBreak, which turns leftover books into cancelled results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo.CPod;
using GarviVo.Exceptions;
using GarviVo.Parsers.DB.DBase.DBAccess;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Parsers.SQLite;
using System.IO;
using ToolsHelper.SysLog;
using GarviVo.CommonEnum;
using GarviVo.IPodDevice.FileSystems;
using GarviVo.Transfer.Entity;
using GarviVo.Transfer.Util;
using ToolsHelper;
using ToolsHelper.Plist;
using System.Xml;
using GarviVo.Transfer.Manager;

namespace GarviVo.Transfer.MediaTrans
{
    public class BookFileImporter : AbstractProgress
    {
        /// <summary>
        /// Paths of the books to import, as passed to the constructor; DoProgress sorts them by
        /// type and reports every one as cancelled when the run is stopped before it starts.
        /// </summary>
        private string[] BooksArray;
        /// <summary>
        /// Looks the device up by its key. pod is not checked here; BeforeProgress returns false
        /// when it is null, and the rest of the class relies on that check having passed.
        /// </summary>
        public BookFileImporter(string identify,string[] bookArray)
            : base()
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            this.TransType = TransTypeEnum.Import;
            BooksArray = bookArray;
        }

        /// <summary>
        /// Gatekeeper for DoProgress. It returns false without touching the device when there is no
        /// pod, when the pod's media database is flagged damaged (after a popup naming the device),
        /// or when CheckShareImporterInfo refuses. Only on success does it call StartSync and
        /// attach the copy-progress and cancel handlers, which DoProgress detaches at its end.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (pod!= null)
            {
                if (pod.MediaDamage)
                {
                    OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error,
                        pod.DeviceInfo.DeviceName);
                    return false;
                }

                if (CheckShareImporterInfo())
                {
                    pod.StartSync();
                    // These handlers are removed at the end of DoProgress using new delegate
                    // instances; removal still works because delegates compare equal by target and
                    // method.
                    pod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(OnFileCopyProgress);
                    pod.FileSystem.SyncCancelled += new EventHandler(OnSyncCancelled);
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
        /// Drives the whole import. When threadBreak is already set, every path is just recorded as
        /// cancelled. Otherwise it reads the device's global book plist, runs PrepareTrack to add
        /// tracks and plist entries, saves the database and plist, and only then copies files with
        /// ImportiBookToDevice. If saving throws, the prepared books are marked failed and
        /// threadBreak is set so the copy pass records them instead of copying. It ends by
        /// reporting the totals, storing the import count for unregistered copies and unhooking the
        /// file-system events.
        /// </summary>
        protected override void DoProgress()
        {
            if (!threadBreak)
            {
                List<string> EpubBookPath = new List<string>();
                List<string> PdfBookPath = new List<string>();
                string OperatedBook = "";
                // BooksArray.Length is read before the null check below, so a null array fails
                // here. An empty array leaves EpubBookPath and PdfBookPath empty.
                TotalItem = BooksArray.Length;
                // Matching is a substring test on the whole path, not an extension check, so a
                // path such as "notes.pdf.txt" goes into the pdf list.
                if ((BooksArray != null)&&(BooksArray.Length>0))
                {
                    //获取epub格式的iBook文件
                    EpubBookPath = (from p in BooksArray.ToList() where p.Contains(".epub") select p).ToList<string>();

                    //获取pdf格式的iBook文件
                    PdfBookPath = (from p in BooksArray.ToList() where p.Contains(".pdf") select p).ToList<string>();

                }
                // Any path that matched neither list makes TotalItem exceed the two counts; five
                // paths with three epubs and one pdf give 5 > 4, and a single reminder lists the
                // supported extensions.
                if (TotalItem > EpubBookPath.Count() + PdfBookPath.Count())
                {
                    string MediaType = Nodes.Category_iBooks.ToString();
                    // Keeps the text after the first underscore, so "Category_iBooks" becomes
                    // "iBooks"; with no underscore IndexOf gives -1, the start index becomes 0 and
                    // the whole string is kept.
                    MediaType = MediaType.Substring(MediaType.IndexOf('_') + 1);

                    OnProgressPopupEvent("MSG_IMP_MediaType_Supported_Media", ErrorLevelEnum.Remind, MediaType, ".epub,.pdf");
                }
                List<iBookImportDescribe> CompleteiBookPath = new List<iBookImportDescribe>();
                Dictionary<string, object> GlobaliBookPlistDic = null;
                iBookPlistParse parse = new iBookPlistParse();

                if (!threadBreak)
                {
                    try
                    {
                        // A malformed plist only produces a progress message; the run goes on with
                        // the empty fallback built below.
                        GlobaliBookPlistDic = parse.ParsePlist(pod);
                    }
                    catch (XmlException)
                    {
                        OnFileProgressMessageEvent("MSG_iBook_Cannot_Read_Plist");
                    }

                    // Builds an empty plist holding a "Books" list, so AddiBookInfoToPlist and
                    // AddPdfiBookInfoToPlist can always cast that entry and append to it.
                    if (GlobaliBookPlistDic == null)
                    {
                        GlobaliBookPlistDic = new Dictionary<string, object>();
                        List<object> objs = new List<object>();
                        GlobaliBookPlistDic.Add("Books", objs);
                    }
                }

                if (!threadBreak)
                {
                    // Tracks are added to the device database before any file is copied; the try
                    // block below then saves the database and the plist together.
                    PrepareTrack(ref EpubBookPath, ref PdfBookPath, ref CompleteiBookPath, ref GlobaliBookPlistDic);
                    try
                    {
                        pod.SaveChanges();
                        parse.SaveiBookPlist(pod, ref GlobaliBookPlistDic);

                    }
                    catch
                    {
                        // A failure in either save lands here. successCount is zeroed so nothing
                        // is stored as imported, and each prepared book is re-marked failed in
                        // ResultList under the same name the copy pass would use: the extracted
                        // folder name with ".epub" appended, or the pdf file name.
                        OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error,
                        pod.DeviceInfo.DeviceName);
                        successCount = 0;
                        foreach (var iBook in CompleteiBookPath)
                        {
                            switch (iBook.iBookCategory)
                            {
                                case "epub":
                                    OperatedBook = Path.GetFileName(iBook.iBoolLocalPath);
                                    if (!OperatedBook.Contains(".epub"))
                                        OperatedBook += ".epub";
                                    break;
                                case "pdf":
                                    OperatedBook = Path.GetFileName(iBook.iBoolLocalPath);
                                    break;

                            }
                            ResultList.ChangeItemStatus(OperatedBook, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled");
                        }
                        // With threadBreak set, ImportiBookToDevice below takes its cancelled
                        // branch for every entry, so no file reaches the device after a failed
                        // save.
                        threadBreak = true;
                    }



                    // PrepareTrack has already advanced CurrentItem once per book; resetting it
                    // lets the copy pass count from one again against the same TotalItem.
                    CurrentItem = 0;
                    CalculateTimer.Start();
                    OnProgressTextBoxEvent("MSG_COM_Copying_files");
                    ImportiBookToDevice(ref CompleteiBookPath);
                    OnFileProgressMessageEvent("MSG_COM_Update_DataBase");

                }
                else
                {
                    // Reached when threadBreak was set while the plist was being read, before any
                    // track was added; every input path counts as ignored.
                    foreach (string filePath in BooksArray)
                    {
                        ignoreCount++;
                        OperatedBook = Path.GetFileName(filePath);
                        ResultList.MediaIgnoreCount += 1;
                        ResultList.RecordReult(OperatedBook, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled");
                    }
                }
                // For unregistered copies that need registration, this run's successCount is
                // written against the device serial number; PrepareTrack enforces the limit by
                // comparing its own count plus DeviceImportNum with ImportNum.
                if ((software.IsNeedRegister) && (!software.IsRegister))
                {
                    ToolsHelper.RegisterInfo.DeviceRegInfo devRegInfo = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                    devRegInfo.WriteIniImportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                }
                this.OnProgressTextBoxEvent("MSG_COM_Transfer_Completed");
                this.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(),
                        exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
            }
            else
            {
                string OperatedBook = "";
                foreach (string filePath in BooksArray)
                {
                    ignoreCount++;
                    OperatedBook = Path.GetFileName(filePath);
                    ResultList.MediaIgnoreCount += 1;
                    ResultList.RecordReult(OperatedBook, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled");

                }
            }
            // Detaches the handlers attached in BeforeProgress; this runs after both branches, so
            // the hooks are removed whether or not the run was cancelled.
            pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
            pod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);
            this.EndSync();
        }

        /// <summary>
        /// First pass: registers each book in the device database and the global plist without
        /// copying any file. Epubs are unzipped and their metadata read, while pdfs get a random
        /// device name. Each book that gets a track is appended to CompleteiBookPath with its
        /// device path, local source and track id, for ImportiBookToDevice to consume. Failed adds
        /// are counted as existing or failed, and a book whose extraction or metadata step fails is
        /// skipped with no result entry. Finally list values are rebound for every media type that
        /// gained a track.
        /// </summary>
        private void PrepareTrack(ref List<string> EpubBookList, ref List<string> PdfBookList, ref List<iBookImportDescribe> CompleteiBookPath, ref Dictionary<string, object> GlobaliBookPlistDic)
        {
            // This local hides the inherited successCount, so the count here only drives the
            // registration limit, and the field is left for ImportiBookToDevice to increment per
            // copied book.
            int successCount = 0;
            bool IsProcessing = true;
            string bookName = "";
            string iBookName = "";
            string iBookPath = "";
            // Once set, leftover books are recorded with the out-of-space message instead of the
            // cancelled one; the limit checks set it back to false so their leftovers read as
            // cancelled.
            bool IsOutOfSpace = false;
            if (threadBreak)
            {
                IsProcessing = false;
            }
            // When threadBreak is set on entry, the epub block is skipped entirely and its books
            // get no result entry, while the pdf loop below still records each pdf as ignored.
            if (IsProcessing && EpubBookList != null && EpubBookList.Count() > 0)
            {
                List<EpubBookInfo> extractPathList;
                //提取压缩的epub文件
                ExtractingFile(EpubBookList, out extractPathList);
               //提取数据
                string iBookFileName = "";
                // extractPathList holds only the epubs that existed and unzipped with result 0, so
                // TotalItem can exceed the number of items visited here.
                if ((extractPathList != null) && (extractPathList.Count() > 0))
                {
                    foreach (var epubBook in extractPathList)
                    {
                        // Checked once per book: a cancel in mid-loop turns every later book into
                        // an ignored entry through the else branch instead of leaving the loop.
                        if (threadBreak)
                        {
                            IsProcessing = false;
                        }
                        if (IsProcessing)
                        {
                            CurrentItem++;
                            this.OnFileProgressMessageEvent("MSG_iBook_Current_Progress", CurrentItem.ToString());
                            this.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", TotalItem.ToString(), epubBook.BooksName);
                            if (Directory.Exists(epubBook.ExtractFolderPath))
                            {
                                Dictionary<string, object> iBookInfoDic = GetiBookPlist(epubBook.ExtractFolderPath, out bookName, out iBookPath, ".epub");
                                // GetiBookPlist returns null when iTunesMetadata.plist exists but
                                // can't be read or isn't a dictionary, and an empty dictionary
                                // when it has no entries; either way the book is skipped here with
                                // no result recorded, though CurrentItem already counts it.
                                if (!string.IsNullOrEmpty(iBookPath) && iBookInfoDic != null && iBookInfoDic.Count > 0)
                                {
                                    NewTrack newTrack = CreateTrack(iBookInfoDic, epubBook.EpubLocalPath, bookName);
                                    // Sizes the extracted folder before the add; transTotalSize is
                                    // passed to Tracks.Add, and each failure branch below takes
                                    // currentFileSize back out of it.
                                    this.CalculateFileSize(epubBook.ExtractFolderPath);

                                   //将iBook加载到iPod数据库
                                    Track track = null;
                                    try
                                    {
                                        // The last argument is the running transfer size. The add
                                        // can throw OutOfDiskSpaceException or
                                        // TrackAlreadyExistsException, and the catches below turn
                                        // these into results.
                                        track = pod.Tracks.Add(newTrack, false, transTotalSize);
                                        if (track != null)
                                        {
                                            this.OnTrackCreateCompletedEvent(track);
                                        }
                                    }
                                    catch (OutOfDiskSpaceException ex)
                                    {
                                        // Every book not yet reached is counted as failed at once:
                                        // with TotalItem 10 and CurrentItem 4 this adds 6. The
                                        // break then leaves the epub loop, and since IsProcessing
                                        // is now false the pdf loop records each pdf as ignored
                                        // with the out-of-space message.
                                        faildCount += TotalItem - CurrentItem;
                                        this.ResultList.MediaFaildCount += TotalItem - CurrentItem;
                                        this.ResultList.RecordReult(epubBook.BooksName, ResultTypeEnum.Error,
                                            "MSG_TranResult_Failed_Device_OutofSpace");
                                        transTotalSize -= currentFileSize;
                                        this.OnProgressPopupEvent(ex.MessageId, ErrorLevelEnum.Error, ex.MsgParas);
                                        IsProcessing = false;
                                        IsOutOfSpace = true;
                                        break;
                                    }
                                    catch (TrackAlreadyExistsException mex)
                                    {

                                        // A duplicate is skipped, not fatal; the loop moves on to
                                        // the next extracted epub.
                                        exsitCount++;
                                        this.ResultList.MediaExsitCount += 1;
                                        this.ResultList.RecordReult(epubBook.BooksName, ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed");
                                        transTotalSize -= currentFileSize;
                                        this.OnProgressTextBoxEvent(mex.MessageId, mex.MsgParas);
                                        continue;
                                    }
                                    catch (Exception mex)
                                    {
                                        faildCount++;
                                        this.ResultList.MediaFaildCount += 1;
                                        this.ResultList.RecordReult(epubBook.BooksName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                                        transTotalSize -= currentFileSize;
                                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", mex.StackTrace, mex.Message));
                                        continue;
                                    }
                                    //包装iBook
                                    CompleteiBookPath.Add(new iBookImportDescribe() { iBookFilePath = iBookPath, iBoolLocalPath = epubBook.ExtractFolderPath, iBookFileName = bookName, iBookCategory = "epub", TrackId = track.Id });

                                    //增加Plist数据
                                    AddiBookInfoToPlist(ref GlobaliBookPlistDic, iBookInfoDic, track.DBId, bookName);

                                    //成功
                                    successCount++;
                                    // Collects the media type so that ReBindListValueTool rebinds
                                    // its lists once at the end of this method.
                                    this._rebindSet.Add(track.MediaType);

                                    // Licensing stop. When AppType is PodTrans a single check can
                                    // end the run; otherwise an unregistered copy stops once this
                                    // run's successes plus DeviceImportNum reach ImportNum, so
                                    // ImportNum 20 with DeviceImportNum 18 stops after the second
                                    // book. The epub loop keeps iterating and records later books
                                    // as cancelled.
                                    if ((software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.PodTrans))
                                    {
                                        if (software.CheckSoftwareIsNotSupportiTunes())
                                        {
                                            this.OnProductLimitUpdateEvent();
                                            IsOutOfSpace = false;
                                            IsProcessing = false;
                                        }
                                    }
                                    else
                                    {
                                        if (!software.IsRegister && ((successCount + this.DeviceImportNum) >= software.ImportNum))
                                        {
                                            this.OnProductLimitShowAEvent();
                                            IsOutOfSpace = false;
                                            IsProcessing = false;
                                        }
                                    }


                                }

                            }
                        }
                        else
                        {
                            ignoreCount++;
                            iBookFileName = Path.GetFileName(epubBook.EpubLocalPath);
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult(iBookFileName, ResultTypeEnum.Failed, IsOutOfSpace ? "MSG_TranResult_Failed_Device_OutofSpace" : "MSG_TranResult_Cancelled");
                        }
                    }
                }
            }
            // The pdf list is walked even when IsProcessing is already false, so a stop in the
            // epub loop shows up here as one ignored entry per pdf.
            if (PdfBookList!=null&&PdfBookList.Count()>0)
            {
                        NewTrack newTrack;
                        Track track;
                        foreach (var pdfFile in PdfBookList)
                        {
                            if (threadBreak)
                            {
                                IsProcessing = false;
                            }
                            if (IsProcessing)
                            {
                                CurrentItem++;
                                string filePath = pdfFile;
                                // A pdf that no longer exists still advances CurrentItem but gets
                                // no result entry.
                                if (!File.Exists(filePath))
                                {
                                    continue;
                                }
                                this.OnFileProgressMessageEvent("MSG_iBook_Current_Progress", CurrentItem.ToString());
                                this.OnFileTotalProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", Path.GetFileName(filePath), CurrentItem.ToString(), TotalItem.ToString());
                                //生成iBookName
                                GenerateiBookName(out bookName, out iBookPath, ".pdf");

                                // A pdf carries no metadata, so its track is built from the file
                                // name alone: a source "report.pdf" keeps that as Title, while
                                // BookFileName is the random device name from GenerateiBookName.
                                this.OnFileProgressMessageEvent("MSG_iBook_Prepare_Data");
                                newTrack = new NewTrack();
                                newTrack.Artist = "";
                                newTrack.AlbumArtist = "";
                                newTrack.Title = Path.GetFileName(filePath);
                                newTrack.FilePath = filePath;
                                newTrack.IsVideo = false;
                                newTrack.DBMediaType = MediaType.PDFBooks;
                                newTrack.BookFileName = bookName;


                                this.CalculateFileSize(filePath);
                                
                                //将iBook加载到iPod数据库
                                track = null;
                                try
                                {
                                    track = pod.Tracks.Add(newTrack, false, transTotalSize);
                                    if (track != null)
                                    {
                                        this.OnTrackCreateCompletedEvent(track);
                                    }
                                }
                                catch (OutOfDiskSpaceException ex)
                                {
                                    // Same accounting as in the epub branch: books not yet reached
                                    // are counted as failed, and leaving the loop here gives later
                                    // pdfs no separate result entry. The results in these catches
                                    // use the generated bookName rather than the source file name.
                                    faildCount += TotalItem - CurrentItem;
                                    this.ResultList.MediaFaildCount += TotalItem - CurrentItem;
                                    this.ResultList.RecordReult(bookName, ResultTypeEnum.Error,
                                        "MSG_TranResult_Failed_Device_OutofSpace");
                                    transTotalSize -= currentFileSize;
                                    this.OnProgressPopupEvent(ex.MessageId, ErrorLevelEnum.Error, ex.MsgParas);
                                    IsProcessing = false;
                                    IsOutOfSpace = true;
                                    break;
                                }
                                catch (TrackAlreadyExistsException mex)
                                {

                                    exsitCount++;
                                    this.ResultList.MediaExsitCount += 1;
                                    this.ResultList.RecordReult(bookName, ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed");
                                    transTotalSize -= currentFileSize;
                                    this.OnProgressTextBoxEvent(mex.MessageId, mex.MsgParas);
                                    continue;
                                }
                                catch (Exception mex)
                                {
                                    faildCount++;
                                    this.ResultList.MediaFaildCount += 1;
                                    this.ResultList.RecordReult(bookName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                                    transTotalSize -= currentFileSize;
                                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", mex.StackTrace, mex.Message));
                                    continue;
                                }
                                //包装iBook
                                CompleteiBookPath.Add(new iBookImportDescribe() { iBookFilePath = iBookPath,
                                    iBoolLocalPath = filePath, iBookFileName = bookName, iBookCategory = "pdf"
                                    ,TrackId=track.Id});
                                //增加Plist数据
                                AddPdfiBookInfoToPlist(ref GlobaliBookPlistDic, bookName, filePath, track);


                                successCount++;
                                this._rebindSet.Add(track.MediaType);
                                // Same licensing stop as in the epub loop, but here it breaks out,
                                // so pdfs after the limit are not recorded; the continue
                                // statements just end the iteration.
                                if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.PodTrans)
                                {
                                    if (software.CheckSoftwareIsNotSupportiTunes())
                                    {
                                        this.OnProductLimitUpdateEvent();
                                        IsProcessing = false;
                                        IsOutOfSpace = false;
                                        break;
                                    }
                                    continue;
                                }
                                else
                                {
                                    if (!software.IsRegister && ((successCount + this.DeviceImportNum) >= software.ImportNum))
                                    {
                                        this.OnProductLimitShowAEvent();
                                        IsProcessing=false;
                                        IsOutOfSpace = false;
                                        break;
                                    }
                                    continue;
                                }
                            }
                            else
                            {
                                ignoreCount++;
                                iBookName = Path.GetFileName(pdfFile);
                                ResultList.MediaIgnoreCount += 1;
                                ResultList.RecordReult(iBookName, ResultTypeEnum.Failed, IsOutOfSpace ? "MSG_TranResult_Failed_Device_OutofSpace" : "MSG_TranResult_Cancelled");

                            }
                        }
            }
            // Rebinds list values on the pod for each media type collected in _rebindSet, once
            // after both loops rather than once per book.
            ReBindListValueTool.ResetReBindListValue(pod, _rebindSet.ToArray());


        }

        /// <summary>
        /// Second pass, run after the database and plist are saved. Each prepared book is copied to
        /// its device path. On success the track is flagged as having its file and counted in
        /// ResultList; on failure the book is recorded as an error (epub) or as failed (pdf). Epub
        /// temp folders are deleted after copying whether or not the copy worked. Once threadBreak
        /// is set, each remaining entry is recorded as cancelled and nothing more is copied.
        /// </summary>
        private void ImportiBookToDevice(ref List<iBookImportDescribe> CompleteiBookPath)
        {
            if (CompleteiBookPath != null && CompleteiBookPath.Count() > 0)
            {
                string iBookFileName="";
                foreach (var iBook in CompleteiBookPath)
                {
                    if (!threadBreak)
                    {
                        CurrentItem++;
                        this.OnFileProgressMessageEvent("MSG_iBook_Current_Progress", iBook.iBookFileName);
                        this.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem.ToString(), TotalItem.ToString());
                        switch (iBook.iBookCategory)
                        {
                            case "epub":
                                //复制到iPod
                                if (!pod.FileSystem.FileExists(iBook.iBookFilePath))
                                {
                                    // An epub lands on the device as a folder named after the
                                    // book, such as Books\Title.epub, that holds the unzipped
                                    // tree.
                                    pod.FileSystem.CreateDirectory(iBook.iBookFilePath);
                                }
                                bool isCopied = CopyiBookToDevices(iBook.iBoolLocalPath, iBook.iBookFilePath);
                                //完成
                                // successCount feeds the stored import number, so it counts every
                                // book; one with a file that failed to copy is recorded as failed.
                                successCount++;
                                // The local path is the extraction folder, named from the epub
                                // file without its extension, so "Novel.epub" extracted to "Novel"
                                // is reported as "Novel.epub" again.
                                iBookFileName = Path.GetFileName(iBook.iBoolLocalPath);
                                if (!iBookFileName.Contains(".epub"))
                                    iBookFileName += ".epub";
                                if (isCopied)
                                {
                                    this.OnTrackFileIsExistEvent(true, iBook.TrackId);
                                    ResultList.MediaSuccessCount += 1;

                                    this.ResultList.RecordReult(iBookFileName, ResultTypeEnum.Success, "MSG_TranResult_Success");
                                }
                                else
                                {
                                    ResultList.MediaFaildCount += 1;
                                    this.ResultList.RecordReult(iBookFileName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                                }
                                try
                                {
                                    // Removes the unzipped copy from the session temp folder; a
                                    // failed delete is swallowed so it can't change the book's
                                    // result.
                                    Directory.Delete(iBook.iBoolLocalPath, true);
                                }
                                catch
                                {
                                }
                                GC.Collect();
                                break;
                            case "pdf":
                                iBookFileName = "";
                                try
                                {
                                // A pdf is a single file copy to its generated device name. Any
                                // exception marks it failed with the cancelled message and takes
                                // the uncopied part, currentFileSize minus currentFileCopidSize,
                                // out of transTotalSize.
                                pod.FileSystem.CopyFileToDevice(iBook.iBoolLocalPath, iBook.iBookFilePath);
                                successCount++;
                                this.OnTrackFileIsExistEvent(true, iBook.TrackId);
                                ResultList.MediaSuccessCount += 1;
                                iBookFileName = Path.GetFileName(iBook.iBoolLocalPath);
                                this.ResultList.RecordReult(iBookFileName, ResultTypeEnum.Success, "MSG_TranResult_Success");
                                }
                                catch
                                {
                                    iBookFileName = Path.GetFileName(iBook.iBoolLocalPath);
                                    ResultList.MediaFaildCount += 1;
                                    this.ResultList.RecordReult(iBookFileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled");
                                    transTotalSize -= (currentFileSize - currentFileCopidSize);
                                    OnProgressTextBoxEvent("MSG_COM_Transfer_Failed", iBookFileName);
                                }
                                break;


                        }
                    }
                    else
                    {
                        // These entries already had a track added in PrepareTrack but get no file
                        // copied; each is only counted as ignored.
                        ignoreCount++;
                        iBookFileName = "";
                        switch (iBook.iBookCategory)
                        {
                            case "epub":
                                iBookFileName = Path.GetFileName(iBook.iBoolLocalPath);
                                if (!iBookFileName.Contains(".epub"))
                                    iBookFileName += ".epub";
                                break;
                            case "pdf":
                                iBookFileName = Path.GetFileName(iBook.iBoolLocalPath);
                                break;


                        }
                        ResultList.MediaIgnoreCount += 1;
                        this.ResultList.RecordReult(iBookFileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled");
                    }
                    
                }
            }
        }

        /// <summary>
        /// Copies a folder tree onto the device, files first and then subfolders recursively. A
        /// file that fails is reported and skipped. A subfolder that can't be created is skipped
        /// along with everything inside it. Returns false when anything was skipped.
        /// </summary>
        private bool CopyiBookToDevices(string iBookLocalPath,string DvicePath)
        {
                bool isSuccess = true;

                FileInfo[] fileInfos = null;
                DirectoryInfo[] directoryInfos = null;
                // A missing local folder leaves both arrays null, so nothing is copied and the
                // method returns true.
                if (Directory.Exists(iBookLocalPath))
                {
                    DirectoryInfo info = new DirectoryInfo(iBookLocalPath);
                    fileInfos = info.GetFiles();
                    directoryInfos = info.GetDirectories();
                }
                if ((fileInfos != null) && (fileInfos.Count() > 0))
                {
                    foreach (var item in fileInfos)
                    {
                        this.OnFileProgressMessageEvent("MSG_iBook_Copy", item.Name);
                        try
                        {
                            pod.FileSystem.CopyFileToDevice(item.FullName, Path.Combine(DvicePath, item.Name));
                        }
                        catch (Exception)
                        {
                            // The uncopied part, currentFileSize minus currentFileCopidSize, is
                            // removed from transTotalSize, and the loop carries on with the next
                            // file.
                            transTotalSize -= (currentFileSize - currentFileCopidSize);
                            OnProgressTextBoxEvent("MSG_COM_Transfer_Failed", item.Name);
                            isSuccess = false;
                        }
                    }
                }
                if ((directoryInfos != null) && (directoryInfos.Count() > 0))
                {
                    string path = "";
                    bool IsCreateSuccess;
                    foreach (var item in directoryInfos)
                    {
                        IsCreateSuccess = true;
                        // Subfolder names are mirrored under the device path, so a local "OEBPS"
                        // becomes DvicePath\OEBPS, and the recursive call copies its contents
                        // there.
                        path = Path.Combine(DvicePath, item.Name);
                        try
                        {
                            if (!pod.FileSystem.FileExists(path))
                            {
                                pod.FileSystem.CreateDirectory(path);
                            }
                        }
                        catch
                        {
                            IsCreateSuccess = false;
                            isSuccess = false;
                        }
                        if (IsCreateSuccess && !CopyiBookToDevices(item.FullName, path))
                        {
                            isSuccess = false;
                        }
                    }
                }
                return isSuccess;
        }

        /// <summary>
        /// Unzips each existing epub into a folder named after the file without its extension,
        /// under the pod session's temp path; "C:\in\Novel.epub" goes to TempFilesPath\Novel. Only
        /// books whose UnMakeZipFile call returns 0 are listed, and missing files or failed
        /// extractions are dropped with no result entry. The out list stays null when the input is
        /// null or empty.
        /// </summary>
        private void ExtractingFile(List<string> epubList,out List<EpubBookInfo> extractPathList)
        {
            extractPathList = null;
            if (epubList != null && epubList.Count() > 0)
            {
                extractPathList = new List<EpubBookInfo>();
                this.OnFileProgressMessageEvent("BMTIP010");
                string filePath = "";
                string fileName = "";
                string fileSaveFolder = "";
                for (int i = 0; i < epubList.Count(); i++)
                {
                    filePath = epubList[i];
                    if (File.Exists(filePath))
                    {
                        fileName = Path.GetFileNameWithoutExtension(filePath);
                        this.OnFileProgressMessageEvent("MSG_iBook_Extracting", fileName);
                        fileSaveFolder = Path.Combine(pod.Session.TempFilesPath, fileName);
                        if (ToolsHelper.ZipClass.UnMakeZipFile(filePath, fileSaveFolder, null) == 0)
                        {
                            EpubBookInfo info = new EpubBookInfo();
                            info.ExtractFolderPath = fileSaveFolder;
                            info.EpubLocalPath = filePath;
                            info.BooksName = Path.GetFileName(filePath);
                            extractPathList.Add(info);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Builds the epub's database track from plist metadata. Keys missing from the dictionary
        /// come back from GetDicValueByKey as "unknown", so ToString has a value to work on. The
        /// title fills both Title and AlbumArtist, and FilePath points at the original .epub, not
        /// the extracted folder.
        /// </summary>
        private NewTrack CreateTrack(Dictionary<string, object> iBookInfoDic,string sourceFilePath,string iBookName)
        {
            NewTrack newTrack = new NewTrack();
            newTrack.Artist = GetDicValueByKey(iBookInfoDic, "artistName").ToString();
            newTrack.Genre = GetDicValueByKey(iBookInfoDic, "genre").ToString();
            newTrack.AlbumArtist = GetDicValueByKey(iBookInfoDic, "title").ToString();
            newTrack.Title = GetDicValueByKey(iBookInfoDic, "title").ToString();
            newTrack.FilePath = sourceFilePath;
            newTrack.IsVideo = false;
            newTrack.DBMediaType = MediaType.Books;
            newTrack.BookFileName = iBookName;
            return newTrack;
        }

        /// <summary>
        /// Reads iTunesMetadata.plist from the extracted epub to get the book's metadata and its
        /// device file name. The name is the title plus Extension, falling back to the folder name
        /// when there is no title, no entries or the read fails. When a name is produced, the
        /// device path is DriveLetter\Books\&lt;name&gt;. Without a plist file it builds metadata
        /// with empty artist and genre and the folder-based name as title.
        /// </summary>
        private Dictionary<string, object> GetiBookPlist(string cacheFolderPath, out string iBookName, out string iBookPath, string Extension)
        {
            Dictionary<string, object> iBookInfoDictionary = null;
            string plistPath = Path.Combine(cacheFolderPath, "iTunesMetadata.plist");
            iBookName = "";
            iBookPath = "";
            if (File.Exists(plistPath))
            {
                try
                {
                    iBookInfoDictionary = (Dictionary<string, object>)ToolsHelper.Plist.PListReadWrite.readPlist(plistPath);
                    if ((iBookInfoDictionary != null) && (iBookInfoDictionary.Count > 0))
                    {
                        if (iBookInfoDictionary.ContainsKey("title"))
                        {
                            // Path.GetFileName drops anything before a path separator in the
                            // title, so a title "Part 1/Intro" yields "Intro.epub".
                            iBookName = Path.GetFileName(iBookInfoDictionary["title"] + Extension);
                        }
                        else
                        {
                            iBookName = Path.GetFileName(cacheFolderPath) + Extension;
                        }
                    }
                    else
                    {
                        iBookName = Path.GetFileName(cacheFolderPath) + Extension;
                    }
                }
                catch
                {
                    // Reached when the read fails or the plist root can't be cast to a dictionary;
                    // the null result makes PrepareTrack skip the book.
                    iBookName = Path.GetFileName(cacheFolderPath) + Extension;
                    iBookInfoDictionary = null;
                }
                iBookPath = Path.Combine(pod.FileSystem.DriveLetter, "Books");
                iBookPath = Path.Combine(iBookPath, iBookName);
            }
            else
            {
                // With no metadata file, the title is the folder name plus the extension, so a
                // folder "Novel" gives both title and file name "Novel.epub".
                iBookInfoDictionary = new Dictionary<string, object>();
                iBookInfoDictionary.Add("artistName", "");
                iBookInfoDictionary.Add("genre", "");

                iBookName = Path.GetFileName(cacheFolderPath) + Extension;
                iBookInfoDictionary.Add("title", iBookName);
                iBookPath = Path.Combine(pod.FileSystem.DriveLetter, "Books");
                iBookPath = Path.Combine(iBookPath, iBookName);
            }
            return iBookInfoDictionary;
            
        }

        /// <summary>
        /// Appends one ebook entry to the global plist's "Books" list, which must already exist as
        /// a List&lt;object&gt;; DoProgress creates it when no plist could be parsed. Path is the
        /// device file name, tying the entry to its file under Books, and the persistent id is the
        /// track's DBId in uppercase hex without padding, so 255 becomes "FF".
        /// </summary>
        private void AddiBookInfoToPlist(ref Dictionary<string, object> GlobaliBookPlistDic, Dictionary<string, object> iBookDic,long PerID,string BookName)
        {
            List<object> bookObject = (List<object>)GlobaliBookPlistDic["Books"];
            Dictionary<string, object> iBookInfo = new Dictionary<string, object>();
            iBookInfo.Add("Name", GetDicValueByKey(iBookDic, "title"));
            iBookInfo.Add("Artist", GetDicValueByKey(iBookDic, "artistName"));
            iBookInfo.Add("Album", GetDicValueByKey(iBookDic, "title"));
            iBookInfo.Add("Genre", GetDicValueByKey(iBookDic, "genre"));
            iBookInfo.Add("Has Artwork", true);
            iBookInfo.Add("Kind", "ebook");
            iBookInfo.Add("Path", BookName);
            iBookInfo.Add("Persistent ID", PerID.ToString("X"));

            bookObject.Add(iBookInfo);
        }

        /// <summary>
        /// Pdf counterpart: Name is the original file name for display, Path is the generated
        /// device name, and the same hex DBId ties the entry to the track added in PrepareTrack.
        /// </summary>
        private static void AddPdfiBookInfoToPlist(ref Dictionary<string, object> GlobaliBookPlistDic, string iBookName, string filePath, Track track)
        {
            List<object> bookObject = (List<object>)GlobaliBookPlistDic["Books"];
            Dictionary<string, object> iBookInfo = new Dictionary<string, object>();
            iBookInfo.Add("Name", Path.GetFileName(filePath));
            iBookInfo.Add("Persistent ID", track.DBId.ToString("X"));
            iBookInfo.Add("Has Artwork", false);
            iBookInfo.Add("Kind", "unknown");
            iBookInfo.Add("Is Protected", false);
            iBookInfo.Add("Path", iBookName);
            iBookInfo.Add("Extension", "pdf");
            iBookInfo.Add("MIME Type", "application/pdf");

            bookObject.Add(iBookInfo);
        }

        /// <summary>
        /// Plain keys are looked up at the top level and default to "unknown" when absent. The
        /// three hash and id keys are read from a nested "book-info" dictionary instead.
        /// "package-file-hash" first checks that "book-info" exists and returns null otherwise,
        /// while the other two read it directly. Any of them missing inside "book-info" yields
        /// null.
        /// </summary>
        private object GetDicValueByKey(Dictionary<string, object> iBookDic, string Key)
        {
            object obj = null;
            switch (Key)
            {
                default:
                    if (iBookDic.ContainsKey(Key))
                    {
                        obj = iBookDic[Key];

                    }
                    else
                    {
                        obj = "unknown";
                    }
                    break;
                case "package-file-hash":
                    if (iBookDic.ContainsKey("book-info"))
                    {
                        obj = GetBookinfoElement(iBookDic, "package-file-hash");
                    }
                    break;
                case "publisher-unique-id":
                    obj = GetBookinfoElement(iBookDic, "publisher-unique-id");
                    break;
                case "unique-id":
                    obj = GetBookinfoElement(iBookDic, "unique-id");
                    break;
            }
            return obj;
        }

        /// <summary>
        /// Expects iBookDic to hold "book-info" as a Dictionary&lt;string, object&gt;; neither the
        /// indexer nor the cast is guarded, so callers must make sure it is there.
        /// </summary>
        private object GetBookinfoElement(Dictionary<string, object> iBookDic,string Key)
        {
            object result = null;
            Dictionary<string, object> bookInfo = (Dictionary<string, object>)iBookDic["book-info"];
            if (bookInfo.ContainsKey(Key))
            {
                result = bookInfo[Key];
            }
            return result;
        }

        /// <summary>
        /// Picks a random name plus Extension under DriveLetter\Books and retries recursively until
        /// that path is not found on the device, so each pdf gets a name that was free when it was
        /// checked.
        /// </summary>
        private void GenerateiBookName(out string iBookName, out string iBookPath, string Extension)
        {
            string newiBookName = UtilTools.GenerateRandomID() + Extension;
            string newiBookPath = Path.Combine(pod.FileSystem.DriveLetter, "Books");
            newiBookPath = Path.Combine(newiBookPath, newiBookName);
            if (!pod.FileSystem.FileExists(newiBookPath))
            {
                iBookName = newiBookName;
                iBookPath = newiBookPath;
            }
            else
            {
                GenerateiBookName(out iBookName, out iBookPath, Extension);
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
        }
    }
}

/*
 * Copies photos from a device's file system into a local folder, raising progress events and
 * keeping result counts. The constructor fixes the work: either a photo list, exported as one
 * album or, for ExportAll, split by album type, or an album list for ExportSelect. It also takes
 * the destination and whether per-album folders are made. DoProgress sets the total and passes
 * each group to CommonExportPhoto, which finds the device path, copies into the folder made by
 * CreateExportDataDirectory, and counts successes, failures and skipped photos. IsPathInFolder
 * checks album folders and copied file paths against their root. On an unregistered copy,
 * exporting stops once the exported count reaches the allowed number, and one completion event
 * reports the final counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo.Parsers.Photo;
using System.IO;
using GarviVo;
using System.Threading;
using GarviVo.Parsers.Artwork;
using GarviVo.Parsers;
namespace GarviVo.Transfer.MediaTrans.PhotoTrans
{
    public class PhotoExport : PhotoProgress
    {
        /// <summary>
        /// Set to the same device as _iPod; this field is used for copying and the registration
        /// count, while _iPod supplies the serial number.
        /// </summary>
        private IPod _ipod = null;
        private string _exportPath = "";
        /// <summary>
        /// True by default; when false, CreateExportDataDirectory returns the export path as given
        /// and every group lands in that one folder.
        /// </summary>
        private bool _isCreateFolder = true;
        private List<Photo> _photoList;
        private List<PhotoAlbum> _albumList;
        /// <summary>
        /// ExportSelect reads _albumList, ExportAll splits _photoList by album type, and any other
        /// value exports _photoList as one album named after its first photo's AlbumTitle.
        /// </summary>
        private ProgressType _progressType;

        /// <summary>
        /// 导出单个相册
        /// </summary>
        public PhotoExport()
        {
        }
        /// <summary>
        /// Leaves _isCreateFolder at true, so each album gets its own subfolder.
        /// </summary>
        public PhotoExport(IPod ipod, List<Photo> PhotoList, ProgressType progressType, string ExportPath)
        {
            this._ipod = ipod;
            this._iPod = ipod;
            this.TransType = TransTypeEnum.Export;
            this._photoList = PhotoList;
            this._progressType = progressType;
            this._exportPath = ExportPath;
            GetDeviceSerialNumber();
            this.ResultList.ReInit();
        }
        public PhotoExport(IPod ipod, List<Photo> PhotoList, ProgressType progressType, string ExportPath, bool isCreateFolder)
        {
            this._ipod = ipod;
            this._iPod = ipod;
            this.TransType = TransTypeEnum.Export;
            this._photoList = PhotoList;
            this._progressType = progressType;
            this._exportPath = ExportPath;
            this._isCreateFolder = isCreateFolder;
            GetDeviceSerialNumber();
            this.ResultList.ReInit();
        }
        /// <summary>
        /// 导出选择相册
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="AlbumList"></param>
        /// <param name="progressType"></param>
        /// <param name="ExportPath"></param>
        public PhotoExport(IPod ipod, List<PhotoAlbum> AlbumList, ProgressType progressType, string ExportPath)
        {
            // Only this constructor fills _albumList, which DoProgress reads when progressType is
            // ExportSelect.
            this._ipod = ipod;
            this._iPod = ipod;
            this.TransType = TransTypeEnum.Export;
            this._albumList = AlbumList;
            this._progressType = progressType;
            this._exportPath = ExportPath;
            GetDeviceSerialNumber();
            this.ResultList.ReInit();
        }
        /// <summary>
        /// 表示是否导出
        /// </summary>
        private bool _isExport = true;

        /// <summary>
        /// 获取设备的序列号
        /// </summary>
        private void GetDeviceSerialNumber()
        {
            // With no device, SourceIdentify is left as it was.
            if (this._iPod != null)
            {
                this.SourceIdentify = this._iPod.DeviceInfo.SerialNumber;
            }
        }

        /// <summary>
        /// 进度条开始之前执行
        /// </summary>
        /// <returns></returns>
        protected override bool BeforeProgress()
        {
            // The result list is reset again once the check passes, so it starts fresh for this
            // run even if the constructor's reset came long before.
            if (this.CheckShareExporterInfo())
            {
                this.ResultList.ReInit();
                return true;
            }
            return false;
        }
        /// <summary>
        /// 进度条运行 执行
        /// </summary>
        protected override void DoProgress()
        {
            // TotalItem is set only in the branch that finds work; CurrentItem counts up from 0
            // across all groups so one progress bar covers the whole run.
            this.CurrentItem = 0;
            if (this._progressType == ProgressType.ExportSelect)
            {
                if (this._albumList != null && this._albumList.Count > 0)
                {
                    // Albums with a null or empty photo list are left out of the total; for albums
                    // holding 3, 0 and 5 photos, TotalItem is 8.
                    List<PhotoAlbum> tempAlbumList = this._albumList.FindAll(a => { return a.AllPhotoList != null && a.AllPhotoList.Count != 0; });
                    if (tempAlbumList != null && tempAlbumList.Count > 0)
                    {
                        int nTotalCount = tempAlbumList.Sum(a => a.AllPhotoList.Count);
                        this.TotalItem = nTotalCount;
                        ExportSelectAlbum();
                    }
                }
            }
            else
            {
                // An empty or null list exports nothing, but the completion event below still
                // fires with the current counts.
                if (this._photoList != null && this._photoList.Count > 0)
                {
                    this.TotalItem = this._photoList.Count;
                    if (this._progressType == ProgressType.ExportAll)
                    {
                        ExportAllPhotos();
                    }
                    else
                    {
                        ExportPhotos();
                    }
                }
            }
            // Only when registration is needed and missing is this run's success count written
            // under the device serial number.
            if (software.IsNeedRegister && !software.IsRegister)
            {
                ToolsHelper.RegisterInfo.DeviceRegInfo dri = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                dri.WriteIniExportNumByKey(this._ipod.DeviceInfo.SerialNumber, this.successCount);
            }
            // The four counts are sent as strings in the order success, existing, failed, ignored.
            base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, new object[] { this.successCount.ToString(), this.exsitCount.ToString(), this.faildCount.ToString(), this.ignoreCount.ToString() });
        }
        /// <summary>
        /// 导出全部照片
        /// </summary>
        private void ExportAllPhotos()
        {
            if (this._photoList != null && this._photoList.Count > 0)
            {
                // Photos whose album type is none of these three are not exported by this method.
                List<Photo> cameraPhotos = this._photoList.FindAll(p => p.PhotoAlbumType == PhotoAlbumType.CameraRoll);
                List<Photo> photoStreamPhotos = this._photoList.FindAll(p => p.PhotoAlbumType == PhotoAlbumType.PhotoStream);
                List<Photo> photoLibraryPhotos = this._photoList.FindAll(p => p.PhotoAlbumType == PhotoAlbumType.All);
                string albumName = "";
                //创建导出的根目录
                string albumExportDir = "";
                // Groups go in the fixed order Camera Roll, Photo Stream, Photo Library, and a
                // cancel returns before the next group begins.
                if (cameraPhotos != null && cameraPhotos.Count > 0)
                {
                    albumExportDir = CreateExportDataDirectory("Camera Roll");
                    albumName = "Camera Roll";
                    this.CommonExportPhoto(cameraPhotos, albumName, albumExportDir);
                    if (this.IsCancel == true)
                    {
                        return;
                    }
                }

                if (photoStreamPhotos != null && photoStreamPhotos.Count > 0&&this._isExport)
                {
                    albumExportDir = CreateExportDataDirectory("Photo Stream");
                    albumName = "Photo Stream";
                    this.CommonExportPhoto(photoStreamPhotos, albumName, albumExportDir);
                    if (this.IsCancel == true)
                    {
                        return;
                    }
                }
                if (photoLibraryPhotos != null && photoLibraryPhotos.Count > 0&&this._isExport)
                {
                    albumExportDir = CreateExportDataDirectory("Photo Library");
                    albumName = "Photo Library";
                    this.CommonExportPhoto(photoLibraryPhotos, albumName, albumExportDir);
                    if (this.IsCancel == true)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// 导出选择的相册
        /// </summary>
        private void ExportSelectAlbum()
        {
            if (this._albumList != null && this._albumList.Count > 0)
            {
                string albumExportDir = "";
                // Cancellation is checked before each album, and a folder named after the album
                // Title is created even for an album with no photos, though only non-empty albums
                // are copied.
                foreach (PhotoAlbum pa in this._albumList)
                {
                    if (this.IsCancel)
                    {
                        break;
                    }
                    albumExportDir = CreateExportDataDirectory(pa.Title);
                    if (pa.AllPhotoList != null && pa.AllPhotoList.Count > 0)
                    {
                        this.CommonExportPhoto(pa.AllPhotoList, pa.Title, albumExportDir);
                    }
                }
            }
        }
        /// <summary>
        /// 导出相册，兼容以前的代码
        /// </summary>
        private void ExportPhotos()
        {
            if (this._photoList != null && this._photoList.Count > 0)
            {
                // Every photo in the list goes into one folder named after the first photo's
                // AlbumTitle, whatever album the later photos carry.
                string AlbumName = this._photoList[0].AlbumTitle;
                //创建导出目录
                string albumExportDir = CreateExportDataDirectory(AlbumName);

                this.CommonExportPhoto(this._photoList,AlbumName,albumExportDir);
            }
           
        }
        /// <summary>
        /// 导出照片
        /// </summary>
        private void CommonExportPhoto(List<Photo> ExportPhotoList,string ExportAlbumName,string photosExportPath)
        {
            // The counters are cumulative across groups, so their values at the start of this
            // group are kept to work out this group's skipped count at the end.
            int groupStartSuccessCount = this.successCount;
            int groupStartFaildCount = this.faildCount;
            string exportFileName;
            double tempProgress;
            foreach (Photo photo in ExportPhotoList)
            {
                if (this.IsCancel)
                {
                    break;
                }
                exportFileName = "";
                // CurrentItem is raised before the percentage is computed; the 3rd of 8 photos
                // reports 37.5.
                this.CurrentItem++;
                exportFileName = photo.Title;
                base.OnFileProgressMessageEvent("MSG_COM_Copying_File",
                         new object[] { ExportAlbumName, exportFileName });
                base.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress",
                        new object[] { this.CurrentItem, this.TotalItem, exportFileName });
                tempProgress = ((double)this.CurrentItem / (double)this.TotalItem) * 100;
                base.OnFileProgressDetailEvent(tempProgress);
                string filename = "";
                string exportpath = "";
                // For AirSync devices the path is always joined from Directory and Filename;
                // otherwise it falls back to the artwork lookup when either part is empty.
                if (this._ipod.DeviceInfo.IsAirSync)
                {
                    filename = System.IO.Path.Combine(photo.Directory, photo.Filename);
                }
                else
                {
                    if (!string.IsNullOrEmpty(photo.Filename) && !string.IsNullOrEmpty(photo.Directory))
                    {
                        filename = System.IO.Path.Combine(photo.Directory, photo.Filename);
                    }
                    else
                    {
                        filename = GetPhotoPath(photo.ImageItem);
                    }
                }
                // The destination is named after the device file name, not the title shown in the
                // progress message; a photo found through the artwork lookup has no file name, so
                // the name of the file found is used.
                string temp = string.IsNullOrEmpty(photo.Filename) ? System.IO.Path.GetFileName(filename) : photo.Filename;
                exportpath = System.IO.Path.Combine(photosExportPath, temp);
                // An empty path, when the artwork lookup finds nothing, is counted as neither
                // success nor failure, so it ends up in the skipped count.
                if (!string.IsNullOrEmpty(filename))
                {
                    // A path that does not exist on the device counts as a failure.
                    if (this._ipod.FileSystem.FileExists(filename))
                    {
                        try
                        {
                            // An existing file of the same name gets the next free name instead of
                            // being overwritten.
                            if (File.Exists(exportpath))
                            {
                                exportpath = ToolsHelper.Tool.CommonTools.GetAvailablePath(exportpath);
                                temp = System.IO.Path.GetFileName(exportpath);
                            }
                            // Checked after any renaming, so the final name is tested; a file name
                            // holding ".." or a rooted path would point outside the folder, and
                            // the exception raised here is caught below as a failure.
                            if (!IsPathInFolder(photosExportPath, exportpath))
                            {
                                throw new IOException("Photo file name resolves outside the export folder: " + photo.Filename);
                            }
                            this._ipod.FileSystem.CopyFileFromDevice(filename, exportpath);
                            this.successCount++;
                            this.ResultList.MediaSuccessCount += 1;
                            // Removing spaces and lowering case lets "Camera Roll" match
                            // "cameraroll"; the parameter is local, so the change lasts only for
                            // this call.
                            ExportAlbumName = ExportAlbumName.Replace(" ", "");
                            if (ExportAlbumName.ToLower() == "cameraroll")
                            {
                                // A metadata file found under /PhotoData/Metadata/ for this device
                                // path is copied next to the photo as "Edit_" plus the final name,
                                // so IMG_1.JPG gets Edit_IMG_1.JPG.
                                string metaFile = System.IO.Path.Combine("/PhotoData/Metadata/", filename);
                                if (this._ipod.FileSystem.FileExists(metaFile))
                                {
                                    string exportMetaFile = System.IO.Path.Combine(photosExportPath, "Edit_" + temp);
                                    // A metadata path that resolves outside the folder is quietly
                                    // not copied.
                                    if (IsPathInFolder(photosExportPath, exportMetaFile))
                                    {
                                        this._ipod.FileSystem.CopyFileFromDevice(metaFile, exportMetaFile);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception during the copy is logged and counted as a failure,
                            // and the loop moves on to the next photo.
                            this.faildCount++;
                            this.ResultList.MediaFaildCount += 1;
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message),
                                    ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                        }

                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Photo File not Exists");
                        this.faildCount++;
                        this.ResultList.MediaFaildCount += 1;
                    }
                }
                // Checked after every photo, copied or not, whenever the copy is unregistered;
                // with ExportNum 20 and DeviceExportNum 18, the second success brings the sum to
                // 20 and ends the loop.
                if (!software.IsRegister && (this.successCount + this.DeviceExportNum) >= software.ExportNum)
                {
                    this._isExport = false;
                    base.OnProductLimitShowAEvent();
                    break;
                }
                // Each photo, copied or not, is followed by a half-second pause, which sets the
                // pace of the whole export.
                Thread.Sleep(500);
            }
            // The counts are cumulative across calls, so this group's photos that were neither
            // exported nor failed are added to the skipped count.
            this.ignoreCount += ExportPhotoList.Count - (this.successCount - groupStartSuccessCount) - (this.faildCount - groupStartFaildCount);
            // Assigned rather than added, since ignoreCount already holds the running total.
            this.ResultList.MediaIgnoreCount = this.ignoreCount;
        }
        /// <summary>
        /// 获取iPod中图片的真实存储路径
        /// </summary>
        /// <param name="albumItem"></param>
        /// <returns></returns>
        private string GetPhotoPath(ImageAlbumItem albumItem)
        {
            string photoPath = "";
            if (albumItem != null && albumItem.Artwork != null)
            {
                // Takes the first source format whose Width and Height are both 0, converts its
                // FileName to a standard path, strips NUL characters, turns backslashes into
                // forward slashes and joins it under "Photos"; any missing step gives back "".
                var ipodImageFormatList = from f in albumItem.Artwork.SourceFormats where f.Width == 0 && f.Height == 0 select f;
                if (ipodImageFormatList != null && ipodImageFormatList.Count() > 0)
                {
                    IPodImageFormat ipodImageFormat = ipodImageFormatList.First();
                    if (ipodImageFormat != null && !string.IsNullOrEmpty(ipodImageFormat.FileName))
                    {
                        string filename = Helpers.iPodPathToStandardPath(ipodImageFormat.FileName);
                        filename = filename.Replace("\0", "").Replace("\\", "/");
                        photoPath = System.IO.Path.Combine("Photos", filename);
                    }
                }
            }
            return photoPath;
        }
        private string CreateExportDataDirectory(string DirectoryName)
        {
            string exportPath = "";
            // The "PhotoTrans Output" folder is added to the field itself, and only once, so later
            // calls reuse it; for a root of D:\Out, Camera Roll goes to D:\Out\PhotoTrans
            // Output\Camera Roll.
            if (this._isCreateFolder == true)
            {
                try
                {
                    if (!this._exportPath.EndsWith("PhotoTrans Output"))
                    {
                        this._exportPath = System.IO.Path.Combine(this._exportPath, "PhotoTrans Output");
                    }
                    exportPath = System.IO.Path.Combine(this._exportPath, DirectoryName);
                    // An album Title holding ".." or a rooted path throws here, which sends the
                    // photos to the fallback folder below.
                    if (!IsPathInFolder(this._exportPath, exportPath))
                    {
                        throw new IOException("Album folder name resolves outside the export folder: " + DirectoryName);
                    }
                    if (!System.IO.Directory.Exists(exportPath))
                    {
                        System.IO.Directory.CreateDirectory(exportPath);
                    }
                }
                catch (Exception e)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message),
                                    ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    // On any error the album goes into "PhotoTrans Export folder" under the same
                    // root; an error while making that folder is not caught here and reaches the
                    // caller.
                    exportPath = System.IO.Path.Combine(this._exportPath, "PhotoTrans Export folder");
                    if (!System.IO.Directory.Exists(exportPath))
                    {
                        System.IO.Directory.CreateDirectory(exportPath);
                    }
                }
            }
            else
            {
                // Without per-album folders the given path is used unchanged, and IsPathInFolder
                // later checks copied files against this same path.
                exportPath = this._exportPath;
            }


            return exportPath;
        }

        private static bool IsPathInFolder(string folder, string path)
        {
            // Both paths are made full, which resolves "..", and trailing separators are trimmed,
            // and empty input stands for the current directory. The path passes if it equals the
            // root or starts with the root plus a separator, ignoring case, so C:\Out2\a fails
            // against C:\Out while C:\Out\a passes.
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(separators);
            string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(separators);
            return string.Equals(full, root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Copies a chosen list of photos off a connected device into a folder on the local disk, and
 * reports progress and per-photo results through the base progress class. The constructor looks up
 * the device by its key. BeforeProgress refuses to run if no device is found, its media database
 * is flagged as damaged, or the shared exporter check fails; otherwise it starts a sync session
 * and attaches copy-progress and cancel handlers. DoProgress calls PrepareTrack to build a map
 * from device path to local destination, copies each entry, publishes the totals, detaches the
 * handlers and ends the sync. PrepareTrack applies the free-space, file-existence and licence
 * limits, so photos it does not queue are never copied.
 */
using System;
using System.Collections.Generic;
using GarviVo.MediaGenius;
#region
using System.IO;
using GarviVo.CommonEnum;
using GarviVo.CPod;
using GarviVo.DCIMPhoto;
using GarviVo.IPodDevice.FileSystems;
using GarviVo.Library.Resource;
using System.Linq;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
#endregion

namespace GarviVo.Transfer.MediaTrans
{

    public class PhotoExporter : AbstractProgress
    {
        #region private varriables

        /// <summary>
        /// Photos requested for export, in the order they are considered; DoProgress does nothing
        /// when this is null.
        /// </summary>
        List<PhotoInfo> ExportPhoto;
        /// <summary>
        /// Target folder on the local disk; an empty value makes DoProgress skip all copying, and
        /// its root decides which drive's free space is checked.
        /// </summary>
        private string ExportPath = "";

        #endregion

        #region constructor  

        public PhotoExporter(string identify, List<PhotoInfo> exportPhoto, string exportPath)
            : base()
        {
            // If no device matches the key, pod stays null and BeforeProgress returns false, so no
            // transfer starts.
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.ExportPhoto = exportPhoto;
            this.ExportPath = exportPath;

        }

        #endregion
        #region Fire Event


        protected override bool BeforeProgress()
        {
            if (pod != null)
            {
                //增加媒体库受损检测
                if (pod.MediaDamage)
                {
                    OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, pod.DeviceInfo.DeviceName);
                    return false;
                }
                else
                {
                    if (CheckShareExporterInfo())
                    {
                        pod.StartSync();
                        // Handlers are attached for every subclass except one whose full type name
                        // ends with AirSyncImporter; DoProgress removes them again at the end.
                        if (!GetType().ToString().EndsWith("AirSyncImporter"))
                        {
                            pod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(OnFileCopyProgress);
                            pod.FileSystem.SyncCancelled += new EventHandler(OnSyncCancelled);
                        }
                    
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        protected override void DoProgress()
        {
            if (pod != null && ExportPhoto != null && !string.IsNullOrEmpty(this.ExportPath))
            {
                Dictionary<string, string> CopyFileDic = new Dictionary<string, string>();
                // PrepareTrack fills the map with the device path as key and a local destination
                // as value; it also sets TotalItem to the number of requested photos, which can be
                // more than the number queued.
                PrepareTrack(ref CopyFileDic);
                // CurrentItem is reset because PrepareTrack used it for its own count; in the copy
                // loop it runs from 1 to the number of queued files, while the shown total stays
                // TotalItem.
                CurrentItem = 0;
                if (CopyFileDic != null && (CopyFileDic.Count()) > 0)
                {
                    CalculateTimer.Start();
                    foreach (KeyValuePair<string, string> item in CopyFileDic)
                    {
                        string curretFileName = "";
                        if (!threadBreak)
                        {
                            CurrentItem++;

                            // The name is resolved again right before copying, so two photos queued
                            // under the same name do not overwrite each other.
                            string destFilePath = CommonTools.GetAvailablePath(item.Value.ToString());
                            curretFileName = new FileInfo(destFilePath).Name;
                            this.OnFileProgressMessageEvent("MSG_COM_Copying_File", curretFileName);
                            this.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);

                            if (pod.FileSystem.FileExists(item.Key.ToString()))
                            {
                                pod.FileSystem.CopyFileFromDevice(item.Key.ToString(), destFilePath);
                            }

                            // The success counters rise for every entry reached before
                            // cancellation, including when the device file is not found at copy
                            // time.
                            successCount++;
                            ResultList.MediaSuccessCount++;
                            ResultList.RecordReult(curretFileName, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
                        }
                        else
                        {
                            // Once threadBreak is set, the loop keeps going without copying, so
                            // every remaining queued entry is recorded as cancelled under its
                            // planned name.
                            ignoreCount++;
                            curretFileName = new FileInfo(item.Value.ToString()).Name;
                            ResultList.MediaIgnoreCount++;
                            ResultList.RecordReult(curretFileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                        }
                    }
                }

                // For an unregistered copy that needs registration, the number of successful
                // exports is written against the device serial number.
                if (software.IsNeedRegister && !software.IsRegister)
                {
                     ToolsHelper.RegisterInfo.DeviceRegInfo regInfo = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                     regInfo.WriteIniExportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                }

                this.OnProgressTextBoxEvent("MSG_COM_Transfer_Completed", null);
                this.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(),
                                                    faildCount.ToString(), ignoreCount.ToString());
            }

            // Removing new delegate instances still detaches the handlers added in BeforeProgress,
            // because delegates compare equal by target and method.
            pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
            pod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);
           
            EndSync();
        }

        //准备文件
        void PrepareTrack(ref Dictionary<string, string> CopyFileDic)
        {
            this.OnFileProgressMessageEvent("MSG_COM_Detect_Data");
            this.OnProgressTextBoxEvent("MSG_COM_Detecting_Database_Data");
          
            String newFilePath = "";

            TotalItem = ExportPhoto.Count();
            CurrentItem = 0;

            // Free space is read from the drive that holds ExportPath.
            DriveInfo di = new DriveInfo(Path.GetPathRoot(ExportPath));
            long driverAvailableFreeSpace = 0;
            this.OnProgressTextBoxEvent("MSG_COM_Copying_files");

            int currentExportCount = 0;
            long queuedSize = 0;
            foreach (PhotoInfo photoInfo in ExportPhoto)
            {
                // Free space is re-read per photo. Queued photos are not copied yet, so their
                // sizes are taken off.
                driverAvailableFreeSpace = di.AvailableFreeSpace - queuedSize;
                // Example: with 5,000 bytes free and photos of 2,000 and 2,500 bytes already
                // queued, 500 bytes remain, so the next photo must be smaller than 500 bytes to be
                // queued; an equal size also fails.
                if (driverAvailableFreeSpace > photoInfo.PhotoSize)
                {
                    // Cancellation is only noticed for photos that fit; the loop then stops
                    // without recording the photos left over.
                    if (threadBreak)
                    {
                        break;
                    }
                    CurrentItem++;
                    this.OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", photoInfo.PhotoName, CurrentItem, TotalItem);
                    this.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);

                    try
                    {
                        //ipod路径存在
                        if (pod.FileSystem.FileExists(Path.Combine(pod.FileSystem.DriveLetter, photoInfo.Path)))
                        {
                            
                            //扩展名
                            String ipodPath = photoInfo.Path;  
                            // The extension is taken from the last dot in the device path, with
                            // the dot included; a path with no dot makes Substring throw, and the
                            // catch below records that as a failure.
                            int tagPosition =  ipodPath.LastIndexOf('.');
                            string extension = ipodPath.Substring(tagPosition);

                            //获取格式化的文件名（包括扩展名）
                            string standardFileName = FileValidate.getInstence().ReplaceSpecialChar(photoInfo.PhotoName) + extension; 

                            //转出目录
                            String destination = ExportPath;  
                            if (!Directory.Exists(destination))
                            {
                                Directory.CreateDirectory(destination);
                            }

                            //新的文件路径
                            newFilePath = CommonTools.GetAvailablePath(Path.Combine(destination, standardFileName));

                            // Add throws if two photos share the same device path, so the second
                            // one is counted as failed in the catch instead of being queued twice.
                            CopyFileDic.Add(Path.Combine(pod.FileSystem.DriveLetter, photoInfo.Path), newFilePath);  //加入到拷贝列表
                            queuedSize += photoInfo.PhotoSize;
                   
                            // Only photos that are actually queued count toward the export limit
                            // checked below.
                            currentExportCount++;
                        }
                        else
                        {
                            //iPod文件不存在
                            ignoreCount++;
                            ResultList.MediaIgnoreCount++;
                            ResultList.RecordReult(photoInfo.PhotoName, ResultTypeEnum.Ignore, "MSG_TranResult_Failed_Not_Existed", null);
                        }
                    }
                    catch (Exception e)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                        
                        faildCount++;
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(photoInfo.PhotoName, ResultTypeEnum.Ignore, "MSG_TranResult_Failed_Unknown_Erorr", null);
                    }

                    // In the store build, the licence check can end preparation after any photo;
                    // photos already queued are still copied.
                    if (software.ProgramBaseInfo.AppType == ProgramType.STORE)
                    {
                        if (software.CheckSoftwareIsNotSupportiTunes() == false)
                        {
                            continue;
                        }
                        else
                        {
                            OnProductLimitUpdateEvent();
                            break;
                        }
                    }
                                        
                    // For an unregistered copy, the limit is checked after the photo is queued.
                    // Example: with ExportNum 20 and DeviceExportNum 18, the second queued photo
                    // gives 2 + 18 = 20, so preparation stops with both photos queued.
                    if (software.IsRegister)
                    {
                        continue;
                    }
                    else if (currentExportCount + DeviceExportNum >= software.ExportNum)
                    {
                        OnProductLimitShowAEvent();
                        break;
                    }
                }
                else
                {

                    OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Error, di.Name);

                    // Everything from this photo to the end of the list is counted as failed.
                    // Example: with 10 photos and CurrentItem at 3, 7 failures are added, though
                    // only this photo gets a result record.
                    faildCount += TotalItem - CurrentItem;
                    ResultList.MediaFaildCount += TotalItem - CurrentItem;
                    ResultList.RecordReult(photoInfo.PhotoName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", di.Name);

                    break;
                }
            }

            // transTotalSize is the sum of the device-side lengths of the queued files, read
            // through the device file system.
            transTotalSize = CopyFileDic.Select(i => pod.FileSystem.GetFileLength(Path.Combine(pod.FileSystem.DriveLetter, i.Key.ToString()))).Sum();
        }

        #endregion
    }
}

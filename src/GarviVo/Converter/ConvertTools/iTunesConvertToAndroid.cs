/*
 * Converts iTunes media files into Android-friendly formats in a temp folder and reports each
 * file's progress. M4A, M4B and M4R audio becomes MP3, and MOV video becomes MP4. GetInstance
 * hands out one shared instance and prepares the output folder on every call; the caller then
 * fills needConvertFileList and calls ConvertFile. ConvertFile walks the list, uses
 * CheckIsNeedConvert to pick a target extension, and passes each file to the shared
 * iTunesConverter with a unique output path. Progress and completion events from the converter are
 * forwarded to this class's own events, and SkipConvert makes the files not yet reached be
 * recorded as skipped.
 */
using GarviVo.Converter.MediaEntity;
using GarviVo.Converter.MediaInfo;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using System;
using System.Collections.Generic;
using System.IO;

namespace GarviVo.Converter.ConvertTools
{
    /// <summary>
    /// 音频转换
    /// </summary>
    public class iTunesConvertToAndroid
    {
        public delegate void ConvertAllCompleteHandle(List<string> newFilePathList);
        public delegate void ConvertCompleteHandle();
        public delegate void ConvertFileNameHandle(string fileName);
        public delegate void ConvertProgressHandle(double progress);
        /// <summary>
        /// Single shared instance, created lazily inside the lock in GetInstance.
        /// </summary>
        private static iTunesConvertToAndroid convertToAndroid = null;
        private static object lockObject = new object();
        /// <summary>
        /// Must be filled before ConvertFile. ConvertFile overwrites entries in place, so
        /// afterwards each entry holds either its output path or its original path.
        /// </summary>
        public List<string> needConvertFileList = new List<string>();
        /// <summary>
        /// Shared converter singleton; the handlers attached in StartConvertFile live on it across
        /// files.
        /// </summary>
        private iTunesConverter mediaConverter = iTunesConverter.getInstence();
        /// <summary>
        /// Only created when isCheckFileExtension is already true at the time Initialize runs.
        /// </summary>
        private MediaTypeDll mediaInfo;
        /// <summary>
        /// Empty until the first Initialize; while it is empty or missing, DeleteTempFile does
        /// nothing and StartConvertFile returns paths unchanged.
        /// </summary>
        private string fileConvertSaveFolder = "";
        private string fileConvertSaveFolderName = "MediaConverter";
        /// <summary>
        /// 是否检测媒体类型（如果在检测之前就确定源文件格式可以不用检测类型）
        /// </summary>
        public bool isCheckFileExtension;
        /// <summary>
        /// Reset to false by every GetInstance call and set by SkipConvert.
        /// </summary>
        private bool isSkip;

        /// <summary>
        /// 单个文件转换 文件名通知
        /// </summary>
        public event ConvertFileNameHandle ConvertFileNameEvent;

        /// <summary>
        /// 单个文件转换进度通知
        /// </summary>
        public event ConvertProgressHandle ConvertProgressEvent;

        /// <summary>
        /// 单个文件转换完成事件
        /// </summary>
        public event ConvertCompleteHandle ConvertCompleteEvent;

        /// <summary>
        /// 全部文件转换完成
        /// </summary>
        public event ConvertAllCompleteHandle ConvertAllCompleteEvent;

        /// <summary>
        /// 获取实例
        /// </summary>
        /// <returns></returns>
        public static iTunesConvertToAndroid GetInstance(bool isReleaseResultData = true)
        {
            // The lock covers both creation and re-initialization, so concurrent callers do not
            // clear the folder while another is setting it up.
            lock (lockObject)
            {
                if (convertToAndroid == null)
                {
                    convertToAndroid = new iTunesConvertToAndroid();
                }

                // Runs on every call, not only the first, so each GetInstance empties the output
                // folder of earlier results.
                convertToAndroid.Initialize();
                if (isReleaseResultData)
                {
                    ResultDataManager.getInstence().ReleaseResultData();
                }

                // Clears a skip request left over from the previous run.
                convertToAndroid.isSkip = false;
                return convertToAndroid;
            }
        }

        #region 初始化
        private void Initialize() {
            // This field lives on the shared instance, so a value set during earlier use still
            // applies here.
            if (isCheckFileExtension) {
                InitializationMediaInfoDLL();
            }
            GetFileSaveFolder();
        }

        private void GetFileSaveFolder() {

            fileConvertSaveFolder = Tools.GetTempPath();
            fileConvertSaveFolder = Path.Combine(fileConvertSaveFolder, this.fileConvertSaveFolderName);
            // A new folder starts empty; an existing one is cleared instead.
            if (!Directory.Exists(fileConvertSaveFolder)) {
                Directory.CreateDirectory(fileConvertSaveFolder);
            }
            else {
                DeleteTempFile();
            }
        }

        #endregion

        #region"删除暂存文件"        
        /// <summary>
        /// 删除暂存文件 ,软件退出时调用该方法
        /// </summary>
        public void DeleteTempFile() {
            if (!string.IsNullOrEmpty(fileConvertSaveFolder) && Directory.Exists(fileConvertSaveFolder)) {
                // Only files directly in the folder are removed; subfolders are left as they are.
                string[] fileList = Directory.GetFiles(fileConvertSaveFolder);
                if (fileList != null && fileConvertSaveFolder.Length > 0) {
                    foreach (string item in fileList) {
                        // A file that cannot be deleted, for example one still in use, is passed
                        // over so the rest are still tried.
                        try {
                            File.Delete(item);
                        }
                        catch {
                        }
                    }
                }
            }
        }
        #endregion

        #region"开始转换文件"

        /// <summary>
        /// 开始转换文件,调用前配置相关参数
        /// </summary>
        public List<string> ConvertFile() {
            // Returns null rather than an empty list when there is nothing to convert.
            if (needConvertFileList == null || needConvertFileList.Count == 0) {
                return null;
            }
            string iTunesSourceFile = "";
            string fileExtension = "";
            ResultDataManager resultDataManager = ResultDataManager.getInstence();
            for (int i = 0; i < needConvertFileList.Count; i++) {
                // The name without its extension is the key recorded for skipped files.
                iTunesSourceFile = Path.GetFileNameWithoutExtension(needConvertFileList[i]);
                if (isSkip) {
                    resultDataManager.AddSkipToCollection(iTunesSourceFile);
                    continue;
                }
                // Includes the leading dot, for example ".m4a", which is the form the case labels
                // in CheckIsNeedConvert expect.
                fileExtension = Path.GetExtension(needConvertFileList[i]);
                if (isCheckFileExtension) {
                    fileExtension = GetFileExtension(needConvertFileList[i]);
                }
                // A path such as "track" with no extension is skipped and logged instead of being
                // converted.
                if (string.IsNullOrEmpty(fileExtension)) {
                    resultDataManager.AddSkipToCollection(iTunesSourceFile);
                    LogMessager.WriteInfo("File extension is null,file path: " + needConvertFileList[i]);
                    continue;
                }
                needConvertFileList[i] = StartConvertFile(needConvertFileList[i], fileExtension);
            }

            // Subscribers receive the same list object that is returned.
            if (ConvertAllCompleteEvent != null) {
                ConvertAllCompleteEvent(needConvertFileList);
            }
            return needConvertFileList;
        }


        #region 音频类型检测
        private void InitializationMediaInfoDLL() {
            mediaInfo = new MediaTypeDll();
            // An empty version string is treated as a failed load; it is only logged and setup
            // continues.
            if (mediaInfo.Option("Info_Version", "").Length == 0) {
                LogMessager.WriteInfo("Initialization MediaType DLL failed.");
            }
            mediaInfo.Option("Info_Parameters");
            mediaInfo.Option("Info_Codecs");
        }

        private string GetFileExtension(string filePath) {
            return "";
        }

        #endregion

        /// <summary>
        /// 开始转换文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileExtension"></param>
        /// <returns></returns>

        private string StartConvertFile(string filePath, string fileExtension) {

            string toExtension = "";
            MediaTypeEnum mediaType = MediaTypeEnum.Unknown;
            if (CheckIsNeedConvert(fileExtension, out toExtension, out mediaType)) {
                if (!string.IsNullOrEmpty(toExtension)) {
                    if (!string.IsNullOrEmpty(fileConvertSaveFolder) && Directory.Exists(fileConvertSaveFolder)) {
                        if (ConvertFileNameEvent != null) {
                            ConvertFileNameEvent(Path.GetFileName(filePath));
                        }
                        // For example, "song.m4a" with target "mp3" gives "song.mp3".
                        string fileName = Path.GetFileNameWithoutExtension(filePath) + '.' + toExtension;
                        string fileSavePath = CheckFilePath(fileConvertSaveFolder, fileName);
                        // Removing the handlers before adding them keeps exactly one subscription
                        // on the shared converter, however many files are processed.
                        mediaConverter.iTunesCvProcessEvent -= MediaConverter_iTunesCvProcessEvent;
                        mediaConverter.iTunesConvertCompleteEvent -= MediaConverter_iTunesConvertCompleteEvent;
                        mediaConverter.iTunesCvProcessEvent += MediaConverter_iTunesCvProcessEvent;
                        mediaConverter.iTunesConvertCompleteEvent += MediaConverter_iTunesConvertCompleteEvent;
                        iTunesCreateConverParameter cvParameter = new iTunesCreateConverParameter();
                        string toParameter = cvParameter.CreateConvertParms(filePath, false, mediaType);
                        mediaConverter.Convert(filePath, fileSavePath, toParameter);
                        // The planned output path is returned once Convert returns; the success
                        // flag from the completion event is not consulted here.
                        filePath = fileSavePath;
                    }
                }
            }
            return filePath;
        }

        /// <summary>
        /// Neither the success flag nor the target path is passed on; subscribers only learn that a
        /// file finished.
        /// </summary>
        private void MediaConverter_iTunesConvertCompleteEvent(bool isConvertSuccess, string targetpath) {
            if (ConvertCompleteEvent != null) {
                ConvertCompleteEvent();
            }
        }

        private void MediaConverter_iTunesCvProcessEvent(short process) {
            if (ConvertProgressEvent != null) {
                // The converter's short progress value is widened to double.
                ConvertProgressEvent(process);
            }
        }

        /// <summary>
        /// 检查文件路径
        /// </summary>
        /// <param name="saveFolder"></param>
        /// <param name="fileName"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        private string CheckFilePath(string saveFolder, string fileName, int count = 0) {
            string path = "";
            // Count 0 tries the plain name first.
            if (count == 0) {
                path = Path.Combine(saveFolder, fileName);
            }
            else {
                string extension = Path.GetExtension(fileName);
                // The counter goes before the extension with the spacing shown. For example, if
                // "song.mp3" exists, the next try is "song (1) .mp3", then "song (2) .mp3".
                string numberedFileName = fileName.Insert(fileName.Length - extension.Length, " (" + count + ") ");
                path = Path.Combine(saveFolder, numberedFileName);
            }
            if (File.Exists(path)) {
                // Recursion goes one level deeper for each name that is already taken, until a
                // free path is found.
                path = CheckFilePath(saveFolder, fileName, ++count);
            }
            return path;
        }





        #region 转换格式检测
        private bool CheckIsNeedConvert(string fileExtension, out string toExtension, out MediaTypeEnum mediaType) {
            bool isNeedConvert = true;
            mediaType = MediaTypeEnum.Unknown;
            // The comparison ignores case, so ".M4A" also maps to mp3 as Audio.
            switch (fileExtension.ToLower()) {
                case ".m4a":
                case ".m4b":
                case ".m4r":
                    toExtension = "mp3";
                    mediaType = MediaTypeEnum.Audio;
                    break;
                case ".mov":
                    toExtension = "mp4";
                    mediaType = MediaTypeEnum.Video;
                    break;
                default:
                    // Any other extension, ".mp3" included, reports no conversion, and the file
                    // keeps its original path.
                    toExtension = "";
                    isNeedConvert = false;
                    break;
            }

            return isNeedConvert;
        }
        #endregion

        /// <summary>
        /// 跳过转换并提示
        /// </summary>
        public void SkipConvert() {
            // Only files that ConvertFile has not yet reached are affected, and the next
            // GetInstance call clears the flag.
            isSkip = true;
        }
        #endregion
    }
}

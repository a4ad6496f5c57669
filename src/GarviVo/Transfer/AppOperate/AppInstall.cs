/*
 * Installs a list of app package files onto the device looked up by key and reports per-item and
 * overall progress. BeforeProgress requires a device and a passing CheckInstallShareInfo, then
 * starts sync and registers events. DoProgress installs each file through the device's application
 * manager, counts successes and failures, and may stop early on a product limit. It then fires the
 * completion event, clears events and ends sync. Between real progress reports, a timer raises the
 * shown percentage in fixed 5-point steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IPhoneConnector;
using System.Timers;
using GarviVo.CPod;
using GarviVo.CommonEnum;
using GarviVo.Applications;

namespace GarviVo.Transfer.AppOperate
{
    public class AppInstall : AbstractProgress
    {
        /// <summary>
        /// Files are installed in list order; a null or empty list skips the loop, but the
        /// completion event still fires.
        /// </summary>
        List<string> AppFileList;
        private ArchiveTypeEnum ArchiveType;
        /// <summary>
        /// Name of the file being processed, so that ProgressWriteLog can attribute a failure to
        /// it.
        /// </summary>
        string AppName = "";

        /// <summary>
        /// No Interval is set, so the System.Timers default of 100 ms applies; it is started by
        /// OnUpdateSingleAppStepEvent and stopped only from OnElapsed.
        /// </summary>
        private Timer timer = new Timer();
        public AppInstall(string identify, List<string> appfilelist, ArchiveTypeEnum archivetype)
            : base()
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = MediaTrans.TransTypeEnum.Import;
            this.AppFileList = appfilelist;
            this.ArchiveType = archivetype;
            timer.Elapsed += new ElapsedEventHandler(OnElapsed);
        }

        /// <summary>
        /// Sync is started only when both checks pass; otherwise false is returned with no side
        /// effects.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (pod != null)
            {
                if (CheckInstallShareInfo())
                {
                    pod.StartSync();
                    RegisterEvent();
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }


        /// <summary>
        /// Only ever sets IsSuccess to true and never resets it, so one successful install marks
        /// the whole run successful.
        /// </summary>
        public void setInstallSuccess(bool success)
        {
            if (success)
                IsSuccess = true;
        }

        protected override void DoProgress()
        {
            if (AppFileList != null && AppFileList.Count() > 0 && pod != null)
            {
                if (ArchiveType == ArchiveTypeEnum.Tarball)
                {
                    // Tarballs count as one step per file and other archives as three, e.g. 4
                    // non-tarball files give TotolStep = 12, while 4 tarballs give 4.
                    SingleStep = 1;
                }
                else
                    SingleStep = 3;
                TotalItem = AppFileList.Count();
                TotolStep = TotalItem * SingleStep;
                appManager = pod.ApplicationManager;

                // The handler is added on each DoProgress call and is never removed here.
                appManager.InstallSuccesEvent += new ApplicationManager.InstallSuccessEventHandle(setInstallSuccess);

                int Count = AppFileList.Count;
                for (int i = 0; i < Count; i++)
                {
                    string file = "";
                    // After threadBreak is set, the remaining files are not installed but are
                    // recorded as cancelled failures, so every file still gets a result.
                    if (!threadBreak)
                    {
                        CurrentItem++;
                        file = AppFileList[i];
                        AppName = Path.GetFileName(file);
                        OnAppTotalProgressMessageEvent("MSG_App_Total_Progress", new object[] { CurrentItem, TotalItem, Path.GetFileName(file) });
                        if (appManager.InstallApplication(ArchiveType, AppFileList[i], false))
                            successCount++;
                        else
                            faildCount++;

                        // Breaking here leaves the later files unrecorded; the completion event
                        // reports them as TotalItem - successCount - faildCount, e.g. 5 files with
                        // a break after 2 successes gives 0 failed and 3 left over.
                        if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.AppTypeAppStoreLM)
                        {
                            //检测与iTunes不兼容
                            if (software.CheckSoftwareIsNotSupportiTunes())
                            {
                                OnProductLimitUpdateEvent();
                                break;
                            }
                        }
                        else
                        {
                            //检测是否过期
                            if (!software.IsRegister && successCount + DeviceImportNum >= software.ImportNum)
                            {
                                OnProductLimitShowAEvent();
                                break;
                            }
                        }
                    }
                    else
                    {
                        file = AppFileList[i];
                        AppName = Path.GetFileName(file);
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_Cancels", null);
                    }
                }


                if (software.IsNeedRegister && !software.IsRegister)
                {
                    //更新试用文件安装数量
                    ToolsHelper.RegisterInfo.DeviceRegInfo deviceregInfo = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                    // Stores this run's successCount under the device serial number.
                    deviceregInfo.WriteIniImportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                }
            }
            //所有任务已完成
            OnAppAllCompleteEvent("MSG_App_All_Complete", new object[] { successCount, faildCount, TotalItem - successCount - faildCount });
            // Runs after the completion event whether or not the install loop ran.
            ClearEvent();
            EndSync();
        }

        /// <summary>
        /// 触发单个包进度改变事件
        /// </summary>
        protected override void OnUpdateSingleAppStepEvent()
        {
            base.OnUpdateSingleAppStepEvent();
            // The simulated progress timer runs only in step 2 and in the final step (step 3, or
            // step 1 for a tarball).
            if (CurrentStep == 2 || CurrentStep == 3 || (ArchiveType == ArchiveTypeEnum.Tarball && CurrentStep == 1))
            {
                timer.Start();
            }
        }

        protected override void OnAppProgressMessageEvent(int percentComplete, string status)
        {
            // Once step 2 has reached 40, lower real reports are held at 40 so the bar does not
            // move backwards, e.g. 25 becomes 40.
            if (CurrentStep == 2 && CurrPercentComplete == 40 && percentComplete <= 40)
                percentComplete = 40;

            //需要特殊处理status信息
            if (status.ToLower() == "transfer application to the device")
                status = "Copying archive to target device";

            // The base receives the clamped percentage and the status text, where the transfer
            // message (matched case-insensitively) is replaced by the copying wording.
            base.OnAppProgressMessageEvent(percentComplete, status);

        }


        void OnElapsed(object sender, ElapsedEventArgs e)
        {
            // In step 2 the value climbs 15, 20 … 40 and then keeps re-sending 40. The timer stops
            // only once a real report has pushed it above 40, and below 15 the ticks do nothing.
            if (CurrentStep == 2)
            {
                if (CurrPercentComplete >= 15 && CurrPercentComplete <= 40)
                {
                    CurrPercentComplete += 5;
                    if (CurrPercentComplete >= 40)
                        CurrPercentComplete = 40;
                    base.OnAppProgressMessageEvent(CurrPercentComplete, CurrStatus);
                }
                else if (CurrPercentComplete > 40)
                {
                    timer.Stop();
                }
            }
            else if (CurrentStep == 3 || (ArchiveType == ArchiveTypeEnum.Tarball && CurrentStep == 1))
            {
                // In the final step the percentage rises by 5 and is capped at 100; the tick after
                // it reached 100 stops the timer.
                if (CurrPercentComplete < 100)
                {
                    CurrPercentComplete += 5;
                    // For example, 97 + 5 = 102 is cut back to 100.
                    if (CurrPercentComplete > 100)
                        CurrPercentComplete = 100;
                    base.OnAppProgressMessageEvent(CurrPercentComplete, CurrStatus);
                }
                else
                {
                    timer.Stop();
                }
            }
        }

        /// <summary>
        /// Every logged message is counted and recorded as a failure of the current AppName before
        /// the base logging runs.
        /// </summary>
        protected override void ProgressWriteLog(string MessID)
        {
            ResultList.MediaFaildCount++;
            ResultList.RecordReult(AppName, ResultTypeEnum.Failed, MessID, null);
            base.ProgressWriteLog(MessID);
        }
    }
}

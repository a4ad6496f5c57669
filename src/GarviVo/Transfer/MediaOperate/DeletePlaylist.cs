/*
 * Deletes one playlist by id from the device looked up by key. InitProcedure starts sync, or
 * reports missing data and returns false when no device is found. DoProcedure looks the playlist
 * up, removes it and turns a refused removal into an error event. SaveDataChange runs whenever
 * DoProcedure runs, even if nothing was deleted.
 */
using System;
using System.Collections.Generic;
using GarviVo.CPod;
using GarviVo.Exceptions;

/// <summary>
/// 删除播放列表功能
/// </summary>
namespace GarviVo.Transfer.MediaOperate
{
    public class DeletePlaylist : AbstractProcedure
    {
        long PlaylistID;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="identify"></param>
        /// <param name="playlistID">要删除的标识</param>
        public DeletePlaylist(string identify, Int64 playlistID) : base()
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            PlaylistID = playlistID;
        }

        /// <summary>
        /// 在进度前的预处理
        /// </summary>
        /// <returns>如果返回false则不执行进度方法直接触发结束事件，
        /// True 执行进度方法</returns>
        protected override bool InitProcedure()
        {
            if (pod != null)
            {
                pod.StartSync();
            }
            else
            {
                OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                return false;
            }
            // An id of zero still returns true, so DoProcedure runs and saves, but it skips the
            // deletion.
            if (PlaylistID == 0)
                threadBreak = true;

            return true;
        }

        /// <summary>
        /// 进度方法,整个传输是由一个循环所构成。
        /// </summary>
        protected override void DoProcedure()
        {
            if (!threadBreak)
            {
                OnProcedureMessageEvent("MSG_Deleting", null);
                var pl = pod.Playlists.GetPlaylistById(PlaylistID);
                if (pl != null)
                {
                    try
                    {
                        // Only OperationNotAllowedException is caught and converted into an error
                        // event with its message id and parameters; any other exception
                        // propagates.
                        pod.Playlists.Remove(pl, false);
                    }
                    catch (OperationNotAllowedException e)
                    {
                        threadBreak = true;
                        OnProcedureErrorEvent(e.MessageId, e.MsgParas);
                    }
                }
                else
                {
                    // An unknown id marks the break silently, without an error event.
                    threadBreak = true;
                }
            }

            // Reached on every path through DoProcedure, including a skipped or failed deletion.
            SaveDataChange(SyncCtrType.Other);
        }
    }
}

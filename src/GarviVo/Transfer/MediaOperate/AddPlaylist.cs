/*
 * Adds a playlist with a given name to a connected device as a two-step procedure. InitProcedure
 * checks the device that the constructor looked up and starts its sync. DoProcedure then adds the
 * playlist and saves. The threadBreak flag set in InitProcedure is read by DoProcedure, and an
 * empty name sets it so the add is skipped while the save still runs.
 */
using GarviVo.CPod;
using GarviVo.Interfaces;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Exceptions;


namespace GarviVo.Transfer.MediaOperate
{
    /// <summary>
    /// 添加Playlist类
    /// </summary>
    public class AddPlaylist : AbstractProcedure
    {

        private string PalylisyName = "";


        /// <summary>
        /// 添加Playlist的构造
        /// </summary>
        /// <param name="identify">设备标识符</param>
        /// <param name="palylisyName">欲添加的Playlist名称</param>
        public AddPlaylist(string identify, string palylisyName)
        {
            // The device is looked up once, here. InitProcedure treats a null pod as "no device"
            // and returns false.
            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.PalylisyName = palylisyName;
        }

        protected override bool InitProcedure()
        {
            if (this.pod != null)
            {
                this.pod.StartSync();
            }
            else
            {
                OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                return false;
            }

            // A null or empty name still returns true, so the procedure goes on. The flag makes
            // DoProcedure skip the add.
            if (string.IsNullOrEmpty(PalylisyName))
            {
                threadBreak = true;
                return true;
            }
            return true;
        }

        protected override void DoProcedure()
        {
            if (!this.threadBreak)
            {
                OnProcedureMessageEvent("MSG_Adding");
                try
                {
                    this.pod.Playlists.Add(PalylisyName);
                }
                catch (OperationNotAllowedException ex)
                {
                    // A refused add is reported by its message id and parameters rather than
                    // thrown. The save below still runs.
                    threadBreak = true;
                    OnProcedureErrorEvent(ex.MessageId, ex.MsgParas);
                }
            }
            // Runs whether the playlist was added, skipped or refused.
            SaveDataChange(SyncCtrType.Other);
        }
    }
}

namespace GarviVo.Parsers.Backup
{
    /// <summary>
    /// MB_RESTORE_NOTIFY_SPRINGBOARD  (1u << 0) 恢复的时候通知SpringBoard
    /// MB_RESTORE_PRESERVE_SETTINGS   (1u << 1) 恢复的时候，保留Setting设置
    /// MB_RESTORE_PRESERVE_CAMERA_ROLL (1u << 2) 恢复的时候，保持相机拍摄的照片及视频
    /// </summary>
    enum mobilebackup_flags_t
    {
        /// <summary>
        /// Single bits 1, 2 and 4, so several restore options can be ORed into one value.
        /// </summary>
        MB_RESTORE_NOTIFY_SPRINGBOARD = (1 << 0),
        MB_RESTORE_PRESERVE_SETTINGS = (1 << 1),
        MB_RESTORE_PRESERVE_CAMERA_ROLL = (1 << 2)
    }
    /// <summary>
    /// FLAG_RESTORE_SYSTEM_FILES           (1 << 1) /* restore system files, defaults to set unless this option is set */
    /// FLAG_RESTORE_REBOOT                 (1 << 2) /* reboot the device when done */
    /// FLAG_RESTORE_COPY_BACKUP            (1 << 3) /* create a copy of the backup before restoring from it */
    /// FLAG_RESTORE_SETTINGS               (1 << 4) /* restore settings (most settings are already restored from Settings.sqlitedb) */
    /// FLAG_RESTORE_REMOVE_ITEMS           (1 << 5) /* remove items which are not part of the restored backup */
    /// FLAG_ENCRYPTION_ENABLE              (1 << 6) /* generic enable encryption flag */
    /// FLAG_ENCRYPTION_DISABLE             (1 << 7) /* generic disable encryption flag */
    /// FLAG_ENCRYPTION_CHANGEPW            (1 << 8) /* change encryption password */
    /// FLAG_FORCE_FULL_BACKUP              (1 << 9) /* force a full backup */
    /// FLAG_CLOUD_ENABLE                   (1 << 10) /* generic enable 'cloud' flag */
    /// FLAG_CLOUD_DISABLE                  (1 << 11) /* generic disable 'cloud' flag */
    /// </summary>
    enum mobilebackup2_flags_t
    {
        /// <summary>
        /// Bit 0 has no member; the values run from 1 &lt;&lt; 1 = 2 up to 1 &lt;&lt; 11 = 2048,
        /// each a single bit so options can be ORed.
        /// </summary>
        FLAG_RESTORE_SYSTEM_FILES = (1 << 1),
        FLAG_RESTORE_REBOOT = (1 << 2),
        FLAG_RESTORE_COPY_BACKUP = (1 << 3),
        FLAG_RESTORE_SETTINGS = (1 << 4),
        FLAG_RESTORE_REMOVE_ITEMS = (1 << 5),
        /// <summary>
        /// ENABLE and DISABLE are separate bits, so the caller decides which one to send.
        /// </summary>
        FLAG_ENCRYPTION_ENABLE = (1 << 6),
        FLAG_ENCRYPTION_DISABLE = (1 << 7),
        FLAG_ENCRYPTION_CHANGEPW = (1 << 8),
        FLAG_FORCE_FULL_BACKUP = (1 << 9),
        FLAG_CLOUD_ENABLE = (1 << 10),
        FLAG_CLOUD_DISABLE = (1 << 11)
    }

    enum device_link_file_status_t {
            /// <summary>
            /// Values are positional: NONE is 0, HUNK is 1 and LAST_HUNK is 2.
            /// </summary>
            DEVICE_LINK_FILE_STATUS_NONE = 0,        
	        DEVICE_LINK_FILE_STATUS_HUNK,        /* there's more to it */        
            DEVICE_LINK_FILE_STATUS_LAST_HUNK
                
        };
}

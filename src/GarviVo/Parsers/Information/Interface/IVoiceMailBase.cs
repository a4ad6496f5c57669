/*
 * Declares voicemail contracts: a device-facing reader driven by a read type, and a backup reader
 * that adds a database path.
 */
using System.Collections.Generic;
using GarviVo.Parsers.Information.Model;

namespace GarviVo.Parsers.Information.Interface
{
    public interface IVoiceMail
    {
        IPod devicePod { get; set; }
        string BackupDevicePath { get; set; }
        List<VoiceMail> GetVoicemail(int ReadType);
        bool GetVoicemailDataBase(int ReadType);
    }

    /// <summary>
    /// IBackupVoiceMail extends IVoiceMailBase, which is declared below it; IVoiceMail extends
    /// neither.
    /// </summary>
    public interface IBackupVoiceMail :IVoiceMailBase
    {
        string databasePath { get; set; }
    }

    public interface IVoiceMailBase
    {
        List<VoiceMail> QueryVoicemail();
    }
}

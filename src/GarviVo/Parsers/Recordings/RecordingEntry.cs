/*
 * Holds one recording's values as settable properties, most backed by private fields, and adds no
 * logic beyond what BaseDatabaseElement provides.
 */
using System.Data.SQLite;
using System.IO;
using System.Windows.Threading;

namespace GarviVo.Parsers.Recordings
{
    public class RecordingEntry : BaseDatabaseElement
    {
        private int _z_PK;
        private long _pid;
        private string _Name;
        private string _Time;
        private double _timelength;
        private double _Recorded;
        private string _Path;
        private string _Size;
        private long _sizelength;
        private string _recordingkey;
        private string _exportPath;

        /// <summary>
        /// Each accessor reads or writes its field directly, so assignments run no validation or
        /// conversion.
        /// </summary>
        public int Z_PK { get => _z_PK; set => _z_PK = value; }
        public long Pid { get => _pid; set => _pid = value; }
        public double Timelength { get => _timelength; set => _timelength = value; }
        public long Sizelength { get => _sizelength; set => _sizelength = value; }
        public string ExportPath { get => _exportPath; set => _exportPath = value; }
        public string Recordingkey { get => _recordingkey; set => _recordingkey = value; }
        /// <summary>
        /// Size and Time are text kept apart from the numeric Sizelength and Timelength, and
        /// nothing here keeps the pairs in agreement.
        /// </summary>
        public string Size { get => _Size; set => _Size = value; }
        public string Path { get => _Path; set => _Path = value; }
        public double Recorded { get => _Recorded; set => _Recorded = value; }
        public string Time { get => _Time; set => _Time = value; }
        public string Name { get => _Name; set => _Name = value; }
        /// <summary>
        /// Outside this assembly AudioFuture, AudioDigest and ZEVICTIONDATE are read-only, since
        /// their setters are internal.
        /// </summary>
        public byte[] AudioFuture { get; internal set; }
        public byte[] AudioDigest { get; internal set; }

        public int Flag { get; set; }
        public double ZEVICTIONDATE { get; internal set; }
    }

}

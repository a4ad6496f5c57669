/*
 * Records one track's state across the CDB and SQLite stores: whether it exists and is damaged in
 * each, its file path, whether that file exists, and whether it needs and received fixes. It also
 * holds the media type, artwork hints, an optional parsed NewTrack and an untyped media object
 * with an object-type enum. Every flag starts false and every string starts empty.
 */
using GarviVo.Parsers.iTunesDB;
using GarviVo.CommonEnum;
namespace GarviVo.RepairCleanMedia
{
    public class TrackStatus
    {
        private long _itemPid;

        public long ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }
        /// <summary>
        /// Kept separately from ItemPid. Nothing in this class links the two ids.
        /// </summary>
        private long _sqliteDBID;

        public long SqliteDBID
        {
            get { return _sqliteDBID; }
            set { _sqliteDBID = value; }
        }
        private string _filePath="";

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }
        private bool _fileExsit=false;

        public bool FileExsit
        {
            get { return _fileExsit; }
            set { _fileExsit = value; }
        }

        /// <summary>
        /// NeedFixes and Fixes are independent flags, and this class does not keep them consistent
        /// with each other.
        /// </summary>
        private bool _needFixes=false;

        public bool NeedFixes
        {
            get { return _needFixes; }
            set { _needFixes = value; }
        }

        private bool _fixes=false;

        public bool Fixes
        {
            get { return _fixes; }
            set { _fixes = value; }
        }
        /// <summary>
        /// Damage is tracked per store, so a track can be marked damaged in one store and intact in
        /// the other.
        /// </summary>
        private bool _sqliteDamage=false;

        public bool SqliteDamage
        {
            get { return _sqliteDamage; }
            set { _sqliteDamage = value; }
        }
        private bool _cDBDamage=false;

        public bool CDBDamage
        {
            get { return _cDBDamage; }
            set { _cDBDamage = value; }
        }

        private bool _cdbTrackExsit = false;

        public bool CdbTrackExsit
        {
            get { return _cdbTrackExsit; }
            set { _cdbTrackExsit = value; }
        }

        private bool _sqliteTrackExsit=false;

        public bool SqliteTrackExsit
        {
            get { return _sqliteTrackExsit; }
            set { _sqliteTrackExsit = value; }
        }
        private MediaType _meidaType;

        public MediaType MeidaType
        {
            get { return _meidaType; }
            set { _meidaType = value; }
        }
        /// <summary>
        /// Same short field as MappingTrackDBID.HasArtwork, which RepairMediaFile treats as artwork
        /// present when it is above zero.
        /// </summary>
        private short _hasArtwork=0;

        public short HasArtwork
        {
            get { return _hasArtwork; }
            set { _hasArtwork = value; }
        }
        private string _purchasesArtworkPath="";

        public string PurchasesArtworkPath
        {
            get { return _purchasesArtworkPath; }
            set { _purchasesArtworkPath = value; }
        }

        /// <summary>
        /// Null until a track has been parsed for this entry.
        /// </summary>
        private NewTrack _newTrackItem=null;

        public NewTrack NewTrackItem
        {
            get { return _newTrackItem; }
            set { _newTrackItem = value; }
        }
        private MediaObjectTypeEnum _objectType;

        public MediaObjectTypeEnum ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }
        /// <summary>
        /// Stored as object, so readers must cast it. ObjectType is set separately.
        /// </summary>
        private object _mediaObject;

        public object MediaObject
        {
            get { return _mediaObject; }
            set { _mediaObject = value; }
        }
    }
}

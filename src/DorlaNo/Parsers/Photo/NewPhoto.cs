/*
 * Holds the stored values for one library item, photo or video, exposed through properties that
 * other code fills in after construction. Field initializers set the starting state: the create
 * time is the moment of construction, both coordinates start at positive infinity, the file counts
 * as existing and the source is Camera. Several members look related but are stored apart, such as
 * CreateDate and CreateDateTime or TrashedDate and TrashedDateUTCTime, and setting one never
 * changes the other. Members with an internal setter can only be assigned by code in the same
 * assembly.
 */
using System;
using System.Collections.Generic;

namespace DorlaNo.Parsers.Photo
{
    /// <summary>
    /// One item from the library, photo or video. Most members are plain stored values, and no
    /// setter checks its input. Only KindSubtype has a side effect, and CreateTime is the only
    /// computed value.
    /// </summary>
    public class NewPhoto
    {
        #region 
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }
        public int Key
        {
            get { return _key; }
            set { _key = value; }
        }
        public int AlbumKey
        {
            get { return _albumKey; }
            set { _albumKey = value; }
        }
        public string ZAVALANCHEUUID {
            set;get;
        }
        public int ZPickType
        {
            set;get;
        }
        public AlbumTypeEnum AlbumType
        {
            get { return _albumType; }
            set { _albumType = value; }
        }
        public string AlbumTitle
        {
            get { return _albumTitle; }
            set { _albumTitle = value; }
        }
        public string Directory
        {
            get { return _directory; }
            set { _directory = value; }
        }
        /// <summary>
        /// Formats CreateDateTime with a 24-hour custom pattern, so 9:05:03 PM appears as 21:05:03
        /// after the date part. In a .NET custom format the ':' is the current culture's time
        /// separator, so the output can vary with culture. Only assigning CreateDateTime changes
        /// this value; CreateDate plays no part.
        /// </summary>
        public string CreateTime
        {
            get { return _createDateTime.ToString("yyyy-MM-dd HH:mm:ss"); }
        }
        public DateTime CreateDateTime
        {
            get { return _createDateTime; }
            set { _createDateTime = value; }
        }
        /// <summary>
        /// Stored apart from CreateDateTime, so setting this decimal leaves CreateTime unchanged.
        /// </summary>
        public decimal CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }
        public decimal ModificationDate
        {
            get { return _modificationDate; }
            set { _modificationDate = value; }
        }
        public double PlayTime
        {
            get { return _playTime; }
            set { _playTime = value; }
        }
        /// <summary>
        /// Defaults to positive infinity rather than 0, so a reader can tell "no coordinate stored"
        /// apart from a genuine 0 on the equator; test it with double.IsPositiveInfinity.
        /// </summary>
        public double ZLATITUDE { get; set; } = double.PositiveInfinity;
        /// <summary>
        /// Same positive-infinity default as ZLATITUDE, and set independently of it.
        /// </summary>
        public double ZLONGITUDE { get; set; } = double.PositiveInfinity;

        public string FileName
        {
            get
            { return _fileName; }
            set
            {
                _fileName = value;
            }
        }
        public string OriginalFileName
        {
            set;get;
        }
        public string FileExtension
        {
            get { return _fileExtension; }
            set { _fileExtension = value; }
        }
        public bool FileExist
        {
            get { return _fileExist; }
            set { _fileExist = value; }
        }
        public string FileNameNoExtension
        {
            get { return _fileNameNoExtension; }
            set { _fileNameNoExtension = value; }
        }

        public string OrFileNameNoExtension
        {
            get { return _orFileNameNoExtension; }
            set { _orFileNameNoExtension = value; }
        }

        public string ReFileNameNoExtension
        {
            get { return _reFileNameNoExtension; }
            set { _reFileNameNoExtension = value; }
        }
        public PhotoTypeEnum PhotoType
        {
            get { return _photoType; }
            set { _photoType = value; }
        }
        public PhotoSourceEnum PhotoSourceType
        {
            get { return _photoSourceType; }
            set { _photoSourceType = value; }
        }
        public bool IsVideo
        {
            get { return _isVideo; }
            set { _isVideo = value; }
        }
        public bool IsICloudPhoto
        {
            get { return _isICloudPhoto; }
            set { _isICloudPhoto = value; }
        }
        public bool IsFamilyPhoto
        {
            get { return _isFamilyPhoto; }
            set { _isFamilyPhoto = value; }
        }
        public int KindSubtype
        {
            get { return _kindSubtype; }
            // Setting 1 forces AlbumType to Other, overwriting any earlier value. Any other value
            // leaves AlbumType alone, so moving from 1 back to 0 does not restore the old album
            // type. AlbumType has a plain setter, so assigning it after KindSubtype = 1 replaces
            // Other again; the order of the two assignments decides the result.
            set
            {
                _kindSubtype = value;
                if (_kindSubtype == 1)
                {
                    AlbumType = AlbumTypeEnum.Other;
                }
            }
        }
        public Guid Uuid
        {
            get { return _uuid; }
            set { _uuid = value; }
        }
        /// <summary>
        /// Stores and returns the array reference itself, so byte changes made through any holder
        /// show here; null until assigned.
        /// </summary>
        public byte[] ImageBytes
        {
            get { return _imageBytes; }
            set { _imageBytes = value; }
        }
        public string ThumbnailImageDirectory
        {
            get { return _thumbnailImageDirectory; }
            set { _thumbnailImageDirectory = value; }
        }
        public string CloudImageDirectory
        {
            get { return _cloudImageDirectory; }
            set { _cloudImageDirectory = value; }
        }
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }
        public long OriginalWidth
        {
            get { return _originalWidth; }
            set { _originalWidth = value; }
        }
        public long OriginalHeigth
        {
            get { return _originalHeigth; }
            set { _originalHeigth = value; }
        }
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }
        public int CloudLocalState
        {
            get { return _cloudLocalState; }
            set { _cloudLocalState = value; }
        }
        /// <summary>
        /// Null until assigned. The getter hands out the stored list, so callers that add to it
        /// change this item.
        /// </summary>
        public List<string> CloudLocalPaths
        {
            get { return _cloudLocalPaths; }
            set { _cloudLocalPaths = value; }
        }
        public string ThumFilePath
        {
            get { return _thumFilePath; }
            set { _thumFilePath = value; }
        }
        /// <summary>
        /// Reads and writes _duplicatesId, which starts at 0.
        /// </summary>
        public int DuplicateId
        {
            get { return _duplicatesId; }
            set { _duplicatesId = value; }
        }
        /// <summary>
        /// Like CloudLocalPaths, null until assigned and shared by reference.
        /// </summary>
        public List<string> AdjustmentsList
        {
            get { return _adjustmentsList; }
            set { _adjustmentsList = value; }
        }

        /// <summary>
        /// Internal setter: outside this assembly it holds whatever assembly code set, or the
        /// enum's 0 value.
        /// </summary>
        public PhotoDisplayEnum DisplayState { get; internal set; }

        public PhotoSubTypeEnum PhotoCameraType { get; internal set; }

        /// <summary>
        /// Stored apart from TrashedDateUTCTime; neither setter updates the other. They start at 0
        /// and DateTime.MinValue.
        /// </summary>
        public decimal TrashedDate
        {
            get { return _trashedDate; }
            set { _trashedDate = value; }
        }
        public DateTime TrashedDateUTCTime { get; internal set; }

        /// <summary>
        /// No initializer, so null until the assembly's own code assigns a list.
        /// </summary>
        public List<int> PersonIDs { get; internal set; }

        public bool IsInAlbum { get; internal set; }

        public bool IsLibraryPhoto { get; internal set; }

        public bool IsFromCamera { get; internal set; }

        /// <summary>
        /// Public setter and no initializer, so null unless some caller assigns a list.
        /// </summary>
        public List<string> BurstFileNames { get; set; }
        public int ZIMPORTEDBY
        {
            get;set;
        }
        public PhotoKindSubType PhotoKindSubMode
        {
            get
            {
                return this.photoKindSubMode;
            }
            set
            {
                this.photoKindSubMode = value;
            }
        }
        public PhotoDepthType PhotoDepthMode
        {
            get
            {
                return this.photoDepthMode;
            }
            set
            {
                this.photoDepthMode = value;
            }
        }
        public PhotoPlayBackStyle PhotoPlayBackMode
        {
            get
            {
                return this.photoPlayBackMode;
            }
            set
            {
                this.photoPlayBackMode = value;
            }
        }
        #endregion  
        #region fields  
        private bool _isSelected = false;
        private int _key = 0;
        private int _albumKey = 0;
        private AlbumTypeEnum _albumType;
        private string _albumTitle;
        private string _directory;
        private string _createTime = "";
        /// <summary>
        /// Taken from the local clock when the object is built, so an item whose time is never set
        /// reports its construction time through CreateTime.
        /// </summary>
        private DateTime _createDateTime = DateTime.Now;
        private decimal _createDate = 0;
        private decimal _modificationDate = 0;
        private double _playTime = 0;

        private string _fileName;
        private string _fileExtension = "";
        /// <summary>
        /// Starts true, so an item counts as existing until a caller sets it false.
        /// </summary>
        private bool _fileExist = true;
        private string _fileNameNoExtension = "";
        private string _orFileNameNoExtension = "";
        private string _reFileNameNoExtension = "";

        private PhotoTypeEnum _photoType;
        /// <summary>
        /// Every new item starts as Camera; any other source has to be assigned explicitly.
        /// </summary>
        private PhotoSourceEnum _photoSourceType = PhotoSourceEnum.Camera;

        private bool _isVideo = false;
        private bool _isICloudPhoto = false;
        private bool _isFamilyPhoto = false;
        private int _kindSubtype = 0;
        private Guid _uuid = new Guid();
        private byte[] _imageBytes;
        private string _thumbnailImageDirectory;
        private string _cloudImageDirectory;
        private string _filePath;
        private long _originalWidth = 0;
        private long _originalHeigth = 0;
        private long _fileSize = 0;
        private int _cloudLocalState = 0;
        private List<string> _cloudLocalPaths;
        private string _thumFilePath = "";
        private int _duplicatesId;
        private List<string> _adjustmentsList;

        private decimal _trashedDate = 0;
        private PhotoKindSubType photoKindSubMode;
        private PhotoDepthType photoDepthMode;
        private PhotoPlayBackStyle photoPlayBackMode;
        #endregion
    }
}

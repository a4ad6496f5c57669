/*
 * Groups one album's descriptive values with the items it contains, held both as NewPhoto objects
 * in PhotoList and as integer keys in PhotoKeyList. All members are plain stored values.
 * TotalCount, PhotoCount and VideoCount are not computed from either list, and nothing here keeps
 * the counts in step with the lists or with each other.
 */
using System;
using System.Collections.Generic;

namespace DorlaNo.Parsers.Photo
{
    /// <summary>  
    /// PhotoAlbum  
    /// </summary>  
    public class NewPhotoAlbum
    {
        #region  
        public int Key
        {
            get { return _key; }
            set { _key = value; }
        }
        public AlbumTypeEnum AlbumType
        {
            get { return _albumType; }
            set { _albumType = value; }
        }
        public CustomerTypeEnum CustomerType
        {
            get { return _customerType; }
            set { _customerType = value; }
        }
        public bool IsDeviceAlbum
        {
            get { return _isDeviceAlbum; }
            set { _isDeviceAlbum = value; }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        public int AlbumKind
        {
            get { return _albumKind; }
            set { _albumKind = value; }
        }

        public string iCloudShareOwner
        {
            get { return _iCloudShareOwner; }
            set { _iCloudShareOwner = value; }
        }

        /// <summary>
        /// Not derived from PhotoCount plus VideoCount or from the lists; each count is set on its
        /// own, and all three start at 0.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; }
        }
        public int PhotoCount
        {
            get { return _photoCount; }
            set { _photoCount = value; }
        }
        public int VideoCount
        {
            get { return _videoCount; }
            set { _videoCount = value; }
        }
        public Guid Uuid
        {
            get { return _uuid; }
            set { _uuid = value; }
        }
        /// <summary>
        /// Starts as an empty list, so callers can add to it at once. The setter accepts any list,
        /// null included, and the getter returns the stored instance rather than a copy.
        /// </summary>
        public List<NewPhoto> PhotoList
        {
            get { return _photoList; }
            set { _photoList = value; }
        }
        /// <summary>
        /// Kept separately from PhotoList; adding to one does not touch the other.
        /// </summary>
        public List<int> PhotoKeyList
        {
            get { return _photoKeyList; }
            set { _photoKeyList = value; }
        }
        public string PhotoBurstsID
        {
            get { return _photoBurstsID; }
            set { _photoBurstsID = value; }
        }

        public string PhotoBurstsPath
        {
            get { return _photoBurstsPath; }
            set { _photoBurstsPath = value; }
        }
        /// <summary>
        /// The property name differs from its backing field: it reads and writes _albumCoverPath,
        /// which starts as an empty string.
        /// </summary>
        public string AlbumCoverPhoto
        {
            get { return _albumCoverPath; }
            set { _albumCoverPath = value; }
        }

        public int PhotoPeopleID
        {
            get { return _photoPeopleID; }
            set { _photoPeopleID = value; }
        }
        /// <summary>
        /// No initializer, so null until assigned; the array reference is stored as given.
        /// </summary>
        public byte[] FaceDatas
        {
            get { return _faceDatas; }
            set { _faceDatas = value; }
        }
        public int IsOwned
        {
            get { return _isOwned; }
            set { _isOwned = value; }
        }

        public DateTime LatestDate
        {
            get { return _latestDate; }
            set { _latestDate = value; }
        }
        #endregion  

        #region  
        /// <summary>
        /// Starts empty rather than null, like the bursts and cover strings below, so string
        /// members such as Length work before any assignment.
        /// </summary>
        private string _iCloudShareOwner = "";

        private int _key = 0;
        private string _title;
        private AlbumTypeEnum _albumType;
        private CustomerTypeEnum _customerType;
        private bool _isDeviceAlbum = false;
        private int _albumKind = 0;
        private int _totalCount = 0;
        private int _photoCount = 0;
        private int _videoCount = 0;
        private Guid _uuid;

        private List<NewPhoto> _photoList = new List<NewPhoto>();
        private List<int> _photoKeyList = new List<int>();
        private string _photoBurstsID = "";
        private string _photoBurstsPath = "";
        private string _albumCoverPath = "";
        private int _photoPeopleID;
        private byte[] _faceDatas;

        private int _isOwned;
        /// <summary>
        /// Starts at DateTime.MinValue, the earliest value DateTime can hold, so any real date
        /// compares later than an album that never had one set.
        /// </summary>
        private DateTime _latestDate = DateTime.MinValue;
        #endregion
    }
}

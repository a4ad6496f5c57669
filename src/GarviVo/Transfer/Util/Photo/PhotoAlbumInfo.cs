/*
 * Carries one album's key, name, UUID string and integer kind as plain get/set properties with no
 * checks, so unset values stay at 0 or null; how the kind's numbers map to album types is not
 * defined here.
 */
namespace GarviVo.Transfer.Util.Photo
{
    public class PhotoAlbumInfo
    {
        private int _zkey;
        private string _albumName;
        private string _photoUUID;
        private int _albumKIND;

        /// <summary>
        /// 主相册中相册的标识键
        /// </summary>
        public int Zkey
        {
            get { return _zkey; }
            set { _zkey = value; }
        }

        /// <summary>
        /// 相册名称
        /// </summary>
        public string AlbumName
        {
            get { return _albumName; }
            set { _albumName = value; }
        }

        /// <summary>
        /// Ios6 时的相册UUIN
        /// </summary>
        public string PhotoUUID
        {
            get { return _photoUUID; }
            set { _photoUUID = value; }
        }

        /// <summary>
        /// 相册类型
        /// </summary>
        public int AlbumKIND
        {
            get { return _albumKIND; }
            set { _albumKIND = value; }
        }
    }
}

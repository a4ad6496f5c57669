/*
 * Pairs an item id with a media object of any type and a flag, IsCDBTrack. MediaObject is stored
 * as object, so readers must cast it.
 */
namespace GarviVo.RepairCleanMedia
{
    public  class SimilarTrack
    {
        private long _itemPid;

        public long ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }
        private bool _isCDBTrack;

        public bool IsCDBTrack
        {
            get { return _isCDBTrack; }
            set { _isCDBTrack = value; }
        }
        private object _mediaObject;

        public object MediaObject
        {
            get { return _mediaObject; }
            set { _mediaObject = value; }
        }
    }
}

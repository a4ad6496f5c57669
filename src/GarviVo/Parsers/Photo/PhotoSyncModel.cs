/*
 * Holds one album's key, name and photo list for syncing; each property is a plain get/set over a
 * field, with no checks.
 */
using System.Collections.Generic;
using GarviVo.Parsers.iTunesCDB.Sync;

namespace GarviVo.Parsers.Photo
{
    public class PhotoSyncModel
    {
        private int _albumKey;
        public int AlbumKey
        {
            get { return _albumKey; }
            set { _albumKey = value; }
        }

        private string _albumName = "";

        public string AlbumName
        {
            get { return _albumName; }
            set { _albumName = value; }
        }

        /// <summary>
        /// Starts as an empty list, so it stays non-null until a caller replaces it.
        /// </summary>
        private List<PhotoModel> _photoLists = new List<PhotoModel>();

        public List<PhotoModel> PhotoLists
        {
            get { return _photoLists; }
            set { _photoLists = value; }
        }
    
    }
}

/*
 * Carries one track through a repair: its old id, its cache file on the device, artwork hints, a
 * parsed NewTrack and the playlists it belonged to. RepairMediaFile reads these fields to build
 * and add the track. It writes AfterDBID back once the add succeeds.
 */
using System.Collections.Generic;

using GarviVo.Parsers.iTunesDB;

namespace GarviVo.RepairCleanMedia
{
    public class MappingTrackDBID
    {
        private long _previousDBID;

        public long PreviousDBID
        {
            get { return _previousDBID; }
            set { _previousDBID = value; }
        }
        /// <summary>
        /// Set by CreateTrack to the new track's DBId after the add succeeds. It keeps its earlier
        /// value when the add fails or the track already exists.
        /// </summary>
        private long _afterDBID;

        public long AfterDBID
        {
            get { return _afterDBID; }
            set { _afterDBID = value; }
        }

        /// <summary>
        /// Path relative to the device drive. It is combined with the drive letter for reads, and
        /// the file is deleted when the track turns out to exist already.
        /// </summary>
        private string _cacheFilePath="";

        public string CacheFilePath
        {
            get { return _cacheFilePath; }
            set { _cacheFilePath = value; }
        }
        private bool _cacheFileExsit=false;

        public bool CacheFileExsit
        {
            get { return _cacheFileExsit; }
            set { _cacheFileExsit = value; }
        }
        
        private MediaType _mediaType;

        public MediaType MediaType
        {
            get { return _mediaType; }
            set { _mediaType = value; }
        }
        /// <summary>
        /// Any value above zero makes GetArtworkFromMappingTrack extract artwork from the cache
        /// file when no purchase artwork could be copied.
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
        /// When this is set and PreviousDBID is non-zero, CreateTrack adds it as it is. Otherwise
        /// it is rebuilt by parsing the cache file.
        /// </summary>
        private NewTrack _newTrackItem;

        public NewTrack NewTrackItem
        {
            get { return _newTrackItem; }
            set { _newTrackItem = value; }
        }

        /// <summary>
        /// Playlist ids the new track is added to. Each id is looked up directly first, then
        /// through the playlist mapping.
        /// </summary>
        private List<long> _playlisdPid = new List<long>();

        public List<long> PlaylisdPid
        {
            get { return _playlisdPid; }
            set { _playlisdPid = value; }
        }
    }
}

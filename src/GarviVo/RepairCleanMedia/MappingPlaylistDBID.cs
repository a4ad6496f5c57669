/*
 * Holds one playlist's identifier before and after a repair, with its name and the ids of its
 * tracks. RepairMediaFile searches a list of these by PreviousDBID when a track's old playlist id
 * is no longer found on the device.
 */
using System.Collections.Generic;
using GarviVo.Parsers.iTunesDB;
namespace GarviVo.RepairCleanMedia
{
    public class MappingPlaylistDBID
    {
        private long _previousDBID;

        public long PreviousDBID
        {
            get { return _previousDBID; }
            set { _previousDBID = value; }
        }
        /// <summary>
        /// Zero means no replacement playlist. CreateTrack skips the entry in that case instead of
        /// looking up id 0.
        /// </summary>
        private long _afterDBID;

        public long AfterDBID
        {
            get { return _afterDBID; }
            set { _afterDBID = value; }
        }

        private List<long> _trackItemList=new List<long>();

        public List<long> TrackItemList
        {
            get { return _trackItemList; }
            set { _trackItemList = value; }
        }

        private string _playlistName="";

        public string PlaylistName
        {
            get { return _playlistName; }
            set { _playlistName = value; }
        }

     
    }
}

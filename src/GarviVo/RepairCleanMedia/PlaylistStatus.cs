/*
 * Records one playlist's id, name and track ids, together with two flags for whether it exists in
 * the CDB store and in the SQLite store. Both flags start false.
 */
using System.Collections.Generic;

namespace GarviVo.RepairCleanMedia
{
   public class PlaylistStatus
    {
        private long _itemPid;

        public long ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }
        private bool _cdbPlaylistExsit=false;

        public bool CdbPlaylistExsit
        {
            get { return _cdbPlaylistExsit; }
            set { _cdbPlaylistExsit = value; }
        }
        private bool _sqlitePlaylistExsit=false;

        public bool SqlitePlaylistExsit
        {
            get { return _sqlitePlaylistExsit; }
            set { _sqlitePlaylistExsit = value; }
        }

        /// <summary>
        /// Starts as an empty list rather than null, so ids can be added without a null check.
        /// </summary>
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

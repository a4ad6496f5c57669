/*
 * Extends the device-to-device copy so that source playlists are recreated on the target. Each
 * created or already existing track is then added to the target playlists that match the source
 * playlists containing it. PrepareTrack creates the playlists first through AddPlaylist, and
 * CreateTrack fills them one track at a time. The run always uses the all-media node.
 */
namespace GarviVo.Transfer.MediaTrans
{
    using GarviVo.CommonEnum;
    using GarviVo.Parsers.iTunesDB;
    using System.Collections.Generic;
    using ToolsHelper;

    public class BetweenDevicesWithPlaylist : BetweenDevices
    {
        // Methods
        public BetweenDevicesWithPlaylist(string sidentify, string didentify, List<Track> copyData, List<Playlist> playlists) : base(sidentify, didentify, copyData, global::GarviVo.CommonEnum.Nodes.Category_AllMedia)
        {
            // Setting _sourcePlaylists makes PrepareTrack call AddPlaylist; a null or empty list
            // turns this into a plain copy.
            base._sourcePlaylists = playlists;
        }

        public BetweenDevicesWithPlaylist(string sidentify, string didentify, List<Track> copyData, List<Playlist> playlists, bool containRatingAndPlayCount) : base(sidentify, didentify, copyData, global::GarviVo.CommonEnum.Nodes.Category_AllMedia, containRatingAndPlayCount)
        {
            base._sourcePlaylists = playlists;
        }

        /// <summary>
        /// Runs the base creation and, when it says to go on, adds the resulting track to target
        /// playlists. A duplicate is still added, since the base returns the existing track. A
        /// false result from the base is passed on without touching playlists.
        /// </summary>
        protected override bool CreateTrack(ref int TotalCount, ref int SuccessAnalyCount, ref List<Track> CompletedTrackList, int CurrentIndex, GarviVo.Parsers.iTunesDB.Track item, ref bool IsOutofSpace, out GarviVo.Parsers.iTunesDB.Track DesTrack)
        {
            if (base.CreateTrack(ref TotalCount, ref SuccessAnalyCount, ref CompletedTrackList, CurrentIndex, item, ref IsOutofSpace, out DesTrack))
            {
                if ((this._sourcePlaylists != null) && (this._sourcePlaylists.Count > 0))
                {
                    foreach (Playlist pl in this._sourcePlaylists.FindAll(p => p.ContainsTrack(item)))
                    {
                        // Same naming rule as AddPlaylist: the source name, or the name with 1
                        // appended when the name belongs to a playlist that isn't user-defined.
                        // AddPlaylist has already run, so the create branches act only when a
                        // playlist is missing.
                        Playlist playlist = base.pod.Playlists.GetPlaylistByName(pl.Name);
                        if (playlist == null)
                        {
                            playlist = base.pod.Playlists.Add(pl.Name);
                            base.ResultList.PlaylistSuccessCount++;
                            base.ResultList.RecordPlaylistReult(pl.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                        }
                        else if (!playlist.IsUserDefinedPlaylist)
                        {
                            playlist = base.pod.Playlists.GetPlaylistByName(pl.Name + "1");
                            if (playlist == null)
                            {
                                playlist = base.pod.Playlists.Add(pl.Name + "1");
                                base.ResultList.PlaylistSuccessCount++;
                                base.ResultList.RecordPlaylistReult(pl.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                            }
                        }
                        // DesTrack is null after an unknown error in the base, so only the
                        // playlist lookup happens for that item.
                        if (DesTrack != null)
                        {
                            playlist.AddTrack(DesTrack);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rules as the base AddPlaylist, with the results counted on base.ResultList.
        /// </summary>
        protected override void AddPlaylist()
        {
            foreach (Playlist pl in this._sourcePlaylists)
            {
                Playlist playlist = base.pod.Playlists.GetPlaylistByName(pl.Name);
                if (playlist == null)
                {
                    playlist = base.pod.Playlists.Add(pl.Name);
                    base.ResultList.PlaylistSuccessCount++;
                    base.ResultList.RecordPlaylistReult(pl.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                }
                else if (!playlist.IsUserDefinedPlaylist)
                {
                    playlist = base.pod.Playlists.GetPlaylistByName(pl.Name + "1");
                    if (playlist != null)
                    {
                        base.ResultList.PlaylistExsitCount++;
                        base.ResultList.RecordPlaylistReult(pl.Name, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed", null);
                    }
                    else
                    {
                        base.pod.Playlists.Add(pl.Name + "1");
                        base.ResultList.PlaylistSuccessCount++;
                        base.ResultList.RecordPlaylistReult(pl.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                    }
                }
                else
                {
                    base.ResultList.PlaylistExsitCount++;
                    base.ResultList.RecordPlaylistReult(pl.Name, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed", null);
                }
            }
        }
    }
}

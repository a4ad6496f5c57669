/*
 * Declares an importer contract: an availability flag, playlist selection, per-file import with
 * its Track, and completion.
 */
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.Export
{
    public interface IITunesImporter
    {
        bool CanImport { get; }
        void SetActivePlaylist(string playlistName);
        void ImportFile(string filePath,Track iPodTrack);
        void FinishImport();
    }
}

namespace DorlaNo.Parsers.Photo
{
    /// <summary>
    /// Values follow member order from Other = 0, so inserting a member anywhere but the end shifts
    /// every later value.
    /// </summary>
    public enum CustomerTypeEnum
    {
        Other,
        PhotoStream,
        PhotoVideo,
        PhotoTimeLapse,
        Panoramas,
        SlowMovie,
        LivePhoto,
        PhotoBursts,
        Screenshot,
        Selfies,
        Location,
        Favorite,
        Slofie,
        Portrait,    // Portrait
        Animated,    // Animated
        Hidden,      // Hidden
        RecentlyDeleted, // RecentlyDeleted
        People, // People
        ScreeenRecording,// Screen recording
        RAW,        //RAW
        FamilyShare, // Family share
        Duplicate,  //Duplicate
        Import,     //Import
        Saved,      //Saved
        CameraShoot//CameraShoot
    }
}

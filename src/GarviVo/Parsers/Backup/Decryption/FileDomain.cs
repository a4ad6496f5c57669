/*
 * Numbers backup file domains 0 to 10 in alphabetical order; the numbers are explicit, so
 * reordering the members leaves them unchanged.
 */
namespace GarviVo.Parsers.Backup.Decryption
{
    /// <summary>
    /// File domain string mapping
    /// </summary>
    public enum FileDomain
    {
        AppDomain = 0,
        CameraRollDomain = 1,
        DatabaseDomain = 2,
        HomeDomain = 3,
        KeychainDomain = 4,
        ManagedPreferencesDomain = 5,
        MediaDomain = 6,
        MobileDeviceDomain = 7,
        RootDomain = 8,
        SystemPreferencesDomain = 9,
        WirelessDomain = 10,
    }
}

/*
 * Outcomes of a device compatibility check, with Unknown as 0.
 */
namespace GarviVo.Parsers
{
    public enum CompatibilityType
    {
        Unknown,
        Compatible,
        NotWritable,
        SourceDoesntMatchOutput,
        UnsupportedNewDeviceOrFirmware
    }
}

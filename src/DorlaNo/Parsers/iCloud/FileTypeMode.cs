namespace DorlaNo.Parsers.iCloud
{
    /// <summary>
    /// Members take implicit values 0, 1 and 2, so reordering changes any stored numeric value.
    /// </summary>
    public enum FileTypeMode
    {
        /// <summary>
        /// SymbolicLink
        /// </summary>
        SymbolicLink,
        /// <summary>
        /// RegularFile
        /// </summary>
        RegularFile,
        /// <summary>
        /// RegularDirectory
        /// </summary>
        RegularDirectory
    }
}

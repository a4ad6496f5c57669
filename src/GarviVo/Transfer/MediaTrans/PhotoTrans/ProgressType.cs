/*
 * Declares a three-member enum whose values run from 0 to 2.
 */
namespace GarviVo.Transfer.MediaTrans.PhotoTrans
{
    public enum ProgressType
    {
        ExportAll=0,
        /// <summary>
        /// Takes 1 implicitly, and ExportSelect takes 2.
        /// </summary>
        Export,
        ExportSelect,
    }
}

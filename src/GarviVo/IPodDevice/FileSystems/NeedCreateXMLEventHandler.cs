/*
 * Lets a handler set, through a ref argument, whether a helper program should run.
 */
namespace GarviVo.IPodDevice.FileSystems
{
    public delegate void NeedCreateXMLEventHandler(ref bool RunHelperExe);
}

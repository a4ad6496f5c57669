/*
 * Reports copy progress as total length, bytes done and the size of the last chunk.
 */
namespace GarviVo.IPodDevice.FileSystems
{
    public delegate void FileCopyProgressHandler(long fileLength, long bytesTransferred, int byteCopy);
}

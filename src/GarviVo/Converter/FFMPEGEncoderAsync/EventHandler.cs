/*
 * Declares the progress and finished callback signatures raised during encoding.
 */
namespace GarviVo.Converter.FFMPEGEncoderAsync
{
    public delegate void EncodeProgressEventHandler(object sender, EncodeProgressEventArgs e);
    public delegate void EncodeFinishedEventHandler(object sender, EncodeFinishedEventArgs e);
}


/*
 * Media kinds with explicit values 0 to 5; Image is the default zero.
 */
namespace GarviVo.Parsers.Photo
{
    public enum PhotoTypeEnum
    {
        Image = 0, 
        Video = 1, 
        SlowMov = 2, 
        TimeLapse = 3, 
        Burst = 4, 
        Panoramas =5
    }
}

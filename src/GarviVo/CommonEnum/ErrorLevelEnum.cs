/*
 * Ranks messages as error, reminder or confirmation, numbered 1 to 3.
 */
namespace GarviVo.CommonEnum
{
    public enum ErrorLevelEnum
    {
        Error=1,
        Remind = 2,
        Confrim=3
        
    }
}

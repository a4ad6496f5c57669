/*
 * Lists outcome codes for an operation, with Success as 0.
 */
namespace GarviVo.CommonEnum
{
    public enum ResultTypeEnum
    {
        Success,
        Failed,
        Ignore,
        Error,
        Exist,
        NotExist

    }
}

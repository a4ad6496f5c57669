/*
 * Holds one transfer outcome: a message and a reason code string.
 */
namespace GarviVo.Transfer.ResultData
{
    public class ResultModel
    {
        public string ResultMessage { get; set; }
        public string Reason { get; set; }
    }
}

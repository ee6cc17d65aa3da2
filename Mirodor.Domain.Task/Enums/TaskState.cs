/*
 * Task lifecycle states stored as numeric codes; Waiting is 0, and codes above Completed (999)
 * mark pending or failed outcomes.
 */
namespace Mirodor.Domain.Task.Enums
{
    public enum TaskState
    {
        Waiting,
        Wcsgot = 7,
        Running = 10,
        CallDelete = 901,
        Blocked = 960,
        Completed = 999,//正常完成
        WaiteWmsResult = 1001,//未收到仓储系统反馈
        UploadError = 1002,//上传失败
        WmsResultFail = 1003,//仓储系统反馈我方异常
        ScanError = 1004,//扫码失败
        AgvFail = 1005,//AGV失败
        Fail = 1009,//任务异常
    }
}

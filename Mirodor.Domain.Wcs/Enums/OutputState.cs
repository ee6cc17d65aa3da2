namespace Mirodor.Domain.Wcs.Enums;

/// <summary>
/// 指令状态 (CONTROL_STATUS). The same numbers as the Task domain's TaskState, whose values
/// SetOutputStatus writes; every state above Completed is a failure.
/// </summary>
public enum OutputState
{
    Waiting,//待执行
    Wcsgot = 7,//WCS已接收
    Running = 10,//执行中
    Completed = 999,//完成
    Fail = 1009,//任务异常
}

using Mirodor.Domain.Seedwork;
using Mirodor.Domain.Task.Enums;

namespace Mirodor.Domain.Task.Events;

/// <summary>
/// 取消成功
/// </summary>
public class CancelSuccessEvent : Event
{
    /// <summary>任务标识</summary>
    public int Id { get; set; }

    /// <summary>类型</summary>
    public TaskType Type { get; set; }

    /// <summary>库房</summary>
    public int Warehouse { get; set; }

    /// <summary>托盘条码</summary>
    public string Barcode { get; set; }

    /// <summary>起点</summary>
    public int Original { get; set; }

    /// <summary>终点</summary>
    public int Destination { get; set; }

    /// <summary>操作人</summary>
    public int Operator { get; set; }

    /// <summary>附加</summary>
    public string Tag { get; set; }

    /// <summary>申请编号</summary>
    public string RequestNo { get; set; }

    /// <summary>任务创建时间</summary>
    public DateTime Created { get; set; }

    /// <summary>时间戳</summary>
    public DateTime Timestamp { get; set; }
}

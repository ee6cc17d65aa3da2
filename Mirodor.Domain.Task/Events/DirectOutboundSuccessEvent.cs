using Mirodor.Domain.Seedwork;
using Mirodor.Domain.Task.Models;

namespace Mirodor.Domain.Task.Events;

/// <summary>
/// 直接出库成功
/// </summary>
public class DirectOutboundSuccessEvent : Event
{
    /// <summary>任务标识</summary>
    public int Id { get; set; }

    /// <summary>库房</summary>
    public int Warehouse { get; set; }

    /// <summary>托盘条码</summary>
    public string Barcode { get; set; }

    /// <summary>起点</summary>
    public Cell Original { get; set; }

    /// <summary>终点</summary>
    public Station Destination { get; set; }

    /// <summary>优先级</summary>
    public int? Priority { get; set; }

    /// <summary>操作人</summary>
    public int Operator { get; set; }

    /// <summary>手动</summary>
    public bool Manual { get; set; }

    /// <summary>附加</summary>
    public string Tag { get; set; }

    /// <summary>上一个任务</summary>
    public int? Previous { get; set; }

    /// <summary>时间戳</summary>
    public DateTime Timestamp { get; set; }
}

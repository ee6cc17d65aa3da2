using Mirodor.Domain.Task.Enums;

namespace Mirodor.Domain.Task.Models;

/// <summary>
/// 任务。One row of the task table; Original and Destination are location ids (a cell or a station).
/// </summary>
public class Task
{
    /// <summary>任务标识</summary>
    public int Id { get; set; }

    /// <summary>类型</summary>
    public TaskType Type { get; set; }

    /// <summary>库房</summary>
    public int Warehouse { get; set; }

    /// <summary>托盘条码</summary>
    public string Barcode { get; set; }

    /// <summary>规格</summary>
    public int? Spec { get; set; }

    /// <summary>起点</summary>
    public int Original { get; set; }

    /// <summary>终点</summary>
    public int Destination { get; set; }

    /// <summary>中转位置，0为无</summary>
    public int TransitPlace { get; set; }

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

    /// <summary>状态，TaskState的名称</summary>
    public string ManageStatus { get; set; }

    /// <summary>申请编号</summary>
    public string RequestNo { get; set; }

    /// <summary>产品</summary>
    public int? Material { get; set; }

    /// <summary>扩展参数集合</summary>
    public string Parameters { get; set; }

    /// <summary>质检状态</summary>
    public string Qc { get; set; }

    /// <summary>时间戳</summary>
    public DateTime Timestamp { get; set; }
}

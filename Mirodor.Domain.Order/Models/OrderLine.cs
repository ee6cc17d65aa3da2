using Mirodor.Infrastructure.Configuration;

namespace Mirodor.Domain.Order.Models;

/// <summary>
/// 任务明细。The material properties are kept beside the line in T_PLAN_LIST.
/// </summary>
public sealed class OrderLine : MaterialProperty
{
    public int Id { get; set; }

    public int Material { get; set; }

    public decimal Quantity { get; set; }

    /// <summary>
    /// 作业中数量
    /// </summary>
    public decimal Executing { get; set; }

    /// <summary>
    /// 已完成数量
    /// </summary>
    public decimal Finished { get; set; }

    public int? Stock { get; set; }
}

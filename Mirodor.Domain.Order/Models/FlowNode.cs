using System.Collections.Generic;
using System.Drawing;

namespace Mirodor.Domain.Order.Models;

/// <summary>
/// 流程节点。Detail holds, per order type, the actions allowed at this node.
/// </summary>
public sealed class FlowNode
{
    public int Id { get; set; }

    public string Name { get; set; }

    public string Type { get; set; }

    public string Enter { get; set; }

    public int? Alive { get; set; }

    public IDictionary<int, string[][]> Detail { get; set; }

    public Point Design { get; set; }
}

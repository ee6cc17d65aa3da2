using System.Collections.Generic;

namespace Mirodor.Domain.Order.Models;

/// <summary>
/// 流程连线。Source and Target are the ids of two nodes of the same flow.
/// </summary>
public sealed class FlowPath
{
    public int Id { get; set; }

    public int Source { get; set; }

    public int Target { get; set; }

    public IEnumerable<string> Anchors { get; set; }

    public string Label { get; set; }
}

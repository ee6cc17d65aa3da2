using Mirodor.Domain.Wcs.Commands;

namespace Mirodor.Domain.Wcs.Models;

/// <summary>
/// 功能代码。The one table of function codes shared by both directions: a control order the WMS
/// writes (SendOutput: 1 infeed, 2 outfeed, 3 transfer, 4 pass-move) and a request the WCS writes
/// (every code) use the same numbers. For a request, the code names the Task domain's shared
/// service that handles it, the arguments taken from the request, and the function a refused
/// request is retried as (降级). Fallback chains end after one step, and no fallback target
/// answers with a value, so WcsService's resend loop always stops.
/// </summary>
public sealed class WcsFunction
{
    /// <summary>
    /// 代码
    /// </summary>
    public int Code { get; private init; }

    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; private init; }

    /// <summary>
    /// 方向，written into a control order's CONTROL_DIRECTION (null: requests only)
    /// </summary>
    public string Direction { get; private init; }

    /// <summary>
    /// Task domain shared service that handles the request
    /// </summary>
    public string Service { get; private init; }

    /// <summary>
    /// The service's arguments, in its Handler's order, taken from the request
    /// </summary>
    public Func<AcceptInputCommand, object[]> Arguments { get; private init; }

    /// <summary>
    /// 降级：the function a refused request is retried as
    /// </summary>
    public int? Fallback { get; private init; }

    /// <summary>
    /// Infeed and InfeedCheck take (warehouse, barcode, spec, original, destination, priority,
    /// operator, tag, previous, parameters); the place is always the request's device.
    /// </summary>
    private static object[] Infeed(AcceptInputCommand c) =>
        new object[] { Convert.ToInt32(c.Warehouse), c.Barcode, null, "device:" + c.Device, null, null, -1, null, null, c.Parameters };

    /// <summary>
    /// HasTask's groups come from Parameters as "originalGroup,destinationGroup"; a missing one is null.
    /// </summary>
    private static object[] Groups(AcceptInputCommand c)
    {
        var groups = (c.Parameters ?? string.Empty).Split(',');
        return new object[] { c.Barcode, groups[0] == string.Empty ? null : groups[0], groups.Length > 1 ? groups[1] : null };
    }

    /// <summary>
    /// 功能表
    /// </summary>
    public static readonly IReadOnlyDictionary<int, WcsFunction> All = new[]
    {
        new WcsFunction { Code = 1, Name = "入库", Direction = "In", Service = "Infeed", Arguments = Infeed, Fallback = 10 },
        new WcsFunction { Code = 2, Name = "出库", Direction = "Out", Service = "ApplyOut", Arguments = c => new object[] { c.Warehouse, c.Device, c.Barcode, c.Parameters, CancellationToken.None } },
        new WcsFunction { Code = 3, Name = "移库", Direction = "Move", Service = "TransferRelocate", Arguments = c => new object[] { c.Task } },
        new WcsFunction { Code = 4, Name = "过站", Direction = "Pass", Service = "InfeedCheck", Arguments = Infeed, Fallback = 9 },
        new WcsFunction { Code = 5, Name = "开始", Service = "Execute", Arguments = c => new object[] { c.Task } },
        new WcsFunction { Code = 6, Name = "完成", Service = "Complete", Arguments = c => new object[] { c.Task } },
        new WcsFunction { Code = 7, Name = "取消", Service = "Cancel", Arguments = c => new object[] { c.Task } },
        new WcsFunction { Code = 8, Name = "阻塞", Service = "Block", Arguments = c => new object[] { c.Task, c.Parameters } },
        new WcsFunction { Code = 9, Name = "异常", Service = "Error", Arguments = c => new object[] { c.Barcode, c.Parameters } },
        new WcsFunction { Code = 10, Name = "扫码异常", Service = "ScanError", Arguments = c => new object[] { c.Barcode, c.Parameters } },
        // Parameters names the TaskState; the WCS reported it, so only the task side is set.
        new WcsFunction { Code = 11, Name = "任务状态", Service = "SetTaskState", Arguments = c => new object[] { c.Task, c.Barcode, c.Parameters, $"WCS设备{c.Device}上报", "Task" } },
        new WcsFunction { Code = 12, Name = "异常状态", Service = "SetErrorStateForDir", Arguments = c => new object[] { c.Barcode, c.Parameters, $"WCS设备{c.Device}上报" } },
        // A station's id is its device number: the bypasses and Report get no warehouse to find a
        // device in, so they are given the station by id.
        new WcsFunction { Code = 13, Name = "空托盘", Service = "BypassEmpty", Arguments = c => new object[] { c.Barcode, Convert.ToInt32(c.Device) }, Fallback = 14 },
        new WcsFunction { Code = 14, Name = "非托盘", Service = "BypassMivelor", Arguments = c => new object[] { c.Barcode, Convert.ToInt32(c.Device) } },
        // Answers with the new Report task's id; Parameters is its tag.
        new WcsFunction { Code = 15, Name = "扫描", Service = "Report", Arguments = c => new object[] { c.Parameters, c.Barcode, Convert.ToInt32(c.Device), -1 } },
        new WcsFunction { Code = 16, Name = "删除", Service = "DeleteTask", Arguments = c => new object[] { c.Barcode } },
        // Answers "1" or "0".
        new WcsFunction { Code = 17, Name = "查询", Service = "HasTask", Arguments = Groups },
    }.ToDictionary(f => f.Code);
}

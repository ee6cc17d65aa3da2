namespace Mirodor.Domain.Wcs.Models;

/// <summary>
/// WCS指令。One control order in T_IO_CONTROL whose state the WCS changed since the last sync.
/// </summary>
public class OutputModel
{
    /// <summary>
    /// 指令标识
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Manage任务，0 for a pass-move order
    /// </summary>
    public int Task { get; set; }

    /// <summary>
    /// 条码
    /// </summary>
    public string Barcode { get; set; }

    /// <summary>
    /// 上次同步的状态
    /// </summary>
    public int PreState { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    public int State { get; set; }

    /// <summary>
    /// 信息，the WCS's error text
    /// </summary>
    public string Message { get; set; }
}

namespace Mirodor.Domain.Wcs.Models;

/// <summary>
/// WCS申请。One pending request the WCS wrote into T_IO_REQUEST. WcsService rewrites Parameters
/// when Remark carries an error, then maps the item to AcceptInputCommand and LogInputCommand.
/// </summary>
public class InputModel
{
    /// <summary>
    /// 申请标识
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// 功能，a code of <see cref="WcsFunction"/>
    /// </summary>
    public int Function { get; set; }

    /// <summary>
    /// 仓库编码
    /// </summary>
    public string Warehouse { get; set; }

    /// <summary>
    /// 设备
    /// </summary>
    public string Device { get; set; }

    /// <summary>
    /// 条码
    /// </summary>
    public string Barcode { get; set; }

    /// <summary>
    /// 任务，0 when the request names none
    /// </summary>
    public int Task { get; set; }

    /// <summary>
    /// 参数
    /// </summary>
    public string Parameters { get; set; }

    /// <summary>
    /// 备注，the WCS's error remark ("" or "0" when none)
    /// </summary>
    public string Remark { get; set; }
}

namespace Mirodor.Domain.Wcs.Models;

/// <summary>
/// WCS站台。One station in T_IO_STATION whose full flag changed since the last sync.
/// </summary>
public class StationModel
{
    /// <summary>
    /// 站台标识
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// 仓库编码
    /// </summary>
    public string Warehouse { get; set; }

    /// <summary>
    /// 设备
    /// </summary>
    public string Device { get; set; }

    /// <summary>
    /// 满
    /// </summary>
    public bool Isfull { get; set; }
}

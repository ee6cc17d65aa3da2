namespace Mirodor.Domain.Stock.Models;

/// <summary>
/// 批次（条箱）。One box of a pallet as the upstream system describes it; the names stay lower-case
/// because they are mapped by name from the view model and read by the Task domain.
/// </summary>
public class Batch
{
    /// <summary>序列号</summary>
    public string serialno { get; set; }

    /// <summary>物料代码</summary>
    public string materialCode { get; set; }

    /// <summary>物料名称</summary>
    public string materialName { get; set; }

    /// <summary>条码数量</summary>
    public string unit { get; set; }

    /// <summary>数量</summary>
    public string quantity { get; set; }

    /// <summary>工单编号</summary>
    public string workOrderNo { get; set; }

    /// <summary>生产日期</summary>
    public string productDate { get; set; }

    /// <summary>质量状态</summary>
    public string qualityState { get; set; }

    /// <summary>物料类型</summary>
    public string materialType { get; set; }

    /// <summary>模具号</summary>
    public string mouldNo { get; set; }

    /// <summary>密炼批次</summary>
    public string maturity { get; set; }

    /// <summary>产品批次</summary>
    public string productBatchNo { get; set; }

    /// <summary>SAP批次</summary>
    public string sapBatchNo { get; set; }

    /// <summary>有效期</summary>
    public string expDate { get; set; }
}

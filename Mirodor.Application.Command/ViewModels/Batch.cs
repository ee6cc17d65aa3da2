/*
 * Carries batch data with every value held as a string, including quantity and the dates, so
 * nothing here is parsed or validated. The profile maps it onto the stock domain's Batch model.
 */
namespace Mirodor.Application.Command.ViewModels
{
    public class Batch
    {
        public string serialno { get; set; }
        public string materialCode { get; set; } //物料代码
        public string materialName { get; set; } //物料名称
        public string unit { get; set; } //条码数量
        public string quantity { get; set; } //数量
        public string workOrderNo { get; set; } //工单编号
        public string productDate { get; set; } //生产日期
        public string qualityState { get; set; } //质量状态
        public string materialType { get; set; } //物料类型
        public string mouldNo { get; set; } //模具号
        public string maturity { get; set; } //密炼批次
        public string productBatchNo { get; set; } //产品批次
        public string sapBatchNo { get; set; } //SAP批次
        public string expDate { get; set; }
    }
}

namespace Mirodor.Domain.Stock.Commands
{
    /// <summary>
    /// 设置条箱(物料)冻结：按筛选条件冻结或解冻库存，输出涉及的条码数
    /// </summary>
    public class PreSetQcStatusCommand : CommandValidator<PreSetQcStatusCommand>, ICommand
    {
        /// <summary>
        /// 可用：false 冻结，true 解冻
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public int Operator { get; set; }

        /// <summary>
        /// 物料
        /// </summary>
        public int? GoodsCode { get; set; }

        /// <summary>
        /// 批次
        /// </summary>
        public string Batch { get; set; }

        /// <summary>
        /// 生产日期从
        /// </summary>
        public DateTime? ManufacturingDateFrom { get; set; }

        /// <summary>
        /// 生产日期到
        /// </summary>
        public DateTime? ManufacturingDateTo { get; set; }

        /// <summary>
        /// 入库时间从
        /// </summary>
        public DateTime? InboundTimeFrom { get; set; }

        /// <summary>
        /// 入库时间到
        /// </summary>
        public DateTime? InboundTimeTo { get; set; }

        /// <summary>
        /// 托盘条码
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string Supplier { get; set; }

        /// <summary>
        /// 托盘条码集合
        /// </summary>
        public string[] BarcodeList { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Without any filter every line of the warehouse would change, so one filter is required.
            RuleFor(r => r.GoodsCode, "筛选条件")
                .Must((r, _) => r.GoodsCode != null || !string.IsNullOrEmpty(r.Batch) || r.ManufacturingDateFrom != null || r.ManufacturingDateTo != null
                    || r.InboundTimeFrom != null || r.InboundTimeTo != null || !string.IsNullOrEmpty(r.Barcode) || !string.IsNullOrEmpty(r.Supplier)
                    || r.BarcodeList?.Length > 0)
                .WithMessage("至少需要一个筛选条件");
        }

        /// <summary>
        /// 条码数
        /// </summary>
        [Output]
        public int BarcodeCount { get; private set; }
    }
}

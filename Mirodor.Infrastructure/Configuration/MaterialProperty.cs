namespace Mirodor.Infrastructure.Configuration
{
    /// <summary>
    /// 物料属性：物料、库存明细与单据明细共有的属性。Each one is stored beside the line in the
    /// column named in its summary (T_STORAGE_LIST, T_RECORD_LIST, T_PLAN_LIST), where the stock,
    /// record and order lists read it.
    /// </summary>
    [Serializable]
    public class MaterialProperty
    {
        /// <summary>批次（GOODS_BATCH_NO）</summary>
        public string Batch { get; set; }

        /// <summary>质检状态 ok / na / ng（GOODS_QC_STATE）</summary>
        public string QualityState { get; set; }

        /// <summary>单据号，即 SFC（GOODS_BILL_NO）</summary>
        public string Bill { get; set; }

        /// <summary>送检人（POST_USER）</summary>
        public string Postuser { get; set; }

        /// <summary>供应商（GOODS_SUPPLIER）</summary>
        public string Supplier { get; set; }

        /// <summary>工单号（WORKORDER_NO）</summary>
        public string WorkorderNo { get; set; }

        /// <summary>生产日期（GOODS_MFG）</summary>
        public DateTime? ManufacturingDate { get; set; }
    }
}

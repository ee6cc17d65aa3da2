/*
 * Row shape of V_STORAGE_LIST: one goods line on a pallet. It carries quantity, batch, quality and
 * age status, dates and the availability flag, along with the pallet barcode and spec, the cell,
 * laneway, area and warehouse, and the goods code, name and class. GOODS_STATUS and AGE_STATUS
 * repeat GOODS_QC_STATE and GOODS_AGE_STATUS under other names.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 库存明细及其托盘、位置、物料（视图 V_STORAGE_LIST）
    /// </summary>
    public class V_STORAGE_LIST
    {
        public int STORAGE_LIST_ID { get; set; }

        /// <summary>
        /// Rows with the same STORAGE_ID belong to one pallet in T_STORAGE_MAIN and V_STORAGE.
        /// </summary>
        public int STORAGE_ID { get; set; }

        public int GOODS_ID { get; set; }

        public decimal QTY { get; set; }

        /// <summary>批次</summary>
        public string GOODS_BATCH_NO { get; set; }

        /// <summary>质检状态：ok / na / ng</summary>
        public string GOODS_QC_STATE { get; set; }

        /// <summary>单据号</summary>
        public string GOODS_BILL_NO { get; set; }

        public string GOODS_SUPPLIER { get; set; }

        public string WORKORDER_NO { get; set; }

        /// <summary>生产日期</summary>
        public DateTime? GOODS_MFG { get; set; }

        /// <summary>送检人</summary>
        public string POST_USER { get; set; }

        /// <summary>物料库龄状态（字典 goodsAgeStatus）</summary>
        public string GOODS_AGE_STATUS { get; set; }

        /// <summary>
        /// A nullable timestamp; OVERDUE_TIME further down is a day count, not a time.
        /// </summary>
        public DateTime? INBOUND_TIME { get; set; }

        public DateTime? INVENTORY_TIME { get; set; }

        /// <summary>超期天数</summary>
        public int? OVERDUE_TIME { get; set; }

        /// <summary>可用（冻结为 false）</summary>
        public bool? STORAGE_LIST_FLAG { get; set; }

        public string STORAGE_LIST_REMARK { get; set; }

        public int? STORAGE_LIST_ORDER { get; set; }

        /// <summary>同 GOODS_QC_STATE</summary>
        public string GOODS_STATUS { get; set; }

        /// <summary>同 GOODS_AGE_STATUS</summary>
        public string AGE_STATUS { get; set; }

        public string STOCK_BARCODE { get; set; }

        public int? STOCK_SPEC { get; set; }

        public int? CELL_ID { get; set; }

        public string CELL_NAME { get; set; }

        public string CELL_CODE { get; set; }

        public int? CELL_LANEWAY { get; set; }

        public int AREA_ID { get; set; }

        public int WAREHOUSE_ID { get; set; }

        public string GOODS_CODE { get; set; }

        public string GOODS_NAME { get; set; }

        public int? CLASS_ID { get; set; }

        /// <summary>
        /// A string, unlike the integer ids around it.
        /// </summary>
        public string TYPE_ID { get; set; }
    }
}

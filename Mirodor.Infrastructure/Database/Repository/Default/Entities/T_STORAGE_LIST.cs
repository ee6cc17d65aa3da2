/*
 * Holds one T_STORAGE_LIST row. These are the goods attributes that T_PLAN_LIST and T_RECORD_LIST
 * also carry, plus storage-only fields for age, inbound and inventory times, overdue days,
 * availability and ordering.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 库存明细（表 T_STORAGE_LIST）
    /// </summary>
    public class T_STORAGE_LIST
    {
        /// <summary>
        /// Non-nullable, so Insert always writes it, as 0 when unset.
        /// </summary>
        public int STORAGE_LIST_ID { get; set; }

        public int? STORAGE_ID { get; set; }

        public int? GOODS_ID { get; set; }

        /// <summary>
        /// Nullable decimal; NULL read from the database stays null here.
        /// </summary>
        public decimal? QTY { get; set; }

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
        /// Nullable, so rows without an inbound time read back as null.
        /// </summary>
        public DateTime? INBOUND_TIME { get; set; }

        public DateTime? INVENTORY_TIME { get; set; }

        /// <summary>超期天数</summary>
        public int? OVERDUE_TIME { get; set; }

        /// <summary>可用（冻结为 false）</summary>
        public bool? STORAGE_LIST_FLAG { get; set; }

        /// <summary>
        /// Free text, omitted from Insert when null.
        /// </summary>
        public string STORAGE_LIST_REMARK { get; set; }

        /// <summary>
        /// Nullable int; any ordering by it must treat null explicitly.
        /// </summary>
        public int? STORAGE_LIST_ORDER { get; set; }
    }
}

/*
 * Holds one T_RECORD_LIST row, with the same goods attributes as T_STORAGE_LIST. The shared
 * property names let a projection copy them member by member.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 库存记录明细（表 T_RECORD_LIST）
    /// </summary>
    public class T_RECORD_LIST
    {
        /// <summary>
        /// Non-nullable, so Insert always sends it.
        /// </summary>
        public int RECORD_LIST_ID { get; set; }

        public int? RECORD_ID { get; set; }

        public int? GOODS_ID { get; set; }

        /// <summary>
        /// Nullable decimal; an unset QTY is omitted by Insert, not written as 0.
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

        /// <summary>
        /// Free text, omitted from Insert when null.
        /// </summary>
        public string RECORD_LIST_REMARK { get; set; }
    }
}

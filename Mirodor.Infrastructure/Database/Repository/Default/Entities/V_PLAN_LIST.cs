/*
 * Row shape of V_PLAN_LIST: one plan line with its plan header (code, type, flow, node, status,
 * creator, time) and goods code and name. Besides PLAN_LIST_QUANTITY, the line tracks amounts in
 * work and finished, and carries the batch attributes that storage and record lines also use.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 单据明细及单据、物料（视图 V_PLAN_LIST）
    /// </summary>
    public class V_PLAN_LIST
    {
        public int PLAN_LIST_ID { get; set; }

        public int PLAN_ID { get; set; }

        public int? GOODS_ID { get; set; }

        /// <summary>
        /// All three quantities are decimal?, and C# lifted arithmetic gives null when either side
        /// is null. For example, 10 + null is null, not 10, so treat null explicitly when summing.
        /// </summary>
        public decimal? PLAN_LIST_QUANTITY { get; set; }

        /// <summary>作业中数量</summary>
        public decimal? PLAN_LIST_EXECUTING { get; set; }

        /// <summary>已完成数量</summary>
        public decimal? PLAN_LIST_FINISHED { get; set; }

        /// <summary>
        /// Nullable link to a storage row; a plan line may name no pallet.
        /// </summary>
        public int? STORAGE_ID { get; set; }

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

        /// <summary>单号</summary>
        public string PLAN_CODE { get; set; }

        /// <summary>
        /// PLAN_TYPE, PLAN_FLOW and PLAN_NODE come from the plan header as required ints.
        /// </summary>
        public int PLAN_TYPE { get; set; }

        public int PLAN_FLOW { get; set; }

        public int PLAN_NODE { get; set; }

        public string PLAN_STATUS { get; set; }

        public string PLAN_CREATER { get; set; }

        public DateTime? PLAN_CREATE_TIME { get; set; }

        public string GOODS_CODE { get; set; }

        public string GOODS_NAME { get; set; }
    }
}

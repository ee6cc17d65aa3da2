/*
 * Row shape of V_RECORD_LIST: one row per detail line of a stock record, repeating the record's
 * header fields on each line. Unlike V_RECORD, which keeps only the first line's goods, this gives
 * each line's goods, quantity, batch, quality state, bill number, supplier, work order,
 * manufacture date, sender and class.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 库存记录明细（视图 V_RECORD_LIST）
    /// </summary>
    public class V_RECORD_LIST
    {
        /// <summary>
        /// Header id, so every line of one record shares it; RECORD_LIST_ID below is the line's own
        /// id.
        /// </summary>
        public int RECORD_ID { get; set; }

        /// <summary>事务：Infeed、ApplyOut、PalletOut、Cancel ...</summary>
        public string RECORD_TYPE { get; set; }

        public string STOCK_BARCODE { get; set; }

        public int? START_CELL_ID { get; set; }

        public int? END_CELL_ID { get; set; }

        public int? RECORD_OPERATOR { get; set; }

        public string RECORD_TAG { get; set; }

        public string REQUEST_NO { get; set; }

        public DateTime? BEGIN_TIME { get; set; }

        public DateTime? END_TIME { get; set; }

        public string SlTarget { get; set; }

        public string OrderInfo { get; set; }

        public string START_CELL_NAME { get; set; }

        public int START_AREA_ID { get; set; }

        public string END_CELL_NAME { get; set; }

        public int END_AREA_ID { get; set; }

        /// <summary>yyyy-MM-dd</summary>
        public string BEGIN_DATE { get; set; }

        /// <summary>当周周一 yyyy-MM-dd</summary>
        public string BEGIN_WEEK { get; set; }

        /// <summary>yyyy-MM</summary>
        public string BEGIN_MONTH { get; set; }

        public int RECORD_LIST_ID { get; set; }

        public int GOODS_ID { get; set; }

        /// <summary>
        /// Non-nullable line quantity. Summing QTY over the rows of one RECORD_ID totals that
        /// record; for example, lines of 3 and 5 give 8.
        /// </summary>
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

        public string GOODS_CODE { get; set; }

        public string GOODS_NAME { get; set; }

        public int? CLASS_ID { get; set; }
    }
}

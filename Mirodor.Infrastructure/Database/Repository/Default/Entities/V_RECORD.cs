/*
 * Row shape of V_RECORD: one stock transaction with its barcode, start and end cells and areas,
 * operator, tag and times, but only the first detail line's goods. BEGIN_DATE, BEGIN_WEEK and
 * BEGIN_MONTH are BEGIN_TIME preformatted as text, so GroupBy on a string column yields daily,
 * weekly or monthly buckets. A record begun on a Wednesday carries that week's Monday in
 * BEGIN_WEEK.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 库存记录，物料取首条明细（视图 V_RECORD）
    /// </summary>
    public class V_RECORD
    {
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

        /// <summary>
        /// GOODS_ID and GOODS_NAME come from the first detail line only; V_RECORD_LIST returns
        /// every line.
        /// </summary>
        public int? GOODS_ID { get; set; }

        public string GOODS_NAME { get; set; }
    }
}

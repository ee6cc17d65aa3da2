/*
 * Holds one T_RECORD_MAIN row. RECORD_TYPE is a string naming the transaction. START_CELL_ID and
 * END_CELL_ID are nullable, so a record can lack either end.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 库存记录（每托盘每次移动一条）（表 T_RECORD_MAIN）
    /// </summary>
    public class T_RECORD_MAIN
    {
        /// <summary>
        /// Non-nullable int, so Insert always includes it.
        /// </summary>
        public int RECORD_ID { get; set; }

        /// <summary>事务：Infeed、ApplyOut、PalletOut、Cancel ...</summary>
        public string RECORD_TYPE { get; set; }

        public string STOCK_BARCODE { get; set; }

        public int? START_CELL_ID { get; set; }

        public int? END_CELL_ID { get; set; }

        public int? RECORD_OPERATOR { get; set; }

        public string RECORD_TAG { get; set; }

        /// <summary>标签 slTarget</summary>
        public string SL_TARGET { get; set; }

        /// <summary>标签 orderInfo</summary>
        public string ORDER_INFO { get; set; }

        public string REQUEST_NO { get; set; }

        /// <summary>
        /// BEGIN_TIME and END_TIME are nullable, so an open record can have no END_TIME.
        /// </summary>
        public DateTime? BEGIN_TIME { get; set; }

        public DateTime? END_TIME { get; set; }
    }
}

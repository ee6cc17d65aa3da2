/*
 * Holds one pallet row of T_STORAGE_MAIN. Schema<T> uses the class name as the table name and
 * property names as column names in UPDATE, so renaming either changes the SQL.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 库存托盘（表 T_STORAGE_MAIN）
    /// </summary>
    public class T_STORAGE_MAIN
    {
        public int STORAGE_ID { get; set; }

        /// <summary>
        /// Pallet barcode; V_STORAGE and V_STORAGE_LIST expose the same column next to the cell
        /// fields.
        /// </summary>
        public string STOCK_BARCODE { get; set; }

        /// <summary>所在储位或站台</summary>
        public int? CELL_ID { get; set; }

        /// <summary>托盘规格</summary>
        public int? STOCK_SPEC { get; set; }

        /// <summary>满托</summary>
        public bool? STORAGE_FULL { get; set; }

        /// <summary>申请入库的区域</summary>
        public int? APPLYIN_AREA { get; set; }

        public string REQUEST_NO { get; set; }
        /// <summary>标签（申请入库时的 JSON，如 bypass 目标）</summary>
        public string STORAGE_TAG { get; set; }

        public string STORAGE_REMARK { get; set; }

        public DateTime? CREATE_TIME { get; set; }
    }
}

/*
 * Row shape of V_STORAGE: the pallet fields of T_STORAGE_MAIN except STORAGE_TAG, together with
 * the name, code, laneway, area and warehouse of the cell the pallet sits in.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 库存托盘及其位置（视图 V_STORAGE）
    /// </summary>
    public class V_STORAGE
    {
        public int STORAGE_ID { get; set; }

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

        public string STORAGE_REMARK { get; set; }

        public DateTime? CREATE_TIME { get; set; }

        public string CELL_NAME { get; set; }

        public string CELL_CODE { get; set; }

        public int? CELL_LANEWAY { get; set; }

        /// <summary>
        /// AREA_ID and WAREHOUSE_ID are plain ints although CELL_ID is int?.
        /// </summary>
        public int AREA_ID { get; set; }

        public int WAREHOUSE_ID { get; set; }
    }
}

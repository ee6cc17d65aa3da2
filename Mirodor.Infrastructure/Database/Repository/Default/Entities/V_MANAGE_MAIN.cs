/*
 * Row shape of V_MANAGE_MAIN: one task with its pallet, and its start and end cells resolved to
 * names, codes and areas, plus goods code and name. MANAGE_TYPE and MANAGE_STATUS hold enum names
 * as text, so filters compare strings rather than numbers.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 任务及其起止位置（视图 V_MANAGE_MAIN）
    /// </summary>
    public class V_MANAGE_MAIN
    {
        public int MANAGE_ID { get; set; }

        /// <summary>TaskType 的名称</summary>
        public string MANAGE_TYPE { get; set; }

        /// <summary>TaskState 的名称</summary>
        public string MANAGE_STATUS { get; set; }

        public int? WAREHOUSE_ID { get; set; }

        public string STOCK_BARCODE { get; set; }

        /// <summary>起点：储位或站台的 CELL_ID</summary>
        public int? START_CELL_ID { get; set; }

        /// <summary>终点：储位或站台的 CELL_ID</summary>
        public int? END_CELL_ID { get; set; }

        /// <summary>中转位，0 为无</summary>
        public int? TRANSIT_PLACE { get; set; }

        public int? MANAGE_SPEC { get; set; }

        public int? MANAGE_PRIORITY { get; set; }

        /// <summary>前序任务</summary>
        public int? MANAGE_PREVIOUS { get; set; }

        public int? MANAGE_OPERATOR { get; set; }

        public bool? MANAGE_MANUAL { get; set; }

        /// <summary>JSON 或 @Avert</summary>
        public string MANAGE_TAG { get; set; }

        /// <summary>状态说明</summary>
        public string MANAGE_REMARK { get; set; }

        /// <summary>
        /// A REQUEST_NO column also appears on T_STORAGE_MAIN and on both record views.
        /// </summary>
        public string REQUEST_NO { get; set; }

        public int? GOODS_ID { get; set; }

        /// <summary>
        /// Quality state carried with the task; the plan and storage views use ok / na / ng for the
        /// same column name.
        /// </summary>
        public string GOODS_QC_STATE { get; set; }

        public string MANAGE_PARAMETERS { get; set; }

        /// <summary>创建时间</summary>
        public DateTime? BEGIN_TIME { get; set; }

        public string START_CELL_NAME { get; set; }

        public string START_CELL_CODE { get; set; }

        /// <summary>
        /// START_AREA_ID and END_AREA_ID are plain ints, while START_CELL_ID and END_CELL_ID are
        /// int?.
        /// </summary>
        public int START_AREA_ID { get; set; }

        public string END_CELL_NAME { get; set; }

        public string END_CELL_CODE { get; set; }

        public int END_AREA_ID { get; set; }

        public string GOODS_CODE { get; set; }

        public string GOODS_NAME { get; set; }
    }
}

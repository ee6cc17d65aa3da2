/*
 * Row class for T_WH_WAREHOUSE. Its WAREHOUSE_ID is the value carried in the WAREHOUSE_ID columns
 * of areas, cells and the storage views.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 库房（表 T_WH_WAREHOUSE）
    /// </summary>
    public class T_WH_WAREHOUSE
    {
        public int WAREHOUSE_ID { get; set; }

        /// <summary>库房代码：与条码前三位比较</summary>
        public string WAREHOUSE_CODE { get; set; }

        public string WAREHOUSE_NAME { get; set; }

        /// <summary>启用</summary>
        public bool? WAREHOUSE_FLAG { get; set; }

        public string WAREHOUSE_REMARK { get; set; }
    }
}

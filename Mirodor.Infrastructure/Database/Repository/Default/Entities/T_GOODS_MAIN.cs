/*
 * Holds one T_GOODS_MAIN row. CLASS_ID and GOODS_CODE carry the meanings noted on them, which
 * callers rely on to tell materials from pallets.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 物料（表 T_GOODS_MAIN）
    /// </summary>
    public class T_GOODS_MAIN
    {
        /// <summary>
        /// A non-nullable int, so DefaultDb.Insert always includes it.
        /// </summary>
        public int GOODS_ID { get; set; }

        /// <summary>品类：2、3 原材料，5、6、9 托盘</summary>
        public int? CLASS_ID { get; set; }

        /// <summary>分组</summary>
        public string TYPE_ID { get; set; }

        /// <summary>空托盘物料的代码即托盘类型</summary>
        public string GOODS_CODE { get; set; }

        public string GOODS_NAME { get; set; }

        public string GOODS_UNIT { get; set; }

        /// <summary>启用</summary>
        public bool? GOODS_FLAG { get; set; }
    }
}

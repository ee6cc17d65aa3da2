/*
 * Holds one T_GOODS_CLASS row. CLASS_ID is a non-nullable int, so an entity built without it
 * carries 0 into an Insert.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 物料品类（表 T_GOODS_CLASS）
    /// </summary>
    public class T_GOODS_CLASS
    {
        public int CLASS_ID { get; set; }

        /// <summary>上级品类，0 为根</summary>
        public int? CLASS_PARENT_ID { get; set; }

        public string CLASS_CODE { get; set; }

        public string CLASS_NAME { get; set; }

        public int? CLASS_ORDER { get; set; }

        /// <summary>启用</summary>
        public bool? CLASS_FLAG { get; set; }
    }
}

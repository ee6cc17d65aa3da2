/*
 * Holds one T_GOODS_SAFETY_LIST row; all three ints are non-nullable, so Insert always sends all
 * three.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 安全库存适用的库房（表 T_GOODS_SAFETY_LIST）
    /// </summary>
    public class T_GOODS_SAFETY_LIST
    {
        public int SAFETY_LIST_ID { get; set; }

        public int SAFETY_ID { get; set; }

        public int WAREHOUSE_ID { get; set; }
    }
}

/*
 * Holds one T_GOODS_SAFETY row; the limits are nullable decimals, so either can be absent.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 安全库存（表 T_GOODS_SAFETY）
    /// </summary>
    public class T_GOODS_SAFETY
    {
        public int SAFETY_ID { get; set; }

        public int? GOODS_ID { get; set; }

        public decimal? LOWER_LIMIT { get; set; }

        public decimal? UPPER_LIMIT { get; set; }
    }
}

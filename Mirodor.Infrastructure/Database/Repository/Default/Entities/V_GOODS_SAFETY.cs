/*
 * Row shape of V_GOODS_SAFETY: one safety-stock setting with goods code, name and flag. Both
 * limits are decimal?, so an unset bound reads as null, not 0.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 安全库存设置（视图 V_GOODS_SAFETY）
    /// </summary>
    public class V_GOODS_SAFETY
    {
        public int SAFETY_ID { get; set; }

        public int GOODS_ID { get; set; }

        public int? CLASS_ID { get; set; }

        public string GOODS_CODE { get; set; }

        public string GOODS_NAME { get; set; }

        public bool? GOODS_FLAG { get; set; }

        public decimal? LOWER_LIMIT { get; set; }

        public decimal? UPPER_LIMIT { get; set; }
    }
}

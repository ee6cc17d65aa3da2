/*
 * Dictionary header row. Its entries live in T_SYS_ITEM_LIST and point back here through ITEM_ID.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 字典（表 T_SYS_ITEM）
    /// </summary>
    public class T_SYS_ITEM
    {
        public int ITEM_ID { get; set; }

        /// <summary>如 goodsAgeStatus</summary>
        public string ITEM_CODE { get; set; }

        public string ITEM_NAME { get; set; }
    }
}

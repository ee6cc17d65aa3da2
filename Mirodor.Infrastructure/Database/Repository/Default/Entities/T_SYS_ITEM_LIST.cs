/*
 * One dictionary entry. ITEM_ID refers to its T_SYS_ITEM header, and ITEM_LIST_ORDER is a nullable
 * sort position.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 字典项（表 T_SYS_ITEM_LIST）
    /// </summary>
    public class T_SYS_ITEM_LIST
    {
        public int ITEM_LIST_ID { get; set; }

        public int? ITEM_ID { get; set; }

        public string ITEM_LIST_CODE { get; set; }

        public string ITEM_LIST_NAME { get; set; }

        public string ITEM_LIST_REMARK { get; set; }

        public int? ITEM_LIST_ORDER { get; set; }
    }
}

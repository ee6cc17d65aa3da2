/*
 * Holds one T_PATH_STATUS row. TV_ID is a non-nullable int and is always written by Insert.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 产线工序记录（表 T_PATH_STATUS）
    /// </summary>
    public class T_PATH_STATUS
    {
        public int PATH_STATUS_ID { get; set; }

        public int TV_ID { get; set; }

        public string OPERATE_CODE { get; set; }

        public DateTime? OPERATE_TIME { get; set; }
    }
}

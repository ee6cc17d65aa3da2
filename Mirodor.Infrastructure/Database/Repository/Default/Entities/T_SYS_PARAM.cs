/*
 * Code/value setting row. PARAM_VALUE is stored as a string, so callers convert it to the type
 * they need.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 系统参数（表 T_SYS_PARAM）
    /// </summary>
    public class T_SYS_PARAM
    {
        public int PARAM_ID { get; set; }

        public string PARAM_CODE { get; set; }

        public string PARAM_NAME { get; set; }

        public string PARAM_VALUE { get; set; }

        public string PARAM_REMARK { get; set; }
    }
}

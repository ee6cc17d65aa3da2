/*
 * Holds one T_PLAN_TYPE row. TYPE_NO and TYPE_MENU are JSON text kept as strings.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 单据类型（表 T_PLAN_TYPE）
    /// </summary>
    public class T_PLAN_TYPE
    {
        public int TYPE_ID { get; set; }

        public string TYPE_CODE { get; set; }

        public string TYPE_NAME { get; set; }

        /// <summary>单号规则（JSON 数组）</summary>
        public string TYPE_NO { get; set; }

        /// <summary>菜单（JSON 对象）</summary>
        public string TYPE_MENU { get; set; }

        /// <summary>启用</summary>
        public bool? TYPE_FLAG { get; set; }
    }
}

/*
 * Holds one T_PLAN_FLOW_NODE row. NODE_DETAIL and NODE_DESIGN are JSON text stored as strings.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 流程节点（表 T_PLAN_FLOW_NODE）
    /// </summary>
    public class T_PLAN_FLOW_NODE
    {
        public int NODE_ID { get; set; }

        public int FLOW_ID { get; set; }

        public string NODE_NAME { get; set; }

        public string NODE_TYPE { get; set; }

        public string NODE_ENTER { get; set; }

        /// <summary>
        /// Nullable int with no codes defined in this type.
        /// </summary>
        public int? NODE_ALIVE { get; set; }

        /// <summary>各单据类型的动作：JSON {"类型":[["edit","goto"]]}</summary>
        public string NODE_DETAIL { get; set; }

        /// <summary>设计位置（JSON）</summary>
        public string NODE_DESIGN { get; set; }
    }
}

/*
 * Holds one T_PLAN_FLOW_PATH row. PATH_SOURCE and PATH_TARGET are nullable ints, and the anchors
 * are JSON text.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 流程连线（表 T_PLAN_FLOW_PATH）
    /// </summary>
    public class T_PLAN_FLOW_PATH
    {
        public int PATH_ID { get; set; }

        public int FLOW_ID { get; set; }

        public int? PATH_SOURCE { get; set; }

        public int? PATH_TARGET { get; set; }

        /// <summary>JSON 数组</summary>
        public string PATH_ANCHORS { get; set; }

        public string PATH_LABEL { get; set; }
    }
}

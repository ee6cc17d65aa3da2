/*
 * Holds one T_PLAN_MAIN row. PLAN_TYPE, PLAN_FLOW and PLAN_NODE are non-nullable ints, so each
 * Insert sends them.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 单据（表 T_PLAN_MAIN）
    /// </summary>
    public class T_PLAN_MAIN
    {
        public int PLAN_ID { get; set; }

        /// <summary>单号</summary>
        public string PLAN_CODE { get; set; }

        /// <summary>
        /// Non-nullable; 0 is written if never assigned.
        /// </summary>
        public int PLAN_TYPE { get; set; }

        public int PLAN_FLOW { get; set; }

        public int PLAN_NODE { get; set; }

        public string PLAN_STATUS { get; set; }

        public string PLAN_CREATER { get; set; }

        public DateTime? PLAN_CREATE_TIME { get; set; }
    }
}

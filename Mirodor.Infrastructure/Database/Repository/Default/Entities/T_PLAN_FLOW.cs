/*
 * Holds one T_PLAN_FLOW row with name and an optional enabled flag.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 流程（表 T_PLAN_FLOW）
    /// </summary>
    public class T_PLAN_FLOW
    {
        public int FLOW_ID { get; set; }

        public string FLOW_NAME { get; set; }

        /// <summary>启用</summary>
        public bool? FLOW_FLAG { get; set; }
    }
}

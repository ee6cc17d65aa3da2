namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 工位（表 T_PROCESS_LIST）
    /// </summary>
    public class T_PROCESS_LIST
    {
        public int PROCESS_ID { get; set; }

        public string PROCESS_NAME { get; set; }

        /// <summary>1 运行 / 0 休息</summary>
        public string STATUS { get; set; }
    }
}

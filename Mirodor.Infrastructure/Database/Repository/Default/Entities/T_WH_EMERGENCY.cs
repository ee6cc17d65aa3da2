namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 站台急停（表 T_WH_EMERGENCY）
    /// </summary>
    public class T_WH_EMERGENCY
    {
        public int EMERGENCY_ID { get; set; }

        /// <summary>站台代号（设备号）</summary>
        public string STATION_CODE { get; set; }

        public string STATION_NAME { get; set; }

        /// <summary>1 单号任务 / 2 单行多号任务 / 3 多行 / 4 单行</summary>
        public string STATION_MODEL { get; set; }

        /// <summary>1 急停 / 0 正常</summary>
        public string STATION_STATUS { get; set; }

        /// <summary>in / out</summary>
        public string STATION_INOUT { get; set; }

        public DateTime? UPDATE_TIME { get; set; }
    }
}

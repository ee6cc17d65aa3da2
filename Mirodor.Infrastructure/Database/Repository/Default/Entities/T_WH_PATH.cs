namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 路径：Infeed 站台→巷道，Outfeed 巷道→站台，Bypass 站台→站台，PassMove 接驳→总站（表 T_WH_PATH）
    /// </summary>
    public class T_WH_PATH
    {
        public int PATH_ID { get; set; }

        public int? WAREHOUSE_ID { get; set; }

        /// <summary>Infeed / Outfeed / Bypass / PassMove</summary>
        public string PATH_TYPE { get; set; }

        /// <summary>起点站台 CELL_ID；起点为巷道时为空</summary>
        public int? START_ID { get; set; }

        /// <summary>终点站台 CELL_ID；终点为巷道时为空</summary>
        public int? END_ID { get; set; }

        /// <summary>巷道（Infeed/Outfeed）</summary>
        public int? CELL_LANEWAY { get; set; }

        /// <summary>优先顺序，小者优先</summary>
        public int? PATH_ORDER { get; set; }

        /// <summary>Enabled / Disabled（设备故障）</summary>
        public string PATH_STATUS { get; set; }
    }
}

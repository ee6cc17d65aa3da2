namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 库区（表 T_WH_AREA）
    /// </summary>
    public class T_WH_AREA
    {
        /// <summary>区域编码，如 110000</summary>
        public int AREA_ID { get; set; }

        public int WAREHOUSE_ID { get; set; }

        /// <summary>区域代号，如 L6-2（GetCacheByCode）</summary>
        public string AREA_CODE { get; set; }

        public string AREA_NAME { get; set; }

        /// <summary>ASRS 立体库 / Station 输送区 / Flat 平面库</summary>
        public string AREA_TYPE { get; set; }

        /// <summary>启用</summary>
        public bool? AREA_FLAG { get; set; }

        public string AREA_REMARK { get; set; }
    }
}

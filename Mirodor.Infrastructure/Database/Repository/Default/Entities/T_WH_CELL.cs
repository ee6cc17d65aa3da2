namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 货位与站台：CELL_TYPE 为 Cell（储位）、Station（站台）或 Cache（区域缓存，CELL_ID = AREA_ID）（表 T_WH_CELL）
    /// </summary>
    public class T_WH_CELL
    {
        /// <summary>站台的标识即设备号，如 12123</summary>
        public int CELL_ID { get; set; }

        public int WAREHOUSE_ID { get; set; }

        public int AREA_ID { get; set; }

        /// <summary>Cell / Station / Cache</summary>
        public string CELL_TYPE { get; set; }

        public string CELL_NAME { get; set; }

        /// <summary>设备号（WCS 地址）</summary>
        public string CELL_CODE { get; set; }

        /// <summary>巷道</summary>
        public int? CELL_LANEWAY { get; set; }

        /// <summary>排：同排同列同层的两个储位构成双深位</summary>
        public int? CELL_ROW { get; set; }

        /// <summary>列</summary>
        public int? CELL_COLUMN { get; set; }

        /// <summary>层</summary>
        public int? CELL_TIER { get; set; }

        /// <summary>深：1 近（挡住同位置的 2），2 远</summary>
        public int? CELL_DEEP { get; set; }

        /// <summary>规格</summary>
        public int? CELL_SPEC { get; set; }

        /// <summary>可用托盘类型，逗号分隔；空表示不限</summary>
        public string CELL_PALLET { get; set; }

        /// <summary>站台分组：Trans 表示按储位规则找实际站台</summary>
        public string CELL_GROUP { get; set; }

        /// <summary>允许入</summary>
        public bool? CELL_IN { get; set; }

        /// <summary>允许出</summary>
        public bool? CELL_OUT { get; set; }

        /// <summary>启用</summary>
        public bool? CELL_FLAG { get; set; }

        /// <summary>Enabled / Selected / Disabled（CellState）</summary>
        public string RUN_STATUS { get; set; }

        /// <summary>Empty / Full</summary>
        public string CELL_STATUS { get; set; }

        /// <summary>0 未锁 / 1 锁定</summary>
        public string LOCK_STATUS { get; set; }

        /// <summary>禁用标记</summary>
        public string CELL_TAG { get; set; }
    }
}

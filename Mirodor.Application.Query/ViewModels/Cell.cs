/*
 * Result shape of GetCellList in the warehouse service, mapped from T_WH_CELL rows. The location
 * fields and the in/out flags are nullable, so a missing value stays null rather than becoming
 * zero or false.
 */
namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Cell
    {
        public int Id { get; set; }

        public int Warehouse { get; set; }

        public int Area { get; set; }

        public string Type { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Laneway is a nullable int here, while the cell query takes laneway as text and parses it
        /// before comparing.
        /// </summary>
        public int? Laneway { get; set; }

        public int? Row { get; set; }

        public int? Column { get; set; }

        public int? Tier { get; set; }

        public int? Deep { get; set; }

        /// <summary>
        /// 允许入库
        /// </summary>
        public bool? In { get; set; }

        /// <summary>
        /// 允许出库
        /// </summary>
        public bool? Out { get; set; }

        /// <summary>
        /// 运行状态：Enabled、Selected、Disabled
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// 存储状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 锁定状态
        /// </summary>
        public string Lock { get; set; }

        public string Tag { get; set; }
    }
}

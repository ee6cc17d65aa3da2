/*
 * Row shape of V_IO_CONTROL, one WCS instruction. It carries its task link, warehouse, direction,
 * function, priority, start and end device codes, pallet barcode, status, remark and begin/end
 * times.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// WCS指令（视图 V_IO_CONTROL，建于 WCS 控制指令表之上，见 db/schema.sql 的 WCS 部分）
    /// </summary>
    public class V_IO_CONTROL
    {
        public int CONTROL_ID { get; set; }

        /// <summary>
        /// Nullable link to a task in V_MANAGE_MAIN; an instruction may carry none.
        /// </summary>
        public int? MANAGE_ID { get; set; }

        public string CONTROL_WAREHOUSE { get; set; }

        public string CONTROL_DIRECTION { get; set; }

        public int CONTROL_FUNCTION { get; set; }

        public int? CONTROL_PRIORITY { get; set; }

        /// <summary>设备：起点或终点设备号，查询按包含匹配</summary>
        public string CONTROL_DEVICE { get; set; }

        public string START_DEVICE_CODE { get; set; }

        public string END_DEVICE_CODE { get; set; }

        public string STOCK_BARCODE { get; set; }

        public int CONTROL_STATUS { get; set; }

        public string CONTROL_REMARK { get; set; }

        public DateTime? BEGIN_TIME { get; set; }

        public DateTime? END_TIME { get; set; }
    }
}

/*
 * Holds one T_IO_CONTROL row. Every property, the key CONTROL_ID included, is nullable. Insert
 * therefore sends only the assigned fields, and columns missing from a query stay null.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// WCS控制指令：the orders this program sends the WCS; the WCS writes CONTROL_STATUS and
    /// CONTROL_REMARK back.
    /// </summary>
    public class T_IO_CONTROL
    {
        /// <summary>
        /// Nullable, so an Insert can leave it out and read the new value back from Insert's
        /// return.
        /// </summary>
        public int? CONTROL_ID { get; set; }
        public int? MANAGE_ID { get; set; }
        public string CONTROL_WAREHOUSE { get; set; }
        public int? CONTROL_FUNCTION { get; set; }
        public string CONTROL_DIRECTION { get; set; }
        public int? CONTROL_PRIORITY { get; set; }
        public string STOCK_BARCODE { get; set; }
        public string START_DEVICE_CODE { get; set; }
        public string END_DEVICE_CODE { get; set; }
        public string END_WAREHOUSE_CODE { get; set; }
        public int? CONTROL_OPERATOR { get; set; }
        /// <summary>
        /// CONTROL_STATUS and PRE_STATUS are plain nullable ints; this type defines no codes for
        /// them.
        /// </summary>
        public int? CONTROL_STATUS { get; set; }
        public int? PRE_STATUS { get; set; }
        public string CONTROL_REMARK { get; set; }
        public DateTime? BEGIN_TIME { get; set; }
        public DateTime? END_TIME { get; set; }
    }
}

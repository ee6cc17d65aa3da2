/*
 * Holds one T_IO_REQUEST row. All properties are nullable, so an update-style write can set only
 * the fields named in the summary and leave the rest null.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// WCS申请：the requests the WCS writes; this program writes REQUEST_STATUS, REQUEST_PARA02,
    /// ERROR_TEXT and HANDLE_TIME back.
    /// </summary>
    public class T_IO_REQUEST
    {
        public int? REQUEST_ID { get; set; }
        public int? REQUEST_FUNCTION { get; set; }
        public string REQUEST_WAREHOUSE { get; set; }
        public string DEVICE_CODE { get; set; }
        public string STOCK_BARCODE { get; set; }
        public int? MANAGE_ID { get; set; }
        public string REQUEST_PARAMETERS { get; set; }
        public string REQUEST_REMARK { get; set; }
        public DateTime? REQUEST_TIME { get; set; }
        /// <summary>
        /// A nullable int with no codes defined in this type; null means the column was absent or
        /// NULL.
        /// </summary>
        public int? REQUEST_STATUS { get; set; }
        public string REQUEST_PARA02 { get; set; }
        public string ERROR_TEXT { get; set; }
        public DateTime? HANDLE_TIME { get; set; }
    }
}

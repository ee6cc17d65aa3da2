namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// WCS站台：the WCS writes each station's full flag; this program writes SYNC_ISFULL, the flag
    /// it last took over, and SYNC_TIME.
    /// </summary>
    public class T_IO_STATION
    {
        public int? STATION_ID { get; set; }
        public string STATION_WAREHOUSE { get; set; }
        public string DEVICE_CODE { get; set; }
        public bool? STATION_ISFULL { get; set; }
        public bool? SYNC_ISFULL { get; set; }
        public DateTime? UPDATE_TIME { get; set; }
        public DateTime? SYNC_TIME { get; set; }
    }
}

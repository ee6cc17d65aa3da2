/*
 * One board station row. PROD_LINE and MIN_NO are required ints, while TV_STATUS and UPDATE_TIME
 * may be NULL.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 产线看板工位（表 T_TV_BASE）
    /// </summary>
    public class T_TV_BASE
    {
        public int TV_ID { get; set; }

        public int PROD_LINE { get; set; }

        public int MIN_NO { get; set; }

        public string PCBA_RFID { get; set; }

        public int? TV_STATUS { get; set; }

        public DateTime? UPDATE_TIME { get; set; }
    }
}

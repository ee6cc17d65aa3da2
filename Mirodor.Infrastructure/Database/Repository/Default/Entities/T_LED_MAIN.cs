/*
 * Holds one T_LED_MAIN row. LED_STATUS and IS_SEND hold codes as strings, not ints or bools.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// LED 屏（表 T_LED_MAIN）
    /// </summary>
    public class T_LED_MAIN
    {
        /// <summary>
        /// Non-nullable, so Insert always sends it.
        /// </summary>
        public int LED_ID { get; set; }

        public string LED_NAME { get; set; }

        public string LED_IP { get; set; }

        /// <summary>所在站台</summary>
        public string DEVICE_CODE { get; set; }

        /// <summary>1 在网</summary>
        public string LED_STATUS { get; set; }

        /// <summary>0 待发送</summary>
        public string IS_SEND { get; set; }
    }
}

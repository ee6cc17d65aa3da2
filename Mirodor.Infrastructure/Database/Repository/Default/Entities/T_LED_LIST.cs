/*
 * Holds one T_LED_LIST row. LINE_NO is a string, so any ordering of lines by it is textual.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// LED 屏的行（表 T_LED_LIST）
    /// </summary>
    public class T_LED_LIST
    {
        public int LED_LIST_ID { get; set; }

        public int LED_ID { get; set; }

        public string LINE_NO { get; set; }

        public string LINE_TEXT { get; set; }

        public DateTime? UPDATE_TIME { get; set; }
    }
}

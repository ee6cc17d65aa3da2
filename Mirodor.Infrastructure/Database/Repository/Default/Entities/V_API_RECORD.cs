/*
 * Row shape of V_API_RECORD: one logged call with controller, method, input, output and time, plus
 * the caller's name. USER_ID is nullable.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 程序接口调用记录及用户名（视图 V_API_RECORD）
    /// </summary>
    public class V_API_RECORD
    {
        public int ID { get; set; }

        public int? USER_ID { get; set; }

        public string USER_NAME { get; set; }

        public string CONTROLLER_NAME { get; set; }

        public string METHOD { get; set; }

        public string PARAM_IN { get; set; }

        public string PARAM_OUT { get; set; }

        public DateTime? REQUEST_TIME { get; set; }
    }
}

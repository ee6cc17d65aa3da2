/*
 * Base for HTTP clients of outside systems. The constructor reads the base address once. Post
 * serializes parameters to JSON, and Send posts them to address/method and reads success and
 * message from the reply. A T_INTERFACE_RECORD row is then inserted whatever the outcome. Errors
 * during the exchange, including an unset address, are caught and turned into a failed result.
 */
using System.Net.Http;
using System.Text;
using Microsoft.Extensions.Configuration;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mirodor.Infrastructure.Soap
{
    /// <summary>
    /// 外部系统客户端。Posts JSON to the system's base address from settings (Outside:&lt;system&gt;)
    /// and records every call in T_INTERFACE_RECORD, direction "1" (this program calls out). A call
    /// that cannot reach the system comes back as a failed result, never as an exception.
    /// </summary>
    public abstract class OutsideClient
    {
        private readonly IHttpClientFactory _factory;
        private readonly IDefaultDb _database;
        private readonly string _system;
        private readonly string _address;

        protected OutsideClient(IHttpClientFactory factory, IConfiguration configuration, IDefaultDb database, string system)
        {
            _factory = factory;
            _database = database;
            _system = system;
            // Read once into a readonly field. An empty value does not fail here, but on each
            // Send.
            _address = configuration[$"Outside:{system}"];
        }

        /// <summary>
        /// 调用
        /// </summary>
        /// <param name="method">接口（地址的最后一段）</param>
        /// <param name="parameters">入参，按 JSON 发送</param>
        /// <param name="barcode">条码，记录用</param>
        /// <param name="requestNo">申请编号，记录用</param>
        protected Task<OutsideResult> Post(string method, object parameters, string barcode, string requestNo)
        {
            return Send(method, JsonConvert.SerializeObject(parameters), barcode, requestNo);
        }

        /// <summary>
        /// 按已序列化的入参调用
        /// </summary>
        protected async Task<OutsideResult> Send(string method, string paramIn, string barcode, string requestNo)
        {
            var start = DateTime.Now;
            var result = new OutsideResult { ParamIn = paramIn };
            try
            {
                if (string.IsNullOrEmpty(_address)) throw new InvalidOperationException($"外部系统地址Outside:{_system}未配置");
                // The system name doubles as the name of the HttpClient.
                var client = _factory.CreateClient(_system);
                using var response = await client.PostAsync($"{_address.TrimEnd('/')}/{method}", new StringContent(paramIn ?? "", Encoding.UTF8, "application/json"));
                result.ParamOut = await response.Content.ReadAsStringAsync();
                JObject answer = null;
                // A reply that is not a JSON object leaves answer null instead of throwing.
                try { answer = JObject.Parse(result.ParamOut); } catch (JsonException) { }
                // A 2xx status and success:true are both needed, so a 200 reply of
                // {"success":false} counts as a failure.
                result.Success = response.IsSuccessStatusCode && answer?.Value<bool?>("success") == true;
                // Without a message field, the status is used instead, such as "500 Internal
                // Server Error".
                result.Message = answer?.Value<string>("message") ?? $"{(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                // Any exception, a timeout for example, becomes a failed result carrying the
                // exception message.
                result.Success = false;
                result.Message = e.Message;
            }

            // The record is written even on failure. When no reply body was read, PARAM_OUT holds
            // the error message instead.
            await _database.Insert(new T_INTERFACE_RECORD
            {
                DIRECTION = "1",
                METHOD = $"{_system}/{method}",
                BARCODE = barcode,
                START_TIME = start,
                END_TIME = DateTime.Now,
                PARAM_IN = paramIn,
                PARAM_OUT = result.ParamOut ?? result.Message,
                RESULT = result.Success ? "Success" : "Fail",
                CREATE_TIME = DateTime.Now,
                REQUEST_NO = requestNo,
                REQUEST_TIME = start,
            });
            return result;
        }
    }
}

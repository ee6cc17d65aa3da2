/*
 * Sends AGV dispatch requests through OutsideClient, which resolves the base address and records
 * each call.
 */
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Mirodor.Infrastructure.Database;

namespace Mirodor.Infrastructure.Soap.AGV
{
    /// <summary>
    /// AGV 调度系统客户端，地址 Outside:Agv。
    /// </summary>
    public class AgvService : OutsideClient
    {
        public AgvService(IHttpClientFactory factory, IConfiguration configuration, IDefaultDb database)
            : base(factory, configuration, database, "Agv")
        {
        }

        /// <summary>
        /// 派车：把托盘从起点搬运到目标
        /// </summary>
        /// <param name="barcode">托盘条码</param>
        /// <param name="source">起点（站台）</param>
        /// <param name="target">目标（槽道口）</param>
        /// <param name="requestNo">申请编号</param>
        public Task<OutsideResult> Dispatch(string barcode, string source, string target, string requestNo)
        {
            // Posts JSON with the properties barcode, source, target and requestNo to the
            // address's dispatch path. barcode and requestNo also go into the call record.
            return Post("dispatch", new { barcode, source, target, requestNo }, barcode, requestNo);
        }
    }
}

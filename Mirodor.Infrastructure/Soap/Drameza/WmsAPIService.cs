/*
 * Wraps the HiWMS calls. Feedback and RollResult serialize their arguments to JSON and post them
 * through OutsideClient. Resend posts already serialized text again under a method name from an
 * earlier record. The base class records every call.
 */
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Mirodor.Infrastructure.Database;

namespace Mirodor.Infrastructure.Soap.Drameza
{
    /// <summary>
    /// HiWMS（上游仓储系统）客户端，地址 Outside:HiWms。
    /// </summary>
    public class WmsAPIService : OutsideClient
    {
        /// <summary>出入库反馈</summary>
        public const string FeedbackMethod = "feedback";

        /// <summary>滚筒结果</summary>
        public const string RollResultMethod = "rollResult";

        public WmsAPIService(IHttpClientFactory factory, IConfiguration configuration, IDefaultDb database)
            : base(factory, configuration, database, "HiWms")
        {
        }

        /// <summary>
        /// 出入库反馈
        /// </summary>
        /// <param name="transaction">交易类型（任务类型）</param>
        /// <param name="barcode">托盘条码</param>
        /// <param name="requestNo">申请编号</param>
        /// <param name="feedbackStatus">反馈状态："1" 开始，"2" 完成，"3" 取消</param>
        public Task<OutsideResult> Feedback(string transaction, string barcode, string requestNo, string feedbackStatus)
        {
            // In the JSON, feedbackStatus goes out under the name status.
            return Post(FeedbackMethod, new { transaction, barcode, requestNo, status = feedbackStatus }, barcode, requestNo);
        }

        /// <summary>
        /// 滚筒执行结果
        /// </summary>
        public Task<OutsideResult> RollResult(string barcode, string code, string message, int @operator)
        {
            // @operator is sent as the JSON property operator, and no request number is recorded.
            return Post(RollResultMethod, new { barcode, code, message, @operator }, barcode, null);
        }

        /// <summary>
        /// 重发：以记录下的接口和入参再调用一次
        /// </summary>
        public Task<OutsideResult> Resend(string method, string paramIn, string barcode, string requestNo)
        {
            // Send skips serialization, so paramIn goes out unchanged.
            return Send(method, paramIn, barcode, requestNo);
        }
    }
}

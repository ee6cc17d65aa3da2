using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Mirodor.Infrastructure.Database;

namespace Mirodor.Infrastructure.Soap.LED
{
    /// <summary>
    /// LED 屏客户端，地址 Outside:Led。A board that cannot show the text is only recorded: the
    /// task handlers that call it go on.
    /// </summary>
    public class LedService : OutsideClient
    {
        public LedService(IHttpClientFactory factory, IConfiguration configuration, IDefaultDb database)
            : base(factory, configuration, database, "Led")
        {
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="destination">站台（屏）</param>
        /// <param name="line1">第一行</param>
        /// <param name="line2">第二行</param>
        public async Task Invoke(string destination, string line1, string line2)
        {
            await Post("show", new { destination, line1, line2 }, null, null);
        }
    }
}

using Microsoft.Extensions.DependencyInjection;
using Mirodor.Infrastructure.Soap.AGV;
using Mirodor.Infrastructure.Soap.Drameza;
using Mirodor.Infrastructure.Soap.LED;

namespace Mirodor.Infrastructure.Soap.IExtensions
{
    /// <summary>
    /// 外部系统注册
    /// </summary>
    public static class SoapExtensions
    {
        /// <summary>
        /// Registers the HiWMS, AGV and LED clients (scoped, as they record through IDefaultDb)
        /// and the HttpClient factory they use.
        /// </summary>
        public static IServiceCollection AddSoap(this IServiceCollection services)
        {
            services.AddHttpClient();
            services.AddScoped<WmsAPIService>();
            services.AddScoped<AgvService>();
            services.AddScoped<LedService>();
            return services;
        }
    }
}

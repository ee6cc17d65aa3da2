using Microsoft.Extensions.DependencyInjection;

namespace Mirodor.Infrastructure.Configuration.IExtensions
{
    /// <summary>
    /// 配置注册
    /// </summary>
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Registers BarcodeInterpreter and BarcodeValidator as singletons: they hold no state.
        /// </summary>
        public static IServiceCollection AddConfiguration(this IServiceCollection services)
        {
            services.AddSingleton<BarcodeInterpreter>();
            services.AddSingleton<BarcodeValidator>();
            return services;
        }
    }
}

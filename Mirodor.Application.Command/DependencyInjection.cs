/*
 * Registers AutoMapper and the application service interfaces with their implementations, all of
 * it inside the constructor. Constructing an instance with the service collection is itself the
 * registration step. Every service is scoped, so one instance is shared within a scope, such as a
 * single web request.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Mirodor.Application.Command
{
    public sealed class DependencyInjection
    {
        public DependencyInjection(IServiceCollection services)
        {
            // Registers the profile above, along with any other profiles in the same assembly, so
            // that IMapper can be injected into the services below.
            services.AddAutoMapper(typeof(AutoMapper));

            services.AddScoped<Interfaces.IAppService, Implements.AppService>();
            services.AddScoped<Interfaces.IBasicService, Implements.BasicService>();
            services.AddScoped<Interfaces.IIdentityService, Implements.IdentityService>();
            services.AddScoped<Interfaces.IMessageService, Implements.MessageService>();
            services.AddScoped<Interfaces.IMaterialService, Implements.MaterialService>();
            services.AddScoped<Interfaces.IOrderService, Implements.OrderService>();
            services.AddScoped<Interfaces.IStockService, Implements.StockService>();
            services.AddScoped<Interfaces.ITaskService, Implements.TaskService>();
            services.AddScoped<Interfaces.IWcsService, Implements.WcsService>();
            services.AddScoped<Interfaces.IInterfaceService, Implements.InterfaceService>();
        }
    }
}

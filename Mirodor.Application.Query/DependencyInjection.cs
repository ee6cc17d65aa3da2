/*
 * Registers the query-side AutoMapper profiles and binds each query interface to its
 * implementation when the class is constructed over a service collection. Every service is
 * registered as scoped, so one instance serves a whole scope and shares the scoped dependencies it
 * resolves, such as the mapper and the database.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Mirodor.Application.Query
{
    public sealed class DependencyInjection
    {
        public DependencyInjection(IServiceCollection services)
        {
            // AutoMapper scans the assembly that holds the AutoMapper type for profiles. The
            // services below take IMapper in their constructors, so they depend on this
            // registration.
            services.AddAutoMapper(typeof(AutoMapper));

            services.AddScoped<Interfaces.IAppService, Implements.AppService>();
            services.AddScoped<Interfaces.IIdentityService, Implements.IdentityService>();
            services.AddScoped<Interfaces.IMessageService, Implements.MessageService>();
            services.AddScoped<Interfaces.IMaterialService, Implements.MaterialService>();
            services.AddScoped<Interfaces.IOrderService, Implements.OrderService>();
            services.AddScoped<Interfaces.IStockService, Implements.StockService>();
            services.AddScoped<Interfaces.ITaskService, Implements.TaskService>();
            services.AddScoped<Interfaces.IWcsService, Implements.WcsService>();
            services.AddScoped<Interfaces.IWarehouseService, Implements.WarehouseService>();
            services.AddScoped<Interfaces.IRecordService, Implements.RecordService>();
            services.AddScoped<Interfaces.IStatisticsService, Implements.StatisticsService>();
        }
    }
}

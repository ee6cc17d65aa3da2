namespace Mirodor.Domain.Stock;

/// <summary>
/// Registers the domain, its repository and the stock services. Every service is transient,
/// so each resolution gets a new instance.
/// </summary>
public sealed class DependencyInjection
{
    public DependencyInjection(IServiceCollection services)
    {
        Register.AddDomain(services);
        // The repository reads and writes through the scoped IDefaultDb; the outside clients
        // (WmsAPIService, AgvService) come from the infrastructure registration.
        services.AddTransient<Repositories.IStockRepository, Repositories.StockRepository>();
        services.AddTransient<SharedServices.GetBarcode>();
        services.AddTransient<SharedServices.GetCell>();
        services.AddTransient<SharedServices.GetSpec>();
        services.AddTransient<SharedServices.Relocate>();
        services.AddTransient<SharedServices.ChooseStorageCell>();
        services.AddTransient<SharedServices.OutboundForPallet>();
        services.AddTransient<SharedServices.PalletIn>();
        services.AddTransient<SharedServices.AutoOut>();
        services.AddTransient<SharedServices.GetStorageMaterial>();
        services.AddTransient<SharedServices.Record>();
        services.AddTransient<SharedServices.GetStorageLinesNum>();
        services.AddTransient<SharedServices.Reupload>();
        services.AddTransient<SharedServices.SetRollResult>();
        services.AddTransient<SharedServices.SendAGV>();
        services.AddTransient<SharedServices.SendOutToHiWMS>();
    }
}

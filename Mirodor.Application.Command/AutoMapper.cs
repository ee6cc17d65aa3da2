/*
 * Registers AutoMapper maps from the view models onto domain command and model types, and
 * AutoMapper pairs their members by name. Several commands share one source type: Stock feeds
 * seven stock commands and Task feeds seven task commands. A member added to or renamed on such a
 * view model therefore changes every command mapped from it. The nested line, node and path types
 * have their own maps so that collections of them can be converted element by element.
 */
using AutoMapper;

namespace Mirodor.Application.Command
{
    /// <summary>
    /// DependencyInjection passes typeof(AutoMapper) to AddAutoMapper, which scans this type's
    /// assembly for Profile subclasses and picks this one up.
    /// </summary>
    public class AutoMapper : Profile
    {
        public AutoMapper()
        {
            // With this set, a null source collection stays null in the destination instead of
            // becoming an empty collection. Handlers must therefore allow for null Lines, Nodes,
            // Paths and similar members.
            AllowNullCollections = true;

            CreateMap<ViewModels.User,Domain.Identity.Commands.LoginCommand>();
            CreateMap<ViewModels.User,Domain.Identity.Commands.ModifyAvatarCommand>();
            CreateMap<ViewModels.Password,Domain.Identity.Commands.InitializePasswordCommand>();
            CreateMap<ViewModels.Password,Domain.Identity.Commands.ModifyPasswordCommand>();

            CreateMap<ViewModels.Message,Domain.Message.Commands.SendMessageCommand>();

            CreateMap<ViewModels.Role,Domain.Basic.Commands.CreateRoleCommand>();
            CreateMap<ViewModels.Role,Domain.Basic.Commands.ModifyRoleCommand>();
            CreateMap<ViewModels.User,Domain.Basic.Commands.CreateUserCommand>();
            CreateMap<ViewModels.User,Domain.Basic.Commands.ModifyUserCommand>();
            CreateMap<ViewModels.Item, Domain.Basic.Commands.CreateItemCommand>();
            CreateMap<ViewModels.Item, Domain.Basic.Commands.ModifyItemCommand>();

            CreateMap<ViewModels.Material,Domain.Material.Commands.CreateMaterialCommand>();
            CreateMap<ViewModels.Material,Domain.Material.Commands.ModifyMaterialCommand>();
            CreateMap<ViewModels.Category,Domain.Material.Commands.CreateCategoryCommand>();
            CreateMap<ViewModels.Category,Domain.Material.Commands.ModifyCategoryCommand>();
            CreateMap<ViewModels.Safety,Domain.Material.Commands.CreateSafetyCommand>();
            CreateMap<ViewModels.Safety,Domain.Material.Commands.ModifySafetyCommand>();

            CreateMap<ViewModels.Ordtyp,Domain.Order.Commands.CreateTypeCommand>();
            CreateMap<ViewModels.Ordtyp,Domain.Order.Commands.ModifyTypeCommand>();
            CreateMap<ViewModels.Order,Domain.Order.Commands.CreateOrderCommand>();
            CreateMap<ViewModels.Order,Domain.Order.Commands.ModifyOrderCommand>();
            // Each order line is converted to an OrderLine through this map. Without it,
            // AutoMapper cannot convert a collection whose element type changes.
            CreateMap<ViewModels.Order.Line,Domain.Order.Models.OrderLine>();
            CreateMap<ViewModels.Flow,Domain.Order.Commands.CreateFlowCommand>();
            CreateMap<ViewModels.Flow,Domain.Order.Commands.ModifyFlowCommand>();
            // Nodes and paths are mapped separately from Flow so that a flow's Nodes and Paths
            // collections can be converted element by element.
            CreateMap<ViewModels.Flow.Node,Domain.Order.Models.FlowNode>();
            CreateMap<ViewModels.Flow.Path,Domain.Order.Models.FlowPath>();

            CreateMap<ViewModels.Stock,Domain.Stock.Commands.InboundCommand>();
            CreateMap<ViewModels.Stock, Domain.Stock.Commands.OutboundCommand>();
            CreateMap<ViewModels.Stock, Domain.Stock.Commands.UpdateCommand>();
            CreateMap<ViewModels.Stock, Domain.Stock.Commands.CombineCommand>();
            CreateMap<ViewModels.Stock, Domain.Stock.Commands.InventoryCommand>();
            // Stock lines need their own element map so that a stock command's collection of
            // StockLine can be filled.
            CreateMap<ViewModels.Stock.Line, Domain.Stock.Models.StockLine>();
            CreateMap<ViewModels.Task, Domain.Task.Commands.InfeedCommand>();
            CreateMap<ViewModels.Task, Domain.Task.Commands.OutfeedCommand>();
            CreateMap<ViewModels.Task, Domain.Task.Commands.TransferCommand>();
            CreateMap<ViewModels.Task, Domain.Task.Commands.BypassCommand>();
            CreateMap<ViewModels.Stock, Domain.Stock.Commands.ScanInboundCommand>();
            CreateMap<ViewModels.Stock, Domain.Stock.Commands.PalletInCommand>(); 
            CreateMap<ViewModels.Task, Domain.Task.Commands.ApplyOutCommand>();
            CreateMap<ViewModels.Task, Domain.Task.Commands.PalletOutCommand>();
            CreateMap<ViewModels.InterfaceRecord,Domain.Stock.Commands.InterfaceRecordCommand>();
            CreateMap<ViewModels.Task, Domain.Task.Commands.SetPriorityCommand>();
            // The source Batch holds every value as a string. Any destination member of another
            // type depends on AutoMapper's own conversion.
            CreateMap<ViewModels.Batch, Domain.Stock.Models.Batch>();
        }
    }
}

/*
 * Configures AutoMapper conversions between task commands, the stored Models.Task, and the
 * executing and success events raised for those commands. Each command type maps forward into a
 * Models.Task and into its event types. Most command types also map back from Models.Task, so a
 * stored task can be turned back into its command. Most forward maps exclude Original and
 * Destination, so those members must be assigned after mapping. The profile-wide settings at the
 * top apply to every map declared below them.
 */
using AutoMapper;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Events;
using Mirodor.Domain.Task.Models;

namespace Mirodor.Domain.Task;

public class AutoMapper : Profile
{
    public AutoMapper()
    {
        // With this enabled, a null collection member in the source stays null in the destination
        // instead of being replaced by an empty collection.
        AllowNullCollections = true;

        // Members are considered for mapping when their getter is public or internal, so
        // properties whose getter is private or protected are left out.
        ShouldMapProperty = property => property.GetMethod.IsPublic || property.GetMethod.IsAssembly;

        // The lambda returns the Spec value where an int? is expected, so the number comes from
        // the conversion Spec defines to int?. This lets Spec members fill nullable int members of
        // the same name in the maps below.
        CreateMap<Spec, int?>().ConvertUsing(type => type);

        // Original and Destination are ignored here and in the two event maps that follow. After
        // mapping they keep whatever value the new target object starts with, so the caller has to
        // set them itself.
        CreateMap<InfeedCommand, Models.Task>()
            .ForMember(model => model.Original, options => options.Ignore())
            .ForMember(model => model.Destination, options => options.Ignore());

        CreateMap<InfeedCommand, InfeedExecutingEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<InfeedCommand, InfeedSuccessEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<OutfeedCommand, Models.Task>()
            .ForMember(model => model.Original, options => options.Ignore())
            .ForMember(model => model.Destination, options => options.Ignore());

        CreateMap<OutfeedCommand, OutfeedExecutingEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<OutfeedCommand, OutfeedSuccessEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<TransferCommand, Models.Task>()
            .ForMember(model => model.Original, options => options.Ignore())
            .ForMember(model => model.Destination, options => options.Ignore());

        CreateMap<TransferCommand, TransferExecutingEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<TransferCommand, TransferSuccessEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<BypassCommand, Models.Task>()
            .ForMember(model => model.Original, options => options.Ignore())
            .ForMember(model => model.Destination, options => options.Ignore());

        CreateMap<BypassCommand, BypassExecutingEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<BypassCommand, BypassSuccessEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        // The reverse maps ignore nothing, so a task's Original and Destination are copied back
        // into the rebuilt command by name, along with every other matching member.
        CreateMap<Models.Task, InfeedCommand>();

        CreateMap<Models.Task, OutfeedCommand>();

        CreateMap<Models.Task, TransferCommand>();

        CreateMap<Models.Task, BypassCommand>();

        // Created is filled from the task's Timestamp instead of being matched by name, so the
        // event carries the task's time.
        CreateMap<Models.Task, CancelSuccessEvent>()
            .ForMember(@event => @event.Created, options => options.MapFrom(model => model.Timestamp));

        // Same rule as the cancel event: Created comes from the task's Timestamp.
        CreateMap<Models.Task, CompleteSuccessEvent>()
            .ForMember(@event => @event.Created, options => options.MapFrom(model => model.Timestamp));

        //1001 盤出庫
        CreateMap<ApplyOutCommand, Models.Task>()
            .ForMember(model => model.Original, options => options.Ignore())
            .ForMember(model => model.Destination, options => options.Ignore());

        // The numbered command families follow the earlier pattern. Each has a command-to-task map
        // and two event maps, all ignoring Original and Destination, plus a reverse map from the
        // task.
        CreateMap<ApplyOutCommand, ApplyOutExecutingEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<ApplyOutCommand, ApplyOutSuccessEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<Models.Task, ApplyOutCommand>();

        //1002 盤出庫(重托)
        CreateMap<PalletOutCommand, Models.Task>()
            .ForMember(model => model.Original, options => options.Ignore())
            .ForMember(model => model.Destination, options => options.Ignore());

        CreateMap<PalletOutCommand, PalletOutExecutingEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<PalletOutCommand, PalletOutSuccessEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<Models.Task, PalletOutCommand>();

        //1003 直接出库
        CreateMap<DirectOutboundCommand, Models.Task>()
            .ForMember(model => model.Original, options => options.Ignore())
            .ForMember(model => model.Destination, options => options.Ignore());

        CreateMap<DirectOutboundCommand, DirectOutboundExecutingEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<DirectOutboundCommand, DirectOutboundSuccessEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<Models.Task, DirectOutboundCommand>();

        //回失：退料時氦檢測失敗，整盤回收到對應的機台等候室
        CreateMap<BypassMivelorCommand, Models.Task>();

        // Unlike most command-to-task maps, the task map just above ignores nothing, so any
        // matching Original and Destination members are copied straight from this command. These
        // two event maps still leave Original and Destination for the caller.
        CreateMap<BypassMivelorCommand, BypassMivelorExecutingEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<BypassMivelorCommand, BypassMivelorSuccessEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        //空盤強制出庫命令
        CreateMap<BypassEmptyCommand, Models.Task>();

        // As with the command before it, the task map above copies every matching member, while
        // these event maps leave Original and Destination unset.
        CreateMap<BypassEmptyCommand, BypassEmptyExecutingEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        CreateMap<BypassEmptyCommand, BypassEmptySuccessEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());

        // Only two maps are declared for this command: into a task and into its success event.
        // Both leave Original and Destination for the caller to assign.
        CreateMap<InfeedCheckCommand, Models.Task>()
            .ForMember(model => model.Original, options => options.Ignore())
            .ForMember(model => model.Destination, options => options.Ignore());

        CreateMap<InfeedCheckCommand, InfeedCheckSuccessEvent>()
            .ForMember(@event => @event.Original, options => options.Ignore())
            .ForMember(@event => @event.Destination, options => options.Ignore());
    }
}

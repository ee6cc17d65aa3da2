/*
 * Handles order types, flows and orders through the command bus. Create and modify calls map a
 * view model to a command, while delete calls build the command from the id. After Execute, each
 * create returns the command's Id with the first notification as the Failure. Each modify or
 * delete of a type or flow returns true only when no notification is present. DeleteOrder executes
 * its command and returns nothing, so its outcome is not reported to the caller.
 */
using AutoMapper;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain;
using Mirodor.Domain.Order.Commands;
using Task = System.Threading.Tasks.Task;

namespace Mirodor.Application.Command.Implements;

public class OrderService : IOrderService
{
    private readonly ICommandBus _bus;
    private readonly IMapper _mapper;
    private readonly INotification _notifications;

    public OrderService(ICommandBus bus, IMapper mapper, INotification notifications)
    {
        _bus = bus;
        _mapper = mapper;
        _notifications = notifications;
    }

    #region 任务--类型
    public async Task<(int, Failure)> CreateType(Ordtyp type)
    {
        var command = _mapper.Map<CreateTypeCommand>(type);
        await _bus.Execute(command);

        // Id is read from the command after Execute and paired with the first notification, or
        // with null when none was recorded.
        return (command.Id, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<(bool, Failure)> ModifyType(Ordtyp type)
    {
        var command = _mapper.Map<ModifyTypeCommand>(type);
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        // A null first notification means success, and that null, cast, is returned as the
        // failure.
        return (failure == null, (Failure)failure);
    }

    public async Task<(bool, Failure)> DeleteType(int id)
    {
        // Only the id is needed, so the command is built directly rather than mapped.
        var command = new DeleteTypeCommand { Id = id };
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }

    #endregion

    #region 任务--流程
    public async Task<(int, Failure)> CreateFlow(Flow flow)
    {
        var command = _mapper.Map<CreateFlowCommand>(flow);
        await _bus.Execute(command);

        return (command.Id, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<(bool, Failure)> ModifyFlow(Flow flow)
    {
        var command = _mapper.Map<ModifyFlowCommand>(flow);
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }

    public async Task<(bool, Failure)> DeleteFlow(int id)
    {
        var command = new DeleteFlowCommand { Id = id };
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }

    #endregion

    #region 任务--任务

    public async Task<(int, Failure)> CreateOrder(Order order)
    {
        var command = _mapper.Map<CreateOrderCommand>(order);
        await _bus.Execute(command);

        return (command.Id, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<(bool, Failure)> ModifyOrder(Order order)
    {
        var command = _mapper.Map<ModifyOrderCommand>(order);
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }

    public async Task DeleteOrder(int id, bool state)
    {
        // The state flag is passed through unchanged, and no notification is inspected after
        // Execute.
        var command = new DeleteOrderCommand { Id = id, State = state };
        await _bus.Execute(command);
    }

    #endregion
}

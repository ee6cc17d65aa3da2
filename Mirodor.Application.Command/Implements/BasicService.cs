/*
 * Turns role, user and dictionary-item view models into domain commands with the mapper, runs each
 * through the command bus, and reports the outcome from the shared notification collection. Create
 * methods return a number read back from the command after Execute together with the first
 * notification, cast to Failure; modify methods return true only when no notification is present.
 */
using AutoMapper;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain;
using Mirodor.Domain.Basic.Commands;

namespace Mirodor.Application.Command.Implements;

public class BasicService : IBasicService
{
    private readonly ICommandBus _bus;
    private readonly IMapper _mapper;
    private readonly INotification _notifications;

    public BasicService(ICommandBus bus, IMapper mapper, INotification notifications)
    {
        _bus = bus;
        _mapper = mapper;
        _notifications = notifications;
    }

    #region 角色
    public async Task<(int, Failure)> CreateRole(Role role)
    {
        var command = _mapper.Map<CreateRoleCommand>(role);
        await _bus.Execute(command);

        // The id comes from the command object after the bus returns, so it is whatever value the
        // executed command holds. It is paired with the first notification, or null when there is
        // none.
        return (command.Id, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<(bool, Failure)> ModifyRole(Role role)
    {
        var command = _mapper.Map<ModifyRoleCommand>(role);
        await _bus.Execute(command);

        // Success means no notification exists; that same value, cast, is returned as the failure.
        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }
    #endregion

    #region 用户
    public async Task<(int, Failure)> CreateUser(User user)
    {
        var command = _mapper.Map<CreateUserCommand>(user);
        await _bus.Execute(command);

        return (command.Id, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<(bool, Failure)> ModifyUser(User user)
    {
        var command = _mapper.Map<ModifyUserCommand>(user);
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }
    #endregion

    #region 字典
    public async Task<(int, Failure)> CreateItem(Item item)
    {
        var command = _mapper.Map<CreateItemCommand>(item);
        await _bus.Execute(command);

        // Unlike the other create methods, the number returned here is ItemListId, not Id.
        return (command.ItemListId, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<(bool, Failure)> ModifyItem(Item item)
    {
        var command = _mapper.Map<ModifyItemCommand>(item);
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }
    #endregion
}

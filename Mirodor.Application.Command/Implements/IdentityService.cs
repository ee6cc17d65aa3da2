/*
 * Maps login, avatar and password view models to identity commands, executes them on the command
 * bus and reads the result back from the notification collection. Login returns the command's Id
 * after execution, with the first notification as the failure; the other three methods return true
 * only when no notification exists.
 */
using AutoMapper;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain;
using Mirodor.Domain.Identity.Commands;

namespace Mirodor.Application.Command.Implements;

public class IdentityService : IIdentityService
{
    private readonly ICommandBus _bus;
    private readonly IMapper _mapper;
    private readonly INotification _notifications;

    public IdentityService(ICommandBus bus, IMapper mapper, INotification notifications)
    {
        _bus = bus;
        _mapper = mapper;
        _notifications = notifications;
    }

    public async Task<(int, Failure)> Login(User user)
    {
        var command = _mapper.Map<LoginCommand>(user);
        await _bus.Execute(command);

        return (command.Id, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<(bool, Failure)> ModifyAvatar(User user)
    {
        var command = _mapper.Map<ModifyAvatarCommand>(user);
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }

    #region 密码
    public async Task<(bool, Failure)> InitializePassword(Password password)
    {
        // InitializePassword and ModifyPassword take the same Password model and differ only in
        // the command type the mapper builds from it.
        var command = _mapper.Map<InitializePasswordCommand>(password);
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }

    public async Task<(bool, Failure)> ModifyPassword(Password password)
    {
        var command = _mapper.Map<ModifyPasswordCommand>(password);
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }
    #endregion
}

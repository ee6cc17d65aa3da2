/*
 * Builds messaging commands, either directly from arguments or through the mapper, and runs them
 * on the command bus. Connect and Disconnect only execute and report nothing. SendMessage treats
 * an empty notification collection as success. The mark and delete methods return the MessageId
 * sequence the command holds after execution.
 */
using AutoMapper;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain;
using Mirodor.Domain.Message.Commands;
using Task = System.Threading.Tasks.Task;

namespace Mirodor.Application.Command.Implements;

public class MessageService: IMessageService
{
    private readonly ICommandBus _bus;
    private readonly IMapper _mapper;
    private readonly INotification _notifications;

	public MessageService(ICommandBus bus, IMapper mapper, INotification notifications)
	{
        _bus = bus;
        _mapper = mapper;
        _notifications = notifications;
    }

    public async Task Connect(string token, string id)
    {
        var command = new ConnectCommand
        {
            Token = token,
            Id = id,
        };
        await _bus.Execute(command);
    }

    public async Task Disconnect(string token, string id)
    {
        var command = new DisconnectCommand
        {
            Token = token,
            Id = id,
        };
        await _bus.Execute(command);
    }

    public async Task<bool> SendMessage(Message message, params int[] targets)
    {
        var command = _mapper.Map<SendMessageCommand>(message);
        // Targets is set after mapping, so the params array replaces any mapped value; called with
        // no targets it is an empty array.
        command.Targets = targets;

        await _bus.Execute(command);
        return !_notifications.Any();
    }

    public async Task<IEnumerable<int>> MarkMessage(int userId, IEnumerable<int> messageId, bool flag)
    {
        var command = new MarkMessageCommand
        {
            UserId = userId,
            MessageId = messageId,
            Flag = flag,
        };
        await _bus.Execute(command);

        // No notification is checked here; the caller receives the command's MessageId as it
        // stands once Execute returns.
        return command.MessageId;
    }

    public async Task<IEnumerable<int>> DeleteMessage(int userId, IEnumerable<int> messageId)
    {
        var command = new DeleteMessageCommand
        {
            UserId = userId,
            MessageId = messageId,
        };
        await _bus.Execute(command);

        return command.MessageId;
    }
}

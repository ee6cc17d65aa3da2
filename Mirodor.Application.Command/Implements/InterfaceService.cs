/*
 * Converts interface-record requests and record-clearing requests into commands, runs them on the
 * command bus, and returns the first notification as a Failure. Append maps the view model with
 * AutoMapper. Clear builds its command directly and logs start and elapsed time. Notifications are
 * read only after the awaited Execute.
 */
using AutoMapper;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain;
using Mirodor.Domain.Basic.Commands;
using Mirodor.Domain.Stock.Commands;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace Mirodor.Application.Command.Implements;

public class InterfaceService : IInterfaceService
{
	private readonly ICommandBus _bus;
	private readonly IMapper _mapper;
	private readonly INotification _notifications;
	private readonly ILogger<InterfaceService> _logger;

	public InterfaceService(ICommandBus bus, ILogger<InterfaceService> logger, IMapper mapper, INotification notifications)
	{
		_bus = bus;
		_logger = logger;
		_mapper = mapper;
		_notifications = notifications;
	}

	public async Task<Failure> Append(InterfaceRecord interfaceRecorderial)
	{
		var command = _mapper.Map<InterfaceRecordCommand>(interfaceRecorderial);
		await _bus.Execute(command);

		// A null result means no notification was raised, which callers treat as success.
		return (Failure)_notifications.FirstOrDefault();
	}

	public async Task<Failure> Clear(string addMonths)
    {
		//开始
		var stopwatch = new Stopwatch();
		stopwatch.Start();

		ClearRecordCommand command = new();
		// Convert.ToInt32 returns 0 for a null string and throws FormatException for non-numeric
		// text such as "3a", before anything is logged.
		command.AddMonth = Convert.ToInt32(addMonths);

		// The command's hash code tags both log lines, so concurrent Clear calls can be paired up.
		int hash = command.GetHashCode();
		_logger.LogInformation($"过程[{hash}]开始：清除记录：月份[{addMonths}]");

        await _bus.Execute(command);

        // The elapsed time starts before the command is built, so it covers parsing, logging and
        // execution.
        _logger.LogInformation("过程[{Hash}]结束：耗时{TimeSpan}ms。", hash, stopwatch.ElapsedMilliseconds);

        return (Failure)_notifications.FirstOrDefault();
    }
}

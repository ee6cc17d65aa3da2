/*
 * Exposes stock operations as an Orleans grain. Each method receives a ready-made command, runs it
 * on the command bus, and returns the first notification cast to Failure. Every method first calls
 * DeactivateOnIdle, so the activation is dropped once the current call finishes. A later call then
 * gets a new grain instance with freshly resolved constructor dependencies. Some methods also
 * return a value read back from the command after execution.
 */
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain;
using Mirodor.Domain.Stock.Commands;
using Orleans;

namespace Mirodor.Application.Command.Implements;

internal class StockGrain : Grain, IStockGrain
{
    private readonly ICommandBus _bus;
    private readonly INotification _notifications;

    public StockGrain(ICommandBus bus, INotification notifications)
    {
        _bus = bus;
        _notifications = notifications;
    }

    public async Task<Failure> Inbound(InboundCommand command)
    {
        // DeactivateOnIdle does not end the current call. Orleans deactivates the grain only after
        // this request completes, so the await below still runs normally.
        DeactivateOnIdle();
        await _bus.Execute(command);

        return (Failure)_notifications.FirstOrDefault();
    }

    public async Task<Failure> Outbound(OutboundCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        return (Failure)_notifications.FirstOrDefault();
    }

    public async Task<Failure> Update(UpdateCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        return (Failure)_notifications.FirstOrDefault();
    }

    public async Task<Failure> Combine(CombineCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        return (Failure)_notifications.FirstOrDefault();
    }

    public async Task<Failure> Inventory(InventoryCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        return (Failure)_notifications.FirstOrDefault();
    }

    public async Task<(string, Failure)> ScanInbound(ScanInboundCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        // Tag is read after Execute, so the caller receives the value the command holds once
        // handling is done.
        return (command.Tag, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<Failure> PalletIn(PalletInCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        return (Failure)_notifications.FirstOrDefault();
    }

    public async Task<(string, Failure)> PreScanInbound(PreScanInboundCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        // Source is returned after execution in the same way, paired with the first notification
        // or null.
        return (command.Source, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<Failure> RecordInterface(InterfaceRecordCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        return (Failure)_notifications.FirstOrDefault();
    }

    public async Task<Failure> SetRollResult(SetRollResultCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        return (Failure)_notifications.FirstOrDefault();
    }

    public async Task<(int, Failure)> PreSetQcStatus(PreSetQcStatusCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        // BarcodeCount is read from the command after Execute completes. Its value depends on what
        // handling left on the command.
        return (command.BarcodeCount, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<Failure> ChangeStorageProperty(ChangeStoragePropertyCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        return (Failure)_notifications.FirstOrDefault();
    }

    /// <summary>
    /// Like the other methods, it requests deactivation before running the command and reports only
    /// the first notification.
    /// </summary>
    public async Task<Failure> BatchReFeedback(BatchReFeedbackCommand command)
    {
        DeactivateOnIdle();
        await _bus.Execute(command);

        return (Failure)_notifications.FirstOrDefault();
    }
}

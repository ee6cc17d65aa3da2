/*
 * Exposes task operations as an Orleans grain: each method hands its command to the injected
 * command bus, waits for it, then reports the first failure recorded in the shared notification
 * collection. Every method first calls DeactivateOnIdle, so the activation is marked to be
 * discarded once the call finishes, and a later call is served by a new activation. Methods for
 * creating or routing tasks also return the command's Id, or for PreApplyOut its Barcode,
 * alongside the failure.
 */
using System.Linq;
using System.Threading.Tasks;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain;
using Mirodor.Domain.Task.Commands;
using Orleans;

namespace Mirodor.Application.Command.Implements
{
    internal class TaskGrain : Grain, ITaskGrain
    {
        /// <summary>
        /// Bus that runs each command; every grain method awaits it before it looks at
        /// notifications.
        /// </summary>
        private readonly ICommandBus _bus;
        /// <summary>
        /// Collection of failures written while the bus handles a command; methods read only its
        /// first entry.
        /// </summary>
        private readonly INotification _notifications;

        /// <summary>
        /// Both dependencies come from the grain activator's dependency injection when an
        /// activation is created.
        /// </summary>
        public TaskGrain(ICommandBus bus, INotification notifications)
        {
            _bus = bus;
            _notifications = notifications;
        }

        /// <summary>
        /// DeactivateOnIdle is requested before the await, but deactivation happens only after this
        /// call returns. Id is read after the await, so the pair reports the Id as it stands once
        /// handling has finished. A null or default Failure means no notification was recorded.
        /// </summary>
        public async Task<(int, Failure)> Infeed(InfeedCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return (command.Id, _notifications.FirstOrDefault());
        }

        public async Task<(int, Failure)> Outfeed(OutfeedCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return (command.Id, _notifications.FirstOrDefault());
        }

        public async Task<(int, Failure)> Transfer(TransferCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return (command.Id, _notifications.FirstOrDefault());
        }

        public async Task<(int, Failure)> Bypass(BypassCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return (command.Id, _notifications.FirstOrDefault());
        }

        /// <summary>
        /// Returns only the failure, with no identifier; if several notifications were recorded,
        /// all but the first are dropped.
        /// </summary>
        public async Task<Failure> Execute(ExecuteCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }

        public async Task<Failure> Cancel(CancelCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }

        public async Task<Failure> Complete(CompleteCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }

        public async Task<Failure> Block(BlockCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }

        public async Task<(int, Failure)> ApplyOut(ApplyOutCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return (command.Id, _notifications.FirstOrDefault());
        }

        public async Task<(int, Failure)> PalletOut(PalletOutCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return (command.Id, _notifications.FirstOrDefault());
        }

        /// <summary>
        /// Reports the command's Barcode rather than a numeric Id, read after the bus has finished.
        /// </summary>
        public async Task<(string, Failure)> PreApplyOut(PreApplyOutCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return (command.Barcode, _notifications.FirstOrDefault());
        }

        public async Task<Failure> ReuploadHiWMS(ReuploadTaskCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }

        public async Task<Failure> SetRollTask(SetRollTaskCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }

        public async Task<Failure> SetTaskState(SetTaskStateCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }

        public async Task<Failure> CallDelete(CallDeleteCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }

        public async Task<Failure> SetPriority(SetPriorityCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }

        public async Task<Failure> CancelAgvApplyOut(CancelAgvApplyOutCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }

        /// <summary>
        /// Follows the same sequence as the other methods: mark for deactivation, run the command,
        /// return the first failure or default.
        /// </summary>
        public async Task<Failure> AutoPalletOut(AutoPalletOutCommand command)
        {
            DeactivateOnIdle();
            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }
    }
}

/*
 * Runs WCS commands on the command bus inside an Orleans grain and returns the first failure found
 * in the notifications. Each call asks for deactivation, executes the command, then reads the
 * notification list; AcceptInput also returns the command's Fallback.
 */
using Mirodor.Application.Command.Interfaces;
using Mirodor.Domain;
using Mirodor.Domain.Wcs.Commands;
using Orleans;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Implements
{
    internal class WcsGrain : Grain, IWcsGrain
    {
        private readonly ICommandBus _bus;
        private readonly INotification _notifications;

        public WcsGrain(ICommandBus bus, INotification notifications)
        {
            _bus = bus; 
            _notifications = notifications;
        }
        public async Task<(AcceptInputCommand, ViewModels.Failure)> AcceptInput(AcceptInputCommand command)
        {
            // Asks Orleans to deactivate this activation once the current call completes, so the
            // next call gets a newly constructed activation.
            DeactivateOnIdle();

            await _bus.Execute(command);
            // Fallback is read after Execute, so it holds whatever the handler set; FirstOrDefault
            // gives null when no notification was raised, and only the first failure is returned.
            return (command.Fallback, _notifications.FirstOrDefault());
        }
        public async Task<ViewModels.Failure> SyncOutput(SyncOutputCommand command)
        {
            DeactivateOnIdle();

            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }

        public async Task<ViewModels.Failure> SyncStation(SyncStationCommand command)
        {
            DeactivateOnIdle();

            await _bus.Execute(command);
            return _notifications.FirstOrDefault();
        }
    }
}

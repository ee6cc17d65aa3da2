/*
 * Sets the mode and status of an emergency station, after first confirming that the station
 * exists.
 */
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Task.Repositories;
using System.Threading;

namespace Mirodor.Domain.Task.CommandHandlers
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 设定应急站台：站台的模式和状态。未知站台不处理并提示。
    /// </summary>
    public sealed class EmergencyCommandHandler : CommandHandler<EmergencyCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IWarehouseRepository _warehouseRepository;

        public EmergencyCommandHandler(ICommandBus commandBus, IWarehouseRepository warehouseRepository)
        {
            _commandBus = commandBus;
            _warehouseRepository = warehouseRepository;
        }

        public override async Task Handle(EmergencyCommand command, CancellationToken cancellationToken)
        {
            // An invalid command only reports its validation result through the else branch.
            if (command.ValidationResult.IsValid)
            {
                // A null station model is treated as an unknown code. The notice names the code,
                // and nothing is written.
                if (await _warehouseRepository.GetStationModel(command.StationCode) is null)
                {
                    await _commandBus.Notify(nameof(command.StationCode), $"应急站台({command.StationCode})不存在", command.StationCode, null, cancellationToken);
                    return;
                }
                // StationModel and stationStatus are passed through unchanged, with no further
                // check against the current station model.
                await _warehouseRepository.SetEmergency(command.StationCode, command.StationModel, command.stationStatus);
            }
            else
            {
                await _commandBus.Notify(command.ValidationResult, cancellationToken);
            }
        }
    }
}

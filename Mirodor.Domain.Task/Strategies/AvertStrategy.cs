/*
 * Base for strategies that build a TransferCommand for a cell.
 */
namespace Mirodor.Domain.Task.Strategies;

public abstract class AvertStrategy
{
    public abstract Task<Commands.TransferCommand> AutoCommand(Models.Cell cell);
}

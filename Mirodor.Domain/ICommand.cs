namespace Mirodor.Domain;

/// <summary>
/// 命令。The bus sends a command to the handler of its runtime type; results come back on the
/// command object itself (see <see cref="CommandHandler{T}.Output"/>).
/// </summary>
public interface ICommand : MediatR.IRequest
{
}

/*
 * Validates the command, confirms the id belongs to an enabled user, then writes the new avatar
 * text to that user. Each failed step notifies through the command bus and stops before the write.
 */
using Mirodor.Domain.Identity.Commands;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Identity.CommandHandlers
{
    /// <summary>
    /// Replaces the avatar (Base64 text) of an enabled user.
    /// </summary>
    public sealed class ModifyAvatarCommandHandler : CommandHandler<ModifyAvatarCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ModifyAvatarCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ModifyAvatarCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            // A disabled user is treated the same as an id with no row.
            if (await _database.From<T_SYS_USER>().Where(u => u.USER_ID == command.Id && u.USER_FLAG == true).Single() == null) { await _commandBus.Notify(nameof(ModifyAvatarCommand.Id), "用户不存在", command.Id, default, cancellationToken); return; }

            // Only Id is validated, so an empty or null Avatar passes the checks and goes into
            // this update.
            await _database.From<T_SYS_USER>().Where(u => u.USER_ID == command.Id).Update(u => new T_SYS_USER { USER_AVATAR = command.Avatar });
        }
    }
}

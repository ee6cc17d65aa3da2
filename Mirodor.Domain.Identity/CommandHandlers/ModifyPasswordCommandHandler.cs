/*
 * Loads the enabled user once and uses that row for both checks: that the user exists, and that
 * its stored password equals Current according to Credential.Verify. Replacement is written only
 * after both pass. Failures go out as bus notifications and stop the handler.
 */
using Mirodor.Domain.Identity.Commands;
using Mirodor.Domain.Identity.Models;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Identity.CommandHandlers
{
    /// <summary>
    /// Changes the password of an enabled user when the current one is right.
    /// </summary>
    public sealed class ModifyPasswordCommandHandler : CommandHandler<ModifyPasswordCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public ModifyPasswordCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(ModifyPasswordCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
            var user = await _database.From<T_SYS_USER>().Where(u => u.USER_ID == command.Id && u.USER_FLAG == true).Single();
            if (user == null) { await _commandBus.Notify(nameof(ModifyPasswordCommand.Id), "用户不存在", command.Id, default, cancellationToken); return; }
            // The notification carries default instead of the submitted value, so the current
            // password is not echoed back. A null stored password also fails here, because Verify
            // returns false for it.
            if (!Credential.Verify(user.USER_PASSWORD, command.Current)) { await _commandBus.Notify(nameof(ModifyPasswordCommand.Current), "原密码错误", default, default, cancellationToken); return; }

            await _database.From<T_SYS_USER>().Where(u => u.USER_ID == command.Id).Update(u => new T_SYS_USER { USER_PASSWORD = command.Replacement });
        }
    }
}

using Mirodor.Domain.Identity.Commands;
using Mirodor.Domain.Identity.Models;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.Identity.CommandHandlers
{
    /// <summary>
    /// Checks the account and password of an enabled user and outputs the user's id. An unknown
    /// account and a wrong password get the same answer.
    /// </summary>
    public sealed class LoginCommandHandler : CommandHandler<LoginCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly IDefaultDb _database;

        public LoginCommandHandler(ICommandBus commandBus, IDefaultDb database)
        {
            _commandBus = commandBus;
            _database = database;
        }

        public override async Task Handle(LoginCommand command, CancellationToken cancellationToken)
        {
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }

            var user = await _database.From<T_SYS_USER>().Where(u => u.USER_ACCOUNT == command.Account && u.USER_FLAG == true).Single();
            if (user == null || !Credential.Verify(user.USER_PASSWORD, command.Password)) { await _commandBus.Notify(nameof(LoginCommand.Password), "账号或密码错误", command.Account, default, cancellationToken); return; }

            Output(nameof(LoginCommand.Id), user.USER_ID);
        }
    }
}

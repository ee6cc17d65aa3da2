/*
 * Reads the whole parameter table at start-up and hands the rows to the shared Parameters store.
 * Code that reads Parameters.Values sees these rows only after this command has run.
 */
using Mirodor.Domain.App.Commands;
using Mirodor.Infrastructure.Configuration;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.App.CommandHandlers
{
    /// <summary>
    /// Loads the system parameters (T_SYS_PARAM) into <see cref="Parameters.Values"/>.
    /// </summary>
    public sealed class LoadParamCommandHandler : CommandHandler<LoadParamCommand>
    {
        private readonly IDefaultDb _database;

        public LoadParamCommandHandler(IDefaultDb database)
        {
            _database = database;
        }

        public override async Task Handle(LoadParamCommand command, CancellationToken cancellationToken)
        {
            // There is no Where clause, so every row is read, and the command carries no input to
            // check.
            Parameters.Load(await _database.From<T_SYS_PARAM>().Select());
        }
    }
}

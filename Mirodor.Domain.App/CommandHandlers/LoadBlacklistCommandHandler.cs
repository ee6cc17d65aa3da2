/*
 * Handles the load-blacklist command by querying T_SYS_BLACKLIST for rows whose BLACKLIST_FLAG is
 * true and passing the whole result to Parameters.Load in a single call. The handler keeps no
 * state besides the injected database, so each handled command re-reads the table.
 */
using Mirodor.Domain.App.Commands;
using Mirodor.Infrastructure.Configuration;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Domain.App.CommandHandlers
{
    /// <summary>
    /// Loads the enabled blacklist entries (T_SYS_BLACKLIST) into <see cref="Parameters.Blacklist"/>.
    /// </summary>
    public sealed class LoadBlacklistCommandHandler : CommandHandler<LoadBlacklistCommand>
    {
        private readonly IDefaultDb _database;

        public LoadBlacklistCommandHandler(IDefaultDb database)
        {
            _database = database;
        }

        public override async Task Handle(LoadBlacklistCommand command, CancellationToken cancellationToken)
        {
            Parameters.Load(await _database.From<T_SYS_BLACKLIST>().Where(b => b.BLACKLIST_FLAG == true).Select());
        }
    }
}

/*
 * Sends the start-up commands that load the parameters and the blacklist through the command bus,
 * one command per method, awaiting each until the bus has executed it.
 */
using Mirodor.Application.Command.Interfaces;
using Mirodor.Domain;

namespace Mirodor.Application.Command.Implements
{
    /// <summary>
    /// 入口
    /// </summary>
    public class AppService : IAppService
    {
        private readonly ICommandBus _bus;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="bus"></param>
        public AppService(ICommandBus bus)
        {
            this._bus = bus;
        }

        public async Task InitParam()
        {
            // The command has no properties and no validation rules, so nothing needs setting
            // before it is sent.
            await _bus.Execute(new Domain.App.Commands.LoadParamCommand() { });
        }

        public async Task InitBlacklist()
        {
            await _bus.Execute(new Domain.App.Commands.LoadBlacklistCommand() { });
        }
    }
}

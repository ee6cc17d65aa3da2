namespace Mirodor.Domain.App.Commands
{
    /// <summary>
    /// 启动时加载黑名单
    /// </summary>
    public class LoadBlacklistCommand : CommandValidator<LoadBlacklistCommand>, ICommand
    {
        /// <summary>
        /// 没有输入，没有校验规则
        /// </summary>
        protected override void Validation()
        {
        }
    }
}

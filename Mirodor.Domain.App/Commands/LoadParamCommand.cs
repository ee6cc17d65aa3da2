namespace Mirodor.Domain.App.Commands
{
    /// <summary>
    /// 启动时加载参数
    /// </summary>
    public class LoadParamCommand : CommandValidator<LoadParamCommand>, ICommand
    {
        /// <summary>
        /// 没有输入，没有校验规则
        /// </summary>
        protected override void Validation()
        {
        }
    }
}

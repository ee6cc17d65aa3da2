using System.Threading.Tasks;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 自动设备选择缓存位执行指令
    /// </summary>
    public class AutoPalletOutCommand : ICommand
    {
        /// <summary>
        /// 缓存设备
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// 入库设备
        /// </summary>
        public string InfeedDevice { get; set; }

        /// <summary>
        /// 物料编号
        /// </summary>
        public int GoodsId { get; set; }
        /// <summary>
        /// 异常信息
        /// </summary>
        public string Message { get; set; }
    }
}

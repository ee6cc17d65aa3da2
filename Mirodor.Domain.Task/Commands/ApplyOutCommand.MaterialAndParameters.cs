/*
 * Adds an optional material id, a code and a parameters string to the apply-out command.
 */
namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 出库申请
    /// </summary>
    public partial class ApplyOutCommand
    {
        public int? Material { get; set; }
        public string Code { get; set; }
        public string Parameters { get; set; }
    }
}

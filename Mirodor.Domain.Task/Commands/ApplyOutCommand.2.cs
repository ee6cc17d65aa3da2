namespace Mirodor.Domain.Task.Commands
{
    // Not brought from this piece: its repeats of the members in ApplyOutCommand.cs, and its rules
    // that Warehouse and Barcode be non-empty, which would refuse all three of its senders.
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

using Mirodor.Domain.Basic.Commands;
using Mirodor.Domain.Order.Commands;
using Mirodor.Domain.Material.Commands;
using Mirodor.Domain.Identity.Commands;
using Mirodor.Domain.App.Commands;
using Orleans;
using System.Threading.Tasks;
using StockCommands = Mirodor.Domain.Stock.Commands;
using TaskCommands = Mirodor.Domain.Task.Commands;
using WcsCommands = Mirodor.Domain.Wcs.Commands;
using MessageCommands = Mirodor.Domain.Message.Commands;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// Single grain for stock, task and WCS commands; WcsService reaches it with Guid.Empty as key.
    /// Callers in this layer treat a null Failure as success and any other value as an
    /// interruption.
    /// </summary>
    internal interface IAggregateGrain : IGrainWithGuidKey
    {
        /// <summary>
        /// These stock members repeat IStockGrain's signatures one for one, so a change to either
        /// belongs in both.
        /// </summary>
        Task<ViewModels.Failure> Inbound(StockCommands.InboundCommand command);
        Task<ViewModels.Failure> Outbound(StockCommands.OutboundCommand command);
        Task<ViewModels.Failure> Update(StockCommands.UpdateCommand command);
        Task<ViewModels.Failure> Combine(StockCommands.CombineCommand command);
        Task<ViewModels.Failure> Inventory(StockCommands.InventoryCommand command);
        Task<(string, ViewModels.Failure)> ScanInbound(StockCommands.ScanInboundCommand command);
        Task<ViewModels.Failure> PalletIn(StockCommands.PalletInCommand command);
        Task<(string, ViewModels.Failure)> PreScanInbound(StockCommands.PreScanInboundCommand command);
        Task<ViewModels.Failure> RecordInterface(StockCommands.InterfaceRecordCommand command);
        Task<ViewModels.Failure> SetRollResult(StockCommands.SetRollResultCommand command);
        Task<(int, ViewModels.Failure)> PreSetQcStatus(StockCommands.PreSetQcStatusCommand command);
        Task<ViewModels.Failure> ChangeStorageProperty(StockCommands.ChangeStoragePropertyCommand command);
        Task<ViewModels.Failure> BatchReFeedback(StockCommands.BatchReFeedbackCommand command);

        /// <summary>
        /// Tuple results pair an int or string value with the Failure, and callers read the two
        /// together.
        /// </summary>
        Task<(int, ViewModels.Failure)> Infeed(TaskCommands.InfeedCommand command);
        Task<(int, ViewModels.Failure)> Outfeed(TaskCommands.OutfeedCommand command);
        Task<(int, ViewModels.Failure)> Transfer(TaskCommands.TransferCommand command);
        Task<(int, ViewModels.Failure)> Bypass(TaskCommands.BypassCommand command);
        Task<ViewModels.Failure> Execute(TaskCommands.ExecuteCommand command);
        Task<ViewModels.Failure> Cancel(TaskCommands.CancelCommand command);
        Task<ViewModels.Failure> Complete(TaskCommands.CompleteCommand command);
        Task<ViewModels.Failure> Block(TaskCommands.BlockCommand command);

        Task<(int, ViewModels.Failure)> ApplyOut(TaskCommands.ApplyOutCommand command);
        Task<(int, ViewModels.Failure)> PalletOut(TaskCommands.PalletOutCommand command);
        Task<(string, ViewModels.Failure)> PreApplyOut(TaskCommands.PreApplyOutCommand command);
        Task<ViewModels.Failure> ReuploadHiWMS(TaskCommands.ReuploadTaskCommand command);
        Task<ViewModels.Failure> SetRollTask(TaskCommands.SetRollTaskCommand command);
        /// <summary>
        /// WcsService calls this to mark a task failed after a rejected output sync.
        /// </summary>
        Task<ViewModels.Failure> SetTaskState(TaskCommands.SetTaskStateCommand command);
        Task<ViewModels.Failure> CallDelete(TaskCommands.CallDeleteCommand command);
        Task<ViewModels.Failure> SetPriority(TaskCommands.SetPriorityCommand command);
        Task<ViewModels.Failure> CancelAgvApplyOut(TaskCommands.CancelAgvApplyOutCommand command);
        Task<ViewModels.Failure> AutoPalletOut(TaskCommands.AutoPalletOutCommand command);

        /// <summary>
        /// Returns the command's fallback alongside the failure; WcsService feeds each non-null
        /// fallback back into this same method.
        /// </summary>
        Task<(WcsCommands.AcceptInputCommand, ViewModels.Failure)> AcceptInput(WcsCommands.AcceptInputCommand command);
        Task<ViewModels.Failure> SyncOutput(WcsCommands.SyncOutputCommand command);
        Task<ViewModels.Failure> SyncStation(WcsCommands.SyncStationCommand command);
    }
}

using Orleans;
using System.Threading.Tasks;
using StockCommands = Mirodor.Domain.Stock.Commands;

namespace Mirodor.Application.Command.Interfaces
{
    /// <summary>
    /// Grain form of the stock commands. Its signatures match the stock members of IAggregateGrain
    /// and should change with them. Tuple results carry a value beside the Failure.
    /// </summary>
    internal interface IStockGrain : IGrainWithGuidKey
    {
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
    }
}

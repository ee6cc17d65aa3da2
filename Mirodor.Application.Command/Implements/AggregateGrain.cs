/*
 * Routes each incoming command to one of three worker grains: stock commands go to IStockGrain,
 * task commands go to ITaskGrain, and conveyor and station commands go to IWcsGrain. Each method
 * asks GrainFactory for a grain under a newly generated Guid and calls the method of the same name
 * with the unchanged command. It then hands back the callee's task as its own result. The class
 * holds no fields, so no state is shared between calls here and no call order is required.
 */
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain.Stock.Commands;
using Mirodor.Domain.Task.Commands;
using Mirodor.Domain.Wcs.Commands;
using Orleans;
using System;
using System.Threading.Tasks;

namespace Mirodor.Application.Command.Implements
{
    /// <summary>
    /// 聚合根实现
    /// </summary>
    internal class AggregateGrain : Grain, IAggregateGrain
    {
        /// <summary>
        /// A fresh Guid per call means Orleans addresses a grain identity not used before, so a new
        /// activation serves this one command. Per-activation state in the stock grain does not
        /// carry over between commands, and two commands are not queued behind each other on one
        /// activation.
        /// </summary>
        public Task<Failure> Inbound(InboundCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).Inbound(command);

        public Task<Failure> Outbound(OutboundCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).Outbound(command);

        public Task<Failure> Update(UpdateCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).Update(command);

        public Task<Failure> Combine(CombineCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).Combine(command);

        public Task<Failure> Inventory(InventoryCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).Inventory(command);

        /// <summary>
        /// The (string, Failure) pair from the stock grain is returned as is, and this method
        /// neither inspects the string nor checks the Failure.
        /// </summary>
        public Task<(string, Failure)> ScanInbound(ScanInboundCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).ScanInbound(command);

        public Task<Failure> PalletIn(PalletInCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).PalletIn(command);

        public Task<(string, Failure)> PreScanInbound(PreScanInboundCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).PreScanInbound(command);

        public Task<Failure> RecordInterface(InterfaceRecordCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).RecordInterface(command);

        public Task<Failure> SetRollResult(SetRollResultCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).SetRollResult(command);

        /// <summary>
        /// The int half of the tuple comes straight from the stock grain and is passed through
        /// without any check here.
        /// </summary>
        public Task<(int, Failure)> PreSetQcStatus(PreSetQcStatusCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).PreSetQcStatus(command);

        public Task<Failure> ChangeStorageProperty(ChangeStoragePropertyCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).ChangeStorageProperty(command);

        public Task<Failure> BatchReFeedback(BatchReFeedbackCommand command) =>
            GrainFactory.GetGrain<IStockGrain>(Guid.NewGuid()).BatchReFeedback(command);

        /// <summary>
        /// Task commands follow the same one-fresh-grain-per-call pattern as the stock ones, but
        /// against ITaskGrain.
        /// </summary>
        public Task<(int, Failure)> Infeed(InfeedCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).Infeed(command);

        public Task<(int, Failure)> Outfeed(OutfeedCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).Outfeed(command);

        public Task<(int, Failure)> Transfer(TransferCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).Transfer(command);

        public Task<(int, Failure)> Bypass(BypassCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).Bypass(command);

        /// <summary>
        /// The callee's task is returned without await, so a Failure or exception raised in the
        /// task grain reaches the caller through this same task.
        /// </summary>
        public Task<Failure> Execute(ExecuteCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).Execute(command);

        public Task<Failure> Cancel(CancelCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).Cancel(command);

        public Task<Failure> Complete(CompleteCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).Complete(command);

        public Task<Failure> Block(BlockCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).Block(command);

        public Task<(int, Failure)> ApplyOut(ApplyOutCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).ApplyOut(command);

        public Task<(int, Failure)> PalletOut(PalletOutCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).PalletOut(command);

        public Task<(string, Failure)> PreApplyOut(PreApplyOutCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).PreApplyOut(command);

        public Task<Failure> ReuploadHiWMS(ReuploadTaskCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).ReuploadHiWMS(command);

        public Task<Failure> SetRollTask(SetRollTaskCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).SetRollTask(command);

        public Task<Failure> SetTaskState(SetTaskStateCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).SetTaskState(command);

        public Task<Failure> CallDelete(CallDeleteCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).CallDelete(command);

        public Task<Failure> SetPriority(SetPriorityCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).SetPriority(command);

        public Task<Failure> CancelAgvApplyOut(CancelAgvApplyOutCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).CancelAgvApplyOut(command);

        public Task<Failure> AutoPalletOut(AutoPalletOutCommand command) =>
            GrainFactory.GetGrain<ITaskGrain>(Guid.NewGuid()).AutoPalletOut(command);

        /// <summary>
        /// AcceptInput hands back a command object together with the Failure, both produced by the
        /// WCS grain, and nothing here alters them.
        /// </summary>
        public Task<(AcceptInputCommand, Failure)> AcceptInput(AcceptInputCommand command) =>
            GrainFactory.GetGrain<IWcsGrain>(Guid.NewGuid()).AcceptInput(command);

        public Task<Failure> SyncOutput(SyncOutputCommand command) =>
            GrainFactory.GetGrain<IWcsGrain>(Guid.NewGuid()).SyncOutput(command);

        /// <summary>
        /// Like every method in this class, SyncStation does no validation of its own, so a null
        /// command is forwarded to the grain unchanged.
        /// </summary>
        public Task<Failure> SyncStation(SyncStationCommand command) =>
            GrainFactory.GetGrain<IWcsGrain>(Guid.NewGuid()).SyncStation(command);
    }
}
